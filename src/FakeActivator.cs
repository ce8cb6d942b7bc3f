/*
 * A base for invisible triggers that decide each frame, through Condition, when to drive other
 * triggers. Once added to a scene, it looks up its source plugin's linked plugins in the session
 * spell mapping and collects the matching triggers from the spell inventory. Update sends them
 * OnEnter one frame after the condition first holds, OnStay on each later frame it holds, and
 * OnLeave once it stops holding.
 */
using System.Collections;
using System.Collections.Generic;
using Celeste.Mod.SantasGifts25.Plugins;

namespace Celeste.Mod.SantasGifts25;

public abstract class FakeActivator(TriggerPlugin source) : Trigger(new EntityData(), Vector2.Zero)
{
    public FakeActivator() : this(null) { }
    public abstract bool Condition(Player player, Level level);
    public abstract FakeActivator ctor(TriggerPlugin source);

    private readonly TriggerPlugin Source = source;
    private List<Trigger> ToActivate;

    private bool Activated;

    private bool ActivationPending;

    private Player Player;

    public void ActivateAll()
    {
        // After a reset, the first call sends OnEnter to each trigger and later calls send OnStay,
        // because Activated is set only after the loop.
        foreach (Trigger trigger in this.ToActivate)
        {
            if (!this.Activated)
            {
                trigger.OnEnter(this.Player);
                continue;
            }
            else
            {
                trigger.OnStay(this.Player);
            }
        }
        this.Activated = true;
    }

    public void CallOnLeave()
    {
        foreach (Trigger trigger in this.ToActivate)
        {
            trigger.OnLeave(this.Player);
        }
    }

    public override void Added(Scene scene)
    {
        base.Added(scene);
        foreach (var plugin in SantasGifts25Module.Session.SpellCreator.Keys)
        {
            Logger.Log(LogLevel.Debug, "SpellCreator", $"{plugin}");
        }
        ToActivate = [];
        this.Player = scene.Tracker.GetEntity<Player>();
        foreach (TriggerPlugin p in
            SantasGifts25Module.Session.SpellCreator[this.Source])
        {
            this.ToActivate.Add(SantasGifts25Module.SpellData.SpellInv[p]);
        }
    }

    public override void Update()
    {
        base.Update();
        if (this.Condition(this.Player, this.SceneAs<Level>()))
        {
            if (!this.Activated)
            {
                if (!this.ActivationPending)
                {
                    this.ActivationPending = true;
                    // ActivationPending stops a second coroutine from being queued on the next
                    // frame before the first one has run.
                    this.Add(new Coroutine(this.DelayedActivateAll(), true));
                }
                return;
            }
            this.ActivateAll();
            return;
        }
        else
        {
            if (this.Activated)
            {
                this.Activated = false;
                this.CallOnLeave();
            }
            return;
        }
    }

    private IEnumerator DelayedActivateAll()
    {
        // A non-float yield resumes on the next update, so activation comes one frame after the
        // condition first holds.
        yield return 0;
        this.ActivationPending = false;
        this.ActivateAll();
        yield break;
    }
}
