/*
 * Holds a session flag at the configured value while this room is active, and at the opposite
 * value otherwise. The flag is set when the entity is added and when a transition into the room
 * begins. It is inverted when a transition out begins, when the scene ends, or when the map editor
 * loads a level. The editor hook is attached in Added and detached in Removed or SceneEnd.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Entities;

[CustomEntity("SantasGifts25/FlagWhileInRoom")]
public class FlagWhileInRoom : Entity
{
    private string flag;
    private bool val;   
    public FlagWhileInRoom(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        Tag = Tags.TransitionUpdate;
        flag = data.Attr("flag");
        // Defaults to true, so the flag reads true inside the room and false outside it.
        val = data.Bool("setflag", true);
        Add(
            new TransitionListener()
            {
                OnOutBegin = () => UnsetFlag(),
                OnInBegin = () => SetFlag()
            }
        );
    }

    private void SetFlag(Level level = null)
    {
        level ??= SceneAs<Level>();
        // SceneAs yields null when the scene is not a Level, and then nothing is written.
        if (level == null) return;
        level.Session.SetFlag(flag, val);
    }

    private void UnsetFlag(Level level = null)
    {
        level ??= SceneAs<Level>();
        if (level == null) return;
        level.Session.SetFlag(flag, !val);
    }

    private void MapEditor_LoadLevel(On.Celeste.Editor.MapEditor.orig_LoadLevel orig, Editor.MapEditor self, Editor.LevelTemplate level, Vector2 at)
    {
        UnsetFlag();
        orig(self, level, at);
    }

    public override void Added(Scene scene)
    {
        base.Added(scene);
        On.Celeste.Editor.MapEditor.LoadLevel += MapEditor_LoadLevel;
        SetFlag();
    }
    public override void Removed(Scene scene)
    {
        base.Removed(scene);
        On.Celeste.Editor.MapEditor.LoadLevel -= MapEditor_LoadLevel;
    }
    public override void SceneEnd(Scene scene)
    {
        base.SceneEnd(scene);
        UnsetFlag();
        On.Celeste.Editor.MapEditor.LoadLevel -= MapEditor_LoadLevel;
    }

}
