/*
 * Adds a moss-climbing player state: while grab is held the player moves in any direction at up to
 * 60 units per second, paying stamina, shown with a replacement climbing sprite. Load registers
 * the state and a death handler that forces the normal state and drops that sprite. Begin attaches
 * the replacement sprite and hair, Update rebuilds them if missing and decides each frame whether
 * to stay, jump, dash or fall back, and End removes the replacement. A jump out adds MossStateBan,
 * a component that removes itself after 0.57 s.
 */
using Celeste.Mod.SantasGifts25.Components;
using Celeste.Mod.SantasGifts25.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Collections;
using System.Linq;
using Component = Monocle.Component;

namespace Celeste.Mod.SantasGifts25.States
{
    internal class MossStateBan : Component
    {

        public MossStateBan() : base(active: true, visible: false)
        { }

        /// <summary>
        /// Counts down by frame time and the component removes itself at or below zero, so it lasts
        /// 0.57 s on an updating player.
        /// </summary>
        private float remainingLifetime = .57f;

        public override void Update()
        {
            base.Update();
            remainingLifetime -= Engine.DeltaTime;

            if (remainingLifetime <= 0) RemoveSelf();
        }
    }

    internal class MossState
    {
        public static int MossStateNumber;

        internal static void Load()
        {
            Everest.Events.Player.OnRegisterStates += AddCustomState;
            Everest.Events.Player.OnDie += Player_OnDie;
        }

        private static void AddCustomState(Player player)
            => MossStateNumber = player.StateMachine.AddState("SantasGifts25/Moss", Update, Coroutine, Begin, End);

        /// <summary>
        /// Dying in the moss state returns the player to the normal state and removes the
        /// replacement sprite.
        /// </summary>
        private static void Player_OnDie(Player obj)
        {
            if (obj.StateMachine.State == MossStateNumber)
            {
                obj.StateMachine.ForceState(Player.StNormal);

                obj.Components.Get<PlayerSpriteReplacement>()?.RemoveSelf();
            }
        }

        internal static void Unload()
        {
            Everest.Events.Player.OnRegisterStates -= AddCustomState;
            Everest.Events.Player.OnDie -= Player_OnDie;
        }

        public static int Update()
        {
            // The player is looked up through the tracker instead of passed in; with none, state 0
            // is returned.
            Player player = Engine.Scene.Tracker.GetEntity<Player>();
            if (player == null)
                return 0;
            PlayerSpriteReplacement spriteReplacement = player.Components.Get<PlayerSpriteReplacement>();
            // Rebuilt here if the replacement was removed while the state continued, with the same
            // sprites and offset as Begin.
            if (spriteReplacement == null)
            {
                spriteReplacement = new PlayerSpriteReplacement(GFX.SpriteBank.Create("SSC2025_zaldarex_madeline_climb"),
                                        new(0f, -11f));
                player.Add(spriteReplacement);

                Sprite hair = GFX.SpriteBank.Create("SSC2025_zaldarex_madeline_climb_hair");
                spriteReplacement.CustomHairSprite = hair;
                hair.Position = new(0f, -11f);
                hair.Color = player.Hair.Color;
                player.Add(hair);
            }

            // Letting go of grab drops to the normal state, adding the player's LiftBoost to its
            // speed.
            if (!Input.GrabCheck)
            {
                player.Speed += player.LiftBoost;
                return Player.StNormal;
            }

            // Each axis approaches 60 in the input's sign at 1800 per second squared, so full
            // speed from rest takes 1/30 s.
            player.Speed = new Vector2(
                Calc.Approach(player.Speed.X, Math.Sign(Input.MoveX.Value) * 60, 30 * 60 * Engine.DeltaTime),
                Calc.Approach(player.Speed.Y, Math.Sign(Input.MoveY.Value) * 60, 30 * 60 * Engine.DeltaTime)
            );
            // Holding costs 6 * 60 / 16 = 22.5 stamina per second; going below zero ends the
            // state.
            player.Stamina -= 6 * 60 / 16f * Engine.DeltaTime;
            if (player.Stamina < 0)
            {
                player.Speed += player.LiftBoost;
                return Player.StNormal;
            }

            // A jump costs 27.5 more stamina and consumes the press; with stamina at exactly zero
            // no jump happens.
            if (player.Stamina > 0 && Input.Jump.Pressed)
            {
                player.Jump(true, true);
                Input.Jump.ConsumePress();
                player.Stamina -= 27.5f;
                player.Add(new MossStateBan());
                return Player.StNormal;
            }

            // When CanDash is true the state ends at once in whatever state StartDash returns.
            if (player.CanDash)
            {
                player.Speed += player.LiftBoost;
                return player.StartDash();
            }

            // Without moss one unit above, upward speed is clamped to zero, so the player cannot
            // climb past the top of the moss.
            if (!player.CollideCheck<FEZMoss>(player.Position - Vector2.UnitY))
                player.Speed = new(player.Speed.X, Math.Max(player.Speed.Y, 0));
            // Speed on an axis is zeroed when a Solid lies one unit ahead in that direction.
            if (player.Speed.Y < 0 && player.CollideCheck<Solid>(player.Position - Vector2.UnitY))
                player.Speed = new(player.Speed.X, 0);
            if (player.Speed.Y > 0 && player.CollideCheck<Solid>(player.Position + Vector2.UnitY))
                player.Speed = new(player.Speed.X, 0);
            if (player.Speed.X < 0 && player.CollideCheck<Solid>(player.Position - Vector2.UnitX))
                player.Speed = new(0, player.Speed.Y);
            if (player.Speed.X > 0 && player.CollideCheck<Solid>(player.Position + Vector2.UnitX))
                player.Speed = new(0, player.Speed.Y);

            // Any motion plays climb, standing still plays cling.
            if (player.Speed.X != 0 || player.Speed.Y != 0)
                spriteReplacement.PlayAnimation("climb", -1);
            else
                spriteReplacement.PlayAnimation("cling", -1);

            return MossStateNumber;
        }

        /// <summary>
        /// Always adds a fresh replacement and hair sprite, both 11 units up, with the hair tinted
        /// to the player's current hair colour.
        /// </summary>
        public static void Begin()
        {
            Player player = Engine.Scene.Tracker.GetEntity<Player>();
            if (player == null)
                return;
            PlayerSpriteReplacement spriteReplacement = new PlayerSpriteReplacement(GFX.SpriteBank.Create("SSC2025_zaldarex_madeline_climb"),
                                        new(0f, -11f));
            player.Add(spriteReplacement);

            Sprite hair = GFX.SpriteBank.Create("SSC2025_zaldarex_madeline_climb_hair");
            spriteReplacement.CustomHairSprite = hair;
            hair.Position = new(0f, -11f);
            hair.Color = player.Hair.Color;
            player.Add(hair);
        }

        public static void End()
        {
            Player player = Engine.Scene.Tracker.GetEntity<Player>();
            if (player == null)
                return;
            player.Components.Get<PlayerSpriteReplacement>()?.RemoveSelf();
        }

        internal static IEnumerator Coroutine()
        {
            yield break;
        }
    }
}
