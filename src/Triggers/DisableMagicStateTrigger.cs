/*
 * Keeps the player out of the magic state inside its area by remembering the state on each frame
 * inside and reverting to it when magic is found. Update pins the trigger to where it was placed.
 */
using Celeste.Mod.Entities;
using Celeste.Mod.SantasGifts25.States;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Triggers;

[Tracked]
[CustomEntity("SantasGifts25/DisableMagicStateTrigger")]
public class DisableMagicStateTrigger : Trigger
{
    int prevState;
    Vector2 lockPos;

    public DisableMagicStateTrigger(EntityData data, Vector2 offset) : base(data, offset)
    {
        lockPos = Position;
    }

    public override void Update()
    {
        base.Update();
        Position = lockPos;
    }

    public override void OnStay(Player player)
    {
        base.OnStay(player);
        if(player.StateMachine.State == MagicState.StMagic)
        {
            player.StateMachine.State = prevState;
            return;
        }
        // Until another state has been recorded, prevState is 0, so a player entering already in
        // magic is set to state 0.
        prevState = player.StateMachine.State;
    }
}
