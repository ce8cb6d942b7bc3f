/*
 * Trigger that shows a MiniTextbox when the NavAgent, as a Holdable, touches it, optionally only
 * while the player is inside too. The destroyFlag session flag removes it on Awake or on touch.
 * activeKeys caps the combined key count, and only_once stops it from loading again.
 */
using System;
using Celeste.Mod.Entities;
using Celeste.Mod.SantasGifts25.Entities.LilacIsle.NavAgent;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Entities.LilacIsle.NavAgent;

[CustomEntity("SantasGifts25/AlexMiniDialogTrigger")]
public class MiniDialogTrigger : Trigger
{
    public EntityID id;

    public string dialogSequence;
    public bool requirePlayer = false;
    public bool triggered = false;
    public bool onlyOnce = false;
    public string destroyFlag;
    public int maxKeys = 0;
    
    public MiniDialogTrigger(EntityData data, Vector2 offset, EntityID id) : base(data, offset)
    {
        this.id = id;
        this.requirePlayer = data.Bool("requireMaddy", false);
        this.dialogSequence = data.Attr("dialog", "");
        this.onlyOnce = data.Bool("only_once", false);
        this.destroyFlag = data.Attr("destroyFlag", "");
        // The default of -1 turns the key cap off.
        maxKeys = data.Int("activeKeys", -1);
        this.Add(new HoldableCollider(new Action<Holdable>(this.OnHoldable), this.Collider));
    }

    public void OnHoldable(Holdable h)
    {
        if (requirePlayer)
        {
            // With requireMaddy set, the player must be inside as well.
            if (!CollideCheck<Player>())
            {
                return;
            }
        }
        if (h.Entity is NavAgent)
        {
            Trigger();
        }
    }
    
    public override void Awake(Scene scene)
    {
        base.Awake(scene);
        if (this.destroyFlag != "" && (this.Scene as Level).Session.GetFlag(destroyFlag))
        {
            this.RemoveSelf();
            return;
        }
    }

    public void Trigger()
    {
        if (this.destroyFlag != "" && (this.Scene as Level).Session.GetFlag(destroyFlag))
        {
            this.RemoveSelf();
            return;
        }
        if (!triggered)
        {
            // Stays silent while level keys plus the module's agent keys exceed maxKeys; for
            // example, maxKeys 1 with one of each gives 2.
            if (maxKeys >= 0 && (this.Scene as Level).Session.Keys.Count + SantasGifts25Module.Session.AgentKeys.Count > maxKeys)
                return;
            // Setting triggered before removal stops a second touch in the same frame from showing
            // the text again.
            triggered = true;
            Scene.Add(new MiniTextbox(dialogSequence));
            // only_once adds the id to DoNotLoad so the trigger is not loaded again this session.
            if (this.onlyOnce)
            {
                (this.Scene as Level).Session.DoNotLoad.Add(this.id);
            }
            this.RemoveSelf();
        }
    }
}
