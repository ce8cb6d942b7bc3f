/*
 * A collectible feather, built on FlyFeather, that puts the player into a custom state and draws a
 * quadratic Bézier curve from its own center through two map nodes. Load registers that state
 * through Everest and hooks several Player methods so that wherever they compare the state
 * machine's state against the constant 19, that value is swapped for the custom state id while the
 * player is in it. Touching the feather either bounces the player off its shield or starts the
 * state, resets T and stores this instance on the player under "SantasGifts.BezierPlumage".
 * Rendering, Update and GetNextFeatherDirection then read T and the nodes.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Mono.Cecil.Cil;
using Monocle;
using MonoMod.Cil;
using MonoMod.RuntimeDetour;
using MonoMod.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Celeste.Mod.SantasGifts25.Entities
{
    /// <summary>
    /// The constructor swaps the inherited PlayerCollider for one calling OnPlayer, so touching
    /// runs this class's logic. node0 starts at the feather's center, and the first two map nodes
    /// become the control point and the end point.
    /// </summary>
    [CustomEntity("SantasGifts25/BezierPlumage")]
    public class BezierPlumage : FlyFeather
    {
        public Vector2 Momentum = Vector2.One;

        public float introTimer = 999;
        public float introMaxTime = 999;

        float offset;

        private Player Player;
        public Vector2 node0;
        public Vector2 node1;
        public Vector2 node2;

        /// <summary>
        /// Curve parameter for the current flight. StartBezierFly resets it to 0, and Render and
        /// GetNextFeatherDirection read it.
        /// </summary>
        public float T = 0;      // point t on curve, from 0 to 1

        /// <summary>
        /// Stays -1 until OnRegisterStates assigns the id returned by AddState.
        /// </summary>
        public static int StBezierFly = -1;

        public BezierPlumage(EntityData data, Vector2 offset) : base(data, offset) {
            Remove(Components.Get<PlayerCollider>());
            Add(new PlayerCollider(OnPlayer));

            node0 = Center;
            node1 = data.NodesOffset(offset)[0];
            node2 = data.NodesOffset(offset)[1];
        }

        public override void Awake(Scene scene) {
            base.Awake(scene);
            Player = scene.Tracker.GetEntity<Player>();
        }

        

        private static List<ILHook> hooks;

        /// <summary>
        /// After each load of the constant 19 that directly follows a read of StateMachine.State,
        /// this pushes the Player (argument 0) and passes both values to GetFeatherState. The
        /// comparison then tests against that method's result.
        /// </summary>
        private static void modFeatherState(ILContext il) {
            ILCursor cursor = new ILCursor(il);
            while (cursor.TryGotoNext(MoveType.After, (instr) =>
                instr.MatchLdcI4(19) && instr.Previous.MatchCallvirt<StateMachine>("get_State"))) {

                cursor.Emit(OpCodes.Ldarg_0);
                cursor.EmitDelegate<Func<int, Player, int>>(GetFeatherState);
            }
            cursor.Index = 0;
        }

        /// <summary>
        /// Returns the custom id only while the player is already in that state, which makes the
        /// patched comparison true. In any other state the original constant is kept, so vanilla
        /// behavior is unchanged.
        /// </summary>
        public static int GetFeatherState(int old, Player player) {
            if (player.StateMachine.State != StBezierFly) return old;
            return StBezierFly;
        }

        static void OnRegisterStates(Player player) {
            StBezierFly = player.AddState("StBezierFly", BezierPlayerStates.BezierFlyUpdate, BezierPlayerStates.BezierFlyCoroutine, 
                BezierPlayerStates.BezierFlyBegin, BezierPlayerStates.BezierFlyEnd);
        }

        /// <summary>
        /// While the player is in the custom state and the sprite is untinted white, the sprite is
        /// drawn in the hair color and then restored to white, so the tint does not carry into
        /// later frames.
        /// </summary>
        static void PlayerSprite_Render(On.Celeste.PlayerSprite.orig_Render orig, PlayerSprite self) {
            Player entityAs = self.EntityAs<Player>();
            if (entityAs != null && self.Color == Color.White && entityAs.StateMachine.State == StBezierFly) {
                Color color = self.Color;
                self.SetColor(entityAs.Get<PlayerHair>()?.Color ?? self.Color);
                orig(self);
                self.Color = color;
            } else {
                orig(self);
            }
        }

        public static void Load() {
            hooks = new List<ILHook>();

            IL.Celeste.Player.UpdateHair += modFeatherState;
            IL.Celeste.Player.UpdateSprite += modFeatherState;
            IL.Celeste.Player.OnCollideH += modFeatherState;
            IL.Celeste.Player.OnCollideV += modFeatherState;
            IL.Celeste.Player.Render += modFeatherState;
            IL.Celeste.Player.BeforeDownTransition += modFeatherState;
            IL.Celeste.Player.BeforeUpTransition += modFeatherState;
            IL.Celeste.Player.HiccupJump += modFeatherState;

            Everest.Events.Player.OnRegisterStates += OnRegisterStates;

            // orig_Update and orig_UpdateSprite are reached by reflection, one as public and one
            // as non-public, and are kept in the list so that Unload can dispose them.
            hooks.Add(new ILHook(typeof(Player).GetMethod("orig_Update", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance), modFeatherState));
            hooks.Add(new ILHook(typeof(Player).GetMethod("orig_UpdateSprite", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance), modFeatherState));

            On.Celeste.PlayerSprite.Render += PlayerSprite_Render;
        }

        public static void Unload() {
            IL.Celeste.Player.UpdateHair -= modFeatherState;
            IL.Celeste.Player.UpdateSprite -= modFeatherState;
            IL.Celeste.Player.OnCollideH -= modFeatherState;
            IL.Celeste.Player.OnCollideV -= modFeatherState;
            IL.Celeste.Player.Render -= modFeatherState;
            IL.Celeste.Player.BeforeDownTransition -= modFeatherState;
            IL.Celeste.Player.BeforeUpTransition -= modFeatherState;
            IL.Celeste.Player.HiccupJump -= modFeatherState;

            Everest.Events.Player.OnRegisterStates -= OnRegisterStates;

            if (hooks != null) {
                foreach (ILHook hook in hooks) {
                    hook.Dispose();
                }
                hooks = null;
            }

            On.Celeste.PlayerSprite.Render -= PlayerSprite_Render;
        }


        /// <summary>
        /// Momentum records the player's velocity before any bounce or state change.
        /// </summary>
        private void OnPlayer(Player player) {
            DynamicData playerData = new(player);
            Logger.Log(LogLevel.Info, "BP", player.Sprite?.ToString() ?? "");
            playerData.Set("SantasGifts.BezierPlumage", this);

            Vector2 speed = player.Speed;
            Momentum = speed;

            if (shielded && !player.DashAttacking) {
                player.PointBounce(Center);
                moveWiggle.Start();
                shieldRadiusWiggle.Start();
                moveWiggleDir = (Center - player.Center).SafeNormalize(Vector2.UnitY);
                Audio.Play(SFX.game_06_feather_bubble_bounce, Position);
                Input.Rumble(RumbleStrength.Medium, RumbleLength.Medium);
            } else {
                // Read before StartBezierFly changes the state, so it can choose between the "get"
                // sound and the "renew" sound.
                var wasBezierFlying = player.StateMachine.State == StBezierFly;
                if (StartBezierFly(player)) {
                    if (!wasBezierFlying) {
                        Audio.Play(shielded ? SFX.game_06_feather_bubble_get : SFX.game_06_feather_get, Position);
                    } else {
                        Audio.Play(shielded ? SFX.game_06_feather_bubble_renew : SFX.game_06_feather_renew, Position);
                    }
                    Collidable = false;

                    Add(new Coroutine(BezierCollectRoutine(player, speed)));
                    if (!singleUse) {
                        outline.Visible = true;
                        respawnTimer = RespawnTime;
                    }
                }
            }
        }

        /// <summary>
        /// Stamina is refilled and T is reset even when the method returns false during a
        /// reflection fall. If the player is already flying, only the stored feather, timer, color
        /// and rumble are refreshed. Otherwise, setting the state runs the registered begin
        /// callback.
        /// </summary>
        public bool StartBezierFly(Player player) {
            player.RefillStamina();

            T = 0;

            if (player.StateMachine.State == Player.StReflectionFall) {
                return false;
            }

            if (player.StateMachine.State == StBezierFly) {
                DynamicData playerData = new(player);
                Logger.Log(LogLevel.Info, "BP", player.Sprite?.ToString() ?? "");
                playerData.Set("SantasGifts.BezierPlumage", this);

                player.starFlyTimer = 2f;
                player.Sprite.Color = Player.starFlyColor;
                Input.Rumble(RumbleStrength.Medium, RumbleLength.Medium);
            } else {
                player.StateMachine.State = StBezierFly;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private IEnumerator BezierCollectRoutine(Player player, Vector2 playerSpeed) {
            level.Shake();
            sprite.Visible = false;

            yield return 0.05f;

            // A player with zero velocity has no angle of their own, so the direction from the
            // player to the feather is used instead.
            float angle = playerSpeed == Vector2.Zero ? (Position - player.Center).Angle() : playerSpeed.Angle();
            level.ParticlesFG.Emit(P_Collect, 10, Position, Vector2.One * 6f);
            SlashFx.Burst(Position, angle);
        }

        /// <summary>
        /// Player is the entity the tracker gave Awake. With the player in flight, the de Casteljau
        /// construction is drawn at T. At T = 0.5 the gold segment joins the midpoints of
        /// node0–node1 and node1–node2, and the middle dot is the curve point.
        /// </summary>
        public override void Render() {
            DrawBezier();

            if (Player.StateMachine.State == StBezierFly) {
                Draw.Line((1 - T) * node0 + T * node1, (1 - T) * node1 + T * node2, Color.Gold * 0.8f);
                Draw.Circle((1 - T) * node0 + T * node1, 1, Color.Gold * 0.8f, 2, 8);
                Draw.Circle((1 - T) * node1 + T * node2, 1, Color.Gold * 0.8f, 2, 8);
                Draw.Circle(GetPointOnCurve(T), 1, Color.Gold * 0.8f, 2, 8);
            }

            Draw.Line(node0, node1, Color.PaleGoldenrod * 0.8f);
            Draw.Line(node1, node2, Color.PaleGoldenrod * 0.8f);
            Draw.Circle(node0, 2, Color.PaleGoldenrod * 0.8f, 4, 8);
            Draw.Circle(node1, 2, Color.PaleGoldenrod * 0.8f, 4, 8);
            Draw.Circle(node2, 2, Color.PaleGoldenrod * 0.8f, 4, 8);

            base.Render();
        }

        /// <summary>
        /// Samples about 1/step points. A point is skipped when (t + offset) mod 0.05 is below
        /// 0.025, so the curve shows as dashes and gaps, each 0.025 long in t.
        /// </summary>
        public void DrawBezier(float step = 0.001f) {
            for (float t = 0; t <= 1; t += step) {
                if ((t + offset) % 0.05 < 0.025)
                    continue; 
                Draw.Point(GetPointOnCurve(t), Color.Gold * 0.2f);
            }
        }

        public override void Update() {
            base.Update();
            // Each frame, node0 moves toward Center by the factor respawnTimer / RespawnTime. At a
            // ratio of 0.5, a node0 that is 20 px away ends up 10 px away.
            if (respawnTimer > 0 && Player.StateMachine.State != StBezierFly) {
                node0 = Vector2.Lerp(Center, node0, respawnTimer / RespawnTime);
            }
            // Decreasing offset slides the dash pattern along the curve over time. The remainder
            // keeps it within (-0.1, 0].
            offset -= Engine.DeltaTime / 30f;
            offset %= 0.1f;
        }

        /// <summary>
        /// Quadratic Bézier built from nested lerps. t = 0 gives node0, t = 1 gives node2, and t =
        /// 0.5 gives 0.25·node0 + 0.5·node1 + 0.25·node2.
        /// </summary>
        public Vector2 GetPointOnCurve(float t) {
            t = Calc.Clamp(t, 0f, 1f);
            return (1 - t) * ((1 - t) * node0 + t * node1) + t * ((1 - t) * node1 + t * node2);
        }

        /// <summary>
        /// The segment between the two first-level lerp points points along the curve's derivative,
        /// so its angle is the tangent direction. Unlike GetPointOnCurve, t is not clamped here.
        /// </summary>
        public float GetTangentAngle(float t) {
            Vector2 q0 = (1 - t) * node0 + t * node1;
            Vector2 q1 = (1 - t) * node1 + t * node2;
            return Calc.Angle(q0, q1);
        }

        public Vector2 GetNextFeatherDirection() {
            return Calc.AngleToVector(GetTangentAngle(T), 0.5f);
        }
    }
}
