/*
 * Trigger area that puts the player into a custom moss state while they hold grab inside it, and
 * returns them to the normal state once they leave every moss area.
 */
using Microsoft.Xna.Framework;
using Celeste.Mod.Entities;
using Monocle;
using Celeste;
using Celeste.Mod.SantasGifts25.States;
using Celeste.Mod.SantasGifts25.Components;

namespace Celeste.Mod.SantasGifts25.Entities
{
    [CustomEntity("SantasGifts25/Moss")]
    [Tracked(false)]
    public class FEZMoss : Trigger
    {
        public FEZMoss(EntityData data, Vector2 offset, EntityID id) : base(data, offset) { }

        public override void OnStay(Player player)
        {
            base.OnStay(player);

            // Entry needs no MossStateBan component, grab held, stamina left, no variable jump
            // still running and the normal state. The player's center point must also be inside
            // the trigger, so touching its edge is not enough.
            if (player.Components.Get<MossStateBan>() == null && Input.GrabCheck && player.Stamina > 0 && player.varJumpTimer <= 0 && player.StateMachine.State == Player.StNormal && Collider.Collide(player.Center))
            {
                player.StateMachine.ForceState(MossState.MossStateNumber);
            }
        }

        public override void OnLeave(Player player)
        {
            base.OnLeave(player);

            if (player == null) return;
            if(player.Dead) return;

            // Check if player is still colliding with FEZMoss after exiting; if not, then player must be exiting FEZMoss so shut off the player state
            if (player.CollideFirst<FEZMoss>() == null && player.StateMachine.State == MossState.MossStateNumber)
            {
                player.StateMachine.ForceState(Player.StNormal);
            }
        }
    }
}
