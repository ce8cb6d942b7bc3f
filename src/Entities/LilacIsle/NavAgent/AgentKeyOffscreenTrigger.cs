/*
 * A one-shot trigger that, on entry, records a key elsewhere in the map as collected by the agent
 * and stops both the key and itself from loading again this session.
 */
using System;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Entities.LilacIsle.NavAgent;

[CustomEntity("SantasGifts25/AlexOffscreenKeyTrigger")]
public class AgentKeyOffscreenTrigger : Trigger
{
    public EntityID OffscreenKeyID;
    public EntityID ThisID;

    public AgentKeyOffscreenTrigger(EntityData data, Vector2 offset, EntityID ID) : base(data,offset)
    {
        // keyID must be "level:number", e.g. "a-01:12" gives EntityID("a-01", 12); any other part
        // count throws, and a non-numeric number fails in int.Parse.
        string[] split = data.Attr("keyID","").Split(':');
        if (split.Length != 2)
            throw new Exception("BAD KEY ID");
        string lvl = split[0];
        int id = int.Parse(split[1]);
        OffscreenKeyID = new(lvl, id);
        ThisID = ID;
    }

    public override void OnEnter(Player player)
    {
        base.OnEnter(player);
        SantasGifts25Module.Session.AgentKeys.Add(OffscreenKeyID);
        SceneAs<Level>().Session.DoNotLoad.Add(OffscreenKeyID);
        SceneAs<Level>().Session.DoNotLoad.Add(ThisID);
        RemoveSelf();
    }
}
