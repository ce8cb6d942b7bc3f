/*
 * Keeps a session flag in step with whether the player touches any entity of chosen kinds. The
 * constructor maps comma-separated entity IDs to the first registered type for each, dropping
 * unknown IDs. Each frame, Update collects the tracked entities of those types and sets the flag
 * on the first overlap with the player, clearing it otherwise, with both values swapped when
 * inverted.
 */
namespace SantasGifts25;

using System;
using System.Collections.Generic;
using System.Linq;
using Celeste;
using Celeste.Mod.Entities;
using Celeste.Mod.Registry;
using Monocle;
using Microsoft.Xna.Framework;

[CustomEntity("SantasGifts25/FlagPlayerCollideController")]
public class FlagWhenPlayerCollide : Entity
{
    private Player Player;
    private readonly string Flag;
    private readonly bool Invert;
    private readonly List<Type> Types;
    private List<Entity> Entities;
    public FlagWhenPlayerCollide(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        Flag = data.Attr("flag", "");
        Invert = data.Bool("invertFlag");
        Types = new List<Type>();
        Entities = new List<Entity>();

        var types = data.Attr("types", "");
        if (types != "")
        {
            // IDs are split on commas as written, without trimming.
            foreach(string t in types.Split(",").ToArray())
            {
                var typesFromSid = EntityRegistry.GetKnownTypesFromSid(t);
                var type = typesFromSid?.FirstOrDefault();
                if (type != null)
                {
                    Types.Add(type);
                }
            }
        }
    }

    public override void Awake(Scene scene)
    {
        base.Awake(scene);
        Player = Scene.Tracker.GetEntity<Player>();

        foreach (Type type in Types)
        {
            if (Scene.Tracker.Entities.ContainsKey(type))
            {
                Entities = Entities.Concat(Scene.Tracker.Entities[type]).ToList();
            }
        }
    }

    public override void Update()
    {
        base.Update();
        
        // Rebuilt every frame so entities added or removed since the last frame are counted.
        Entities = new List<Entity>();
        foreach (Type type in Types)
        {
            if (Scene.Tracker.Entities.ContainsKey(type))
            {
                Entities = Entities.Concat(Scene.Tracker.Entities[type]).ToList();
            }
        }

        foreach (Entity entity in Entities){
            if (Player.CollideCheck(entity)){
                // Example: with Invert false, touching any listed entity sets the flag true;
                // touching none falls through to set it false.
                SceneAs<Level>().Session.SetFlag(Flag, !Invert);
                return;
            }
        }
        SceneAs<Level>().Session.SetFlag(Flag, Invert);
    }
}
