/*
 * Adds a custom player state that hands control to whichever MagicTrigger the player last entered.
 * MagicTrigger.OnEnter stores itself on the player through DynamicData under a fixed key and
 * switches the state machine to StMagic. The state's begin, update, coroutine and end callbacks in
 * MagicState read that key back and forward to the trigger's abstract methods. Load must run for
 * the state to be registered.
 */
using Celeste;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod.Utils;
using System.Collections;

namespace Celeste.Mod.SantasGifts25.Triggers;

public static class MagicState
{
    public static int StMagic;

    private static void OnRegisterStates(Player player)
    {
        // AddState returns the new state's index, which the callbacks and OnEnter compare against.
        StMagic = player.AddState("StMagic", Update, Coroutine, Begin, End);
    }

    public static void Load() => Everest.Events.Player.OnRegisterStates += OnRegisterStates;
    public static void Unload() => Everest.Events.Player.OnRegisterStates -= OnRegisterStates;

    public static int Update(this Player self)
    {
        MagicTrigger Trigger = DynamicData.For(self).Get<MagicTrigger>("SantasGifts25.MagicTrigger");
        if (Trigger != null)
        {
            return Trigger.MagicUpdate(self);
        }
        // Returning 0 selects the normal state, so a missing trigger drops the player out of
        // StMagic.
        return 0;
    }

    public static IEnumerator Coroutine(this Player self)
    {
        MagicTrigger Trigger = DynamicData.For(self).Get<MagicTrigger>("SantasGifts25.MagicTrigger");
        if (Trigger != null)
        {
            yield return Trigger.MagicCoroutine(self);
        }
    }

    public static void Begin(this Player self)
    {
        Logger.Log("MagicTrigger", "Entering StMagic");
        MagicTrigger Trigger = DynamicData.For(self).Get<MagicTrigger>("SantasGifts25.MagicTrigger");
        if (Trigger != null && Trigger.Scene != null)
        {
            Trigger.MagicBegin(self);
        }
    }

    public static void End(this Player self)
    {
        Logger.Log("MagicTrigger", "Exiting StMagic");
        MagicTrigger Trigger = DynamicData.For(self).Get<MagicTrigger>("SantasGifts25.MagicTrigger");
        // Forwards only when the machine's state is no longer StMagic, so MagicEnd runs when the
        // player actually leaves the state.
        if (Trigger != null && Trigger.Scene != null && self.StateMachine.State != StMagic)
        {
            Trigger.MagicEnd(self);
        }
    }
}

public abstract class MagicTrigger : Trigger
{
    public static int StMagic;
    public abstract void MagicBegin(Player self);
    public abstract IEnumerator MagicCoroutine(Player self);
    public abstract int MagicUpdate(Player self);
    public abstract void MagicEnd(Player self);
    public MagicTrigger(EntityData data, Vector2 offset) : base(data, offset)
    {

    }

    public override void OnEnter(Player player)
    {
        base.OnEnter(player);
        try
        { 
            // Entering while already in StMagic, or while overlapping a DisableMagicStateTrigger,
            // does nothing. Any exception from this check is swallowed, and the state switch below
            // still happens.
            if (player?.StateMachine.State == MagicState.StMagic || (player?.CollideCheck<DisableMagicStateTrigger>() ?? false))
            {
                return;
            }
        }
        catch { }

        Logger.Log("Magic", "Collided");
        DynamicData.For(player).Set("SantasGifts25.MagicTrigger", this);
        player.StateMachine.State = MagicState.StMagic;
    }
}
