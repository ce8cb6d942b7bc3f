/*
 * Implements a very heavy object the player can drag along the ground or lift and carry, with
 * three states: resting or sliding, dragged, and carried. Static On-hooks registered by Load find
 * the tracked instance and, depending on its State, delay the player's jump and throw or block
 * climbing. Update runs a per-frame state machine. Normal applies gravity and friction, drag moves
 * the body beside the walking player and can become carry when up is held, and carry drains a
 * stamina pool that ends in a forced drop and a tired cutscene. A ComponentSwapper keeps exactly
 * one of the Draggable and Holdable components attached. Awake must run before Update, because it
 * creates the colliders, helper entities and swapper; the static guard flags and VhbScene are
 * shared by all instances.
 */
using System;
using System.Collections;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.Entities;
using FMOD.Studio;
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod.RuntimeDetour;
using System.Linq;
using System.Collections.Generic;
using MonoMod.Cil;
using MonoMod.Utils;
using MonoMod;




namespace Celeste.Mod.SantasGifts25
{
    [CustomEntity("SantasGifts25/VeryHeavyThrowable")]
    [Tracked]
    public partial class VeryHeavyThrowable : Actor
    {
        /// <summary>
        /// State values; Update also appends them to "VeryHeavyThrowable_InState_", producing
        /// session flags ending in 0, 1 and 2.
        /// </summary>
        private const int StNormal = 0;
        private const int StDrag = 1;
        private const int StPickup = 2;
        /// <summary>
        /// Static and shared by all instances; every constructor call rebuilds it with the same
        /// snow-colored dust settings.
        /// </summary>
        private static ParticleType P_Dust;


        private Holdable Hold;
        private Draggable Drag;
        /// <summary>
        /// Starts with Drag attached and Hold detached; each Swap call flips which one is on the
        /// entity.
        /// </summary>
        private ComponentSwapper<Draggable, Holdable> Swap;
        private Sprite sprite;
        private int State;
        private Vector2 Speed;
        /// <summary>
        /// Seconds of carrying left: falls by DeltaTime while carried and refills toward
        /// StaminaTimer at one unit per second in the other states.
        /// </summary>
        private float Stamina;
        private Player Player;
        /// <summary>
        /// Set on every airborne frame and cleared by the MoveV collision callback, so landing
        /// effects play once per fall rather than every frame.
        /// </summary>
        private bool ImpactFlag = false;

        public static ILHook HookPlayerPickupCoroutine;

        /// <summary>
        /// Pairs with Unload, which removes the same five handlers; calling Load twice would
        /// register each handler twice.
        /// </summary>
        public static void Load()
        {
            On.Celeste.Holdable.Check += Hook_HoldableCheck;
            On.Celeste.Player.Jump += Hook_PlayerJump;
            On.Celeste.Player.Throw += Hook_PlayerThrow;
            On.Celeste.Player.ClimbCheck += Hook_ClimbCheck;
            On.Celeste.Player.ClimbHopBlockedCheck += Hook_ClimbHopBlockedCheck;
        }

        public static void Unload()
        {
            On.Celeste.Holdable.Check -= Hook_HoldableCheck;
            On.Celeste.Player.Jump -= Hook_PlayerJump;
            On.Celeste.Player.Throw -= Hook_PlayerThrow;
            On.Celeste.Player.ClimbCheck -= Hook_ClimbCheck;
            On.Celeste.Player.ClimbHopBlockedCheck -= Hook_ClimbHopBlockedCheck;
        }

        /// <summary>
        /// Returning true reports the hop as blocked. That happens while dragging, or while the
        /// player overlaps either slip probe, even before a drag has begun. GetEntity returns only
        /// the first tracked instance, so only that one is consulted.
        /// </summary>
        public static bool Hook_ClimbHopBlockedCheck(On.Celeste.Player.orig_ClimbHopBlockedCheck orig, Player player)
        {
            VeryHeavyThrowable v;
            if ((v = player.Scene.Tracker.GetEntity<VeryHeavyThrowable>()) is not null)
            {
                if (v is not null)
                {
                    if (v.State == StDrag || v.SlipL.CollideCheck<Player>() || v.SlipR.CollideCheck<Player>()) return true;
                }
            }
            return orig(player);
        }
        /// <summary>
        /// Makes climbing impossible for the whole drag, so holding grab pulls the object instead
        /// of latching onto a wall.
        /// </summary>
        public static bool Hook_ClimbCheck(On.Celeste.Player.orig_ClimbCheck orig, Player player, int dir, int yadd)
        {
            VeryHeavyThrowable v;
            if ((v = player.Scene.Tracker.GetEntity<VeryHeavyThrowable>()) is not null)
            {
                if (v.State == StDrag) return false;
            }
            return orig(player, dir, yadd);
        }
        /// <summary>
        /// False while a delayed throw is pending; during that time every Player.Throw call is
        /// swallowed, including throws of other holdables.
        /// </summary>
        public static bool CanThrowFlag = true;
        /// <summary>
        /// Only a throw with MoveY at or below zero, made while this object is carried, is
        /// postponed; any other throw reaches the original immediately.
        /// </summary>
        public static void Hook_PlayerThrow(On.Celeste.Player.orig_Throw orig, Player player)
        {
            if (!CanThrowFlag) return;
            if (Input.MoveY <= 0)
            {
                VeryHeavyThrowable v;
                if ((v = player.Scene.Tracker.GetEntity<VeryHeavyThrowable>()) is not null)
                {
                    if (v is not null && v.State == StPickup)
                    {
                        player.Add(new Coroutine(DelayThrow(v, orig, player)));
                        CanThrowFlag = false;
                        return;
                    }
                }
            }
            orig(player);
        }
        /// <summary>
        /// Negative means upward; the constructor overwrites it from entity data, and OnHoldRelease
        /// uses it as the launch Speed.Y.
        /// </summary>
        private float throwVSpeed = -200;
        /// <summary>
        /// Returns null until some instance has been added to a scene; after that it returns the
        /// first tracked instance in the most recent such scene.
        /// </summary>
        public static VeryHeavyThrowable Get(){
            if (VhbScene is null) return null;
            return VhbScene.Tracker.GetEntity<VeryHeavyThrowable>();
        }
        /// <summary>
        /// Wind-up before the real throw. The sprite shifts 2 px against the facing and 1 px down.
        /// If the player turns, the X offset is mirrored: facing right gives (-2,1), and turning
        /// left moves the sprite by +4 to net (2,1), matching the new vector.
        /// </summary>
        public static IEnumerator DelayThrow(VeryHeavyThrowable v, On.Celeste.Player.orig_Throw orig, Player player)
        {
            Facings SpriteDir = player.Facing;
            float t = v.throwDelay;

            Vector2 vector = new((int)player.Facing * -2, 1);

            v.sprite.Position += vector;

            while (t > 0)
            {
                // Abort path when the object was dropped or changed state: it reopens the guard
                // without throwing. Update's normal branch later zeroes sprite.Position.
                if (v.State != StPickup || player.Holding is null)
                {
                    CanThrowFlag = true;
                    yield break;
                }
                if (player.Facing != SpriteDir)
                {
                    SpriteDir = player.Facing;
                    vector.X *= -1;
                    v.sprite.Position += 2 * vector.X * Vector2.UnitX;
                }
                yield return null;
                // Decrement happens after the yield, so with throwDelay 0.5 at 60 fps the loop
                // runs about 30 frames.
                t -= Engine.DeltaTime;
            }
            v.sprite.Position -= vector;
            CanThrowFlag = true;
            // Checked again because the player may have let go on the last waiting frame; the
            // guard is already reopened either way.
            if (player.Holding is not null && v.State == StPickup)
            {
                orig(player);
            }
        }

        /// <summary>
        /// Last scene any instance was added to; Get reads it.
        /// </summary>
        public static Scene VhbScene;
        public override void Added(Scene scene)
        {
            base.Added(scene);
            VhbScene = scene;
        }

        public override void Removed(Scene scene)
        {
            base.Removed(scene);
            // A pending wind-up coroutine may have been dropped with the player, so the guards reopen here.
            CanThrowFlag = true;
            canJumpFlag = true;
        }

        /// <summary>
        /// Also clears both guards at scene end, so a pending coroutine that never finished cannot
        /// leave jumping or throwing locked in the next scene.
        /// </summary>
        public override void SceneEnd(Scene scene)
        {
            base.SceneEnd(scene);
            CanThrowFlag = true;
            canJumpFlag = true;
        }

        private static bool canJumpFlag = true;
        /// <summary>
        /// While carrying, the jump is replaced by DelayJump; while canJumpFlag is false, every
        /// Player.Jump call does nothing.
        /// </summary>
        public static void Hook_PlayerJump(On.Celeste.Player.orig_Jump orig, Player player, bool particles, bool playSfx)
        {
            if (!canJumpFlag) return;
            VeryHeavyThrowable v;
            if ((v = player.Scene.Tracker.GetEntity<VeryHeavyThrowable>()) is not null)
            {
                if (v is not null && v.State == StPickup)
                {
                    player.Add(new Coroutine(DelayJump(v, orig, player, particles, playSfx)));
                    canJumpFlag = false;
                    return;
                }
            }
            orig(player, particles, playSfx);
        }
        /// <summary>
        /// Crouch before a carried jump. The player is frozen in StDummy and plays "pickUpSlow"
        /// while the sprite sinks 2 px for jumpDelay seconds. Both exit paths undo the offset and
        /// return the player to StNormal, and the jump fires only if the player is still carrying.
        /// </summary>
        public static IEnumerator DelayJump(VeryHeavyThrowable v, On.Celeste.Player.orig_Jump orig, Player player, bool particles, bool playSfx)
        {

            float t = v.jumpDelay;
            // Dummy state removes normal control, so the player cannot walk or act during the
            // wind-up.
            player.StateMachine.State = Player.StDummy;
            player.DummyAutoAnimate = false;
            player.ForceCameraUpdate = true;

            v.sprite.Position += new Vector2(0, 2);

            player.Sprite.Play("pickUpSlow");

            while (t > 0)
            {
                if (v.State != StPickup || player.Holding is null)
                {
                    canJumpFlag = true;
                    v.sprite.Position += new Vector2(0, -2);
                    player.StateMachine.State = Player.StNormal;
                    yield break;
                }
                yield return null;
                t -= Engine.DeltaTime;
            }
            v.sprite.Position += new Vector2(0, -2);
            player.StateMachine.State = Player.StNormal;
            canJumpFlag = true;
            if (player.Holding is not null && v.State == StPickup)
            {
                orig(player, particles, playSfx);
            }
        }

        // Override component's Check method
        public static bool Hook_HoldableCheck(On.Celeste.Holdable.orig_Check orig, Holdable holdable, Player player)
        {
            // Only this entity gets the extra grounded conditions; OnGround here is the Actor's
            // own check for solid ground below it.
            if (holdable.Entity is VeryHeavyThrowable)
            {
                // Allow pickup only while both the player and the throwable are on the ground
                return orig(holdable, player) && player.onGround && (holdable.Entity as VeryHeavyThrowable).OnGround();
            }

            // Default behavior for other entities
            return orig(holdable, player);
        }

        /// <summary>
        /// While dragging, reports that no wall jump is possible, so the original check is skipped
        /// entirely.
        /// </summary>
        public static bool Hook_GrabCheck(On.Celeste.Player.orig_WallJumpCheck orig, Player player, int dir)
        {
            VeryHeavyThrowable v;
            if ((v = player.Scene.Tracker.GetEntity<VeryHeavyThrowable>()) is not null)
            {
                if (v is not null && v.State == StDrag)
                {
                    return false;
                }
            }
            return orig(player, dir);
        }
        /// <summary>
        /// Drag pickup component. Each frame it swaps the entity's collider for DragCollider, tests
        /// for overlap and restores the old collider. OnPickup fires while grab is held and the
        /// player is on the ground, and either overlaps or is already dragging; otherwise OnRelease
        /// fires every frame.
        /// </summary>
        internal class Draggable : Component
        {
            private Player Player;
            public Collider DragCollider;
            public Action OnPickup;
            public Action OnRelease;

            public VeryHeavyThrowable Throwable;
            public Draggable(Player player, VeryHeavyThrowable parent) : base(true, true)
            {
                this.Player = player;
                this.Throwable = parent;
            }

            public override void Update()
            {
                base.Update();

                Collider collider = base.Entity.Collider;
                // Temporary swap: only the overlap test below sees DragCollider, and the original
                // is put back before the method returns.
                base.Entity.Collider = this.DragCollider;

                // The StDrag clause keeps an active drag going even after the player leaves the
                // drag box; releasing grab or leaving the ground ends it.
                if (this.OnPickup != null && ((base.Entity.CollideCheck<Player>() || Throwable.State == StDrag) && Input.GrabCheck && this.Player.onGround))
                {
                    this.OnPickup();
                }
                else if (this.OnRelease != null)
                {
                    this.OnRelease();
                }
                base.Entity.Collider = collider;

            }
        }

        /// <summary>
        /// Holds two components with exactly one attached. Switch false means Component1 is on the
        /// entity, and Removed detaches both.
        /// </summary>
        internal class ComponentSwapper<S, T> : Component where S : Component where T : Component
        {
            private S Component1;
            private T Component2;
            private bool Switch;

            public ComponentSwapper(S c1, T c2) : base(true, true)
            {
                Component1 = c1;
                Component2 = c2;
            }

            public override void Added(Entity entity)
            {
                base.Added(entity);
                entity.Add(Component1);
            }
            public override void Removed(Entity entity)
            {
                base.Removed(entity);
                entity.Remove(Component1, Component2);
            }

            /// <summary>
            /// With Switch false, it removes Component1, adds Component2 and sets Switch true, and
            /// the reverse when true. Callers swap on each state change between drag and carry so
            /// the attached component matches State.
            /// </summary>
            public void Swap()
            {
                base.Entity.Remove(this.Switch ? Component2 : Component1);
                base.Entity.Add(this.Switch ? Component1 : Component2);
                this.Switch = !this.Switch;
            }
        }

        /// <summary>
        /// Freezes the player in a "tired" dummy state for StaminaRecoveryTime seconds after
        /// stamina runs out. While it exists, Update forces the throwable back to StNormal every
        /// frame.
        /// </summary>
        [Tracked(false)]
        internal class TiredCutscene : CutsceneEntity
        {
            public override void OnBegin(Level level)
            {
                // The level's cutscene state is cleared immediately, so only the coroutine's dummy
                // lock holds the player.
                level.InCutscene = false;
                level.CancelCutscene();
                base.Add(new Coroutine(this.CutsceneCoroutine(level)));
            }

            public IEnumerator CutsceneCoroutine(Level level)
            {
                Player player = level.Tracker.GetEntity<Player>();
                player.StateMachine.State = Player.StDummy;
                player.DummyAutoAnimate = false;
                player.ForceCameraUpdate = true;

                player.Sprite.Play("tired");

                // Duration comes from the first tracked throwable, so one must exist when the
                // cutscene starts.
                float t = level.Tracker.GetEntity<VeryHeavyThrowable>().StaminaRecoveryTime;

                while (t > 0)
                {
                    t -= Engine.DeltaTime;
                    yield return null;
                }

                player.StateMachine.State = Player.StNormal;
                base.EndCutscene(level);
            }

            public override void OnEnd(Level level)
            {
            }
        }
        /// <summary>
        /// Draggable calls this every frame the drag conditions hold, and OnDragRelease every frame
        /// they do not.
        /// </summary>
        private void OnDragPickup()
        {
            this.State = StDrag;
        }
        private void OnDragRelease()
        {
            this.State = StNormal;
        }
        /// <summary>
        /// Holdable release callback. Unless aim points straight down or MoveY exceeds 0.5, the
        /// object launches at throwVSpeed and 160 px/s toward the facing. It then snaps to whole
        /// pixels, steps 1 px toward the facing, returns to StNormal and swaps back to Draggable.
        /// </summary>
        private void OnHoldRelease(Vector2 p)
        {
            if (Input.GetAimVector() != Vector2.UnitY && Input.MoveY <= 0.5)
            {
                Speed.Y = throwVSpeed;
                Speed.X = (int)Player.Facing * 160;
            }
            Position = Calc.Round(Position);
            MoveH((int)Player.Facing);
            this.State = StNormal;
            this.Swap.Swap();
            return;
        }

        /// <summary>
        /// Tuning values, all read from entity data in the constructor.
        /// </summary>
        public float MaxSlipSpeed;
        public float SlipSpeed;
        public float DragForce;
        public float CarrySlowdown;
        public float StaminaTimer;
        public float StaminaRecoveryTime;
        /// <summary>
        /// Created in Awake with offsets 0 and 16. Update tests them against Player and Solid for
        /// dragging, slipping and ending a drag.
        /// </summary>
        private SlipCollider SlipL;
        private SlipCollider SlipR;
        private BottomCollider SlipD;
        private GiantClimbBlockerIDontKnowAnymore ClimbBlocker;
        private float slipTime = 0;
        private Collider DragCollider;
        private Collider NormalCollider;
        private float jumpDelay;
        private float throwDelay;
        private bool RDrag;
        private bool LDrag;
        private ClimbBlocker blocker;
        private LightSource Light;
        private EventInstance dragSfx;
        private EventInstance landingSfx;
        private EventInstance slideSfx;
        /// <summary>
        /// Zero in normal, one in drag, set to 24 when lifting and then decremented each carried
        /// frame; while positive, the giant blocker stays collidable. At 60 fps the 24 frames last
        /// about 0.4 s.
        /// </summary>
        private int pickupBlocker;

        public VeryHeavyThrowable(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            State = StNormal;
            P_Dust = new ParticleType(ParticleTypes.Dust);
            P_Dust.Color = Color.Snow;
            P_Dust.Color2 = Color.WhiteSmoke;
            P_Dust.SpeedMax = 30f;
            P_Dust.DirectionRange = 180;
            P_Dust.Direction = 90f;
            P_Dust.Friction = 20;
            P_Dust.ColorMode = ParticleType.ColorModes.Choose;

            // Every tuning value falls back to the shown default when the map omits it.
            StaminaTimer = data.Float("staminaTimer", 10);
            DragForce = data.Float("dragForce", 2f);
            CarrySlowdown = data.Float("carrySlowdown", 1.5f);
            StaminaRecoveryTime = data.Float("staminaRecoveryTime", 5);
            SlipSpeed = data.Float("slipSpeed", 0.7f);
            MaxSlipSpeed = data.Float("maxSlipSpeed", 15);
            jumpDelay = data.Float("jumpDelay", 0.5f);
            throwDelay = data.Float("throwDelay", 0.5f);
            throwVSpeed = data.Float("throwVSpeed", -200f);

            Light = new LightSource(Center, Color.White, data.Float("lightAlpha", 1), data.Float("lightRadius", 32),
                data.Int("lightStartFade", 64),
                data.Int("lightEndFade", 128));
            base.Add(sprite = GFX.SpriteBank.Create("SSC2025_VeryHeavyThrowable"));
            sprite.SetOrigin(11, 24);
            Depth = 100;

            Hold = new Holdable();
            Hold.PickupCollider = new Hitbox(24, 12, -12, -12);
            Hold.SlowFall = false;
            Hold.SlowRun = true;
            // Pickup only takes effect on the ground; resetting slipTime keeps a leftover slide
            // from feeding speed once the object is put down.
            Hold.OnPickup = (() =>
            {
                if (!Player.onGround) return;
                slipTime = 0;
                this.State = StPickup;
            });
            Hold.SpeedGetter = (() => this.Speed);

            Stamina = StaminaTimer;

            LiftSpeedGraceTime = 0.1f;
            // Lets the entity keep updating during room transitions.
            base.Tag = Tags.TransitionUpdate;
            base.Add(new MirrorReflection());
        }

        public override void Awake(Scene scene)
        {
            base.Awake(scene);
            Player = scene.Tracker.GetEntity<Player>();
            // Requires a Player in the scene at Awake. The normal hitbox copies the player's
            // collider size, so a null player fails here.
            base.Collider = NormalCollider = new Hitbox(Player.Collider.Width, Player.Collider.Height, -4, -12);
            DragCollider = new Hitbox(24, 8, -12, -12);

            scene.Add(SlipL = new SlipCollider (this, 0));
            scene.Add(SlipR = new SlipCollider (this, 16));
            scene.Add(SlipD = new BottomCollider(this));
            scene.Add(ClimbBlocker = new GiantClimbBlockerIDontKnowAnymore(this));
            scene.Add(Light);

            this.Drag = new Draggable(Player, this);
            Drag.DragCollider = new Hitbox(22, 8, -11, -8);
            Drag.OnPickup = OnDragPickup;
            Drag.OnRelease = OnDragRelease;
            // The swapper attaches Drag first, so the object starts out draggable and becomes
            // holdable only through Swap.
            base.Add(Swap = new ComponentSwapper<Draggable, Holdable>(Drag, Hold));
            Hold.OnRelease = OnHoldRelease;
        }

        public override void Update()
        {
            base.Update();
            // All three flags are cleared, then the branch for the state at entry sets its own
            // flag. A state change within the frame shows up in the flags only on the next Update.
            SceneAs<Level>().Session.SetFlag("VeryHeavyThrowable_InState_" + StNormal, false);
            SceneAs<Level>().Session.SetFlag("VeryHeavyThrowable_InState_" + StDrag, false);
            SceneAs<Level>().Session.SetFlag("VeryHeavyThrowable_InState_" + StPickup, false);

            Light.Position = Center;

            if (!OnGround())
            {
                ImpactFlag = true;
            }

            if (!(Scene.Tracker.GetEntity<TiredCutscene>() is null))
                State = StNormal;

            sprite.SetOrigin(11, 24);

            // Reset every frame, then overridden when pulling (1000) or carrying (-20).
            Player.varJumpSpeed = -105f;
            SlipL.Collidable = SlipR.Collidable = true;
            base.Collider = NormalCollider;
            if (State == StNormal)
            {
                SceneAs<Level>().Session.SetFlag("VeryHeavyThrowable_InState_" + StNormal, true);

                sprite.Position = Vector2.Zero;

                pickupBlocker = 0;
                RDrag = LDrag = false;
                // Approach by DeltaTime restores one stamina unit per second; for example, from 4
                // back to 10 takes 6 s.
                Stamina = Calc.Approach(Stamina, StaminaTimer, Engine.DeltaTime);
                sprite.Play("normal");
                // Gravity: fall speed approaches 200 at 1000 px/s², and horizontal speed decays
                // toward zero at 300 px/s².
                Speed.Y = Calc.Approach(Speed.Y, 200, 1000 * Engine.DeltaTime);
                Speed.X = Calc.Approach(Speed.X, 0, Engine.DeltaTime*300f);
                // When the body overlaps a solid but the bottom probe does not, it sinks 1 px per
                // frame.
                if (CollideCheck<Solid>() && !SlipD.CollideCheck<Solid>())
                {
                    this.Position.Y += 1;
                }

            }
            else if (State == StDrag)
            {
                SceneAs<Level>().Session.SetFlag("VeryHeavyThrowable_InState_" + StDrag, true);

                pickupBlocker = 1;
                Stamina = Calc.Approach(Stamina, StaminaTimer, Engine.DeltaTime);
                if (LDrag || RDrag) Player.varJumpSpeed = 1000f;
                // The rotated pull sprite shows only when the player stands at least 4 px higher
                // than the object's bottom and is actively pulling.
                if (Player.Bottom <= Bottom - 4)
                {
                    if (LDrag || RDrag)
                    {
                        sprite.Play("drag_rot");
                    }
                    else
                    {
                        if (Math.Abs(Player.Center.X - Center.X) < 12)
                        {
                            sprite.Play("normal");
                        }
                        else
                        {
                            sprite.Play("drag");
                        }
                    }
                }

                else
                {
                    if (Math.Abs(Player.Center.X - Center.X) < 12)
                    {
                        sprite.Play("normal");
                    }
                    else
                    {
                        sprite.Play("drag");
                    }
                }
                // Pulling starts once the player has passed a probe's center while facing and
                // moving away from the object.
                if (Player.Position.X > SlipR.Center.X && Player.Facing == Facings.Right && Player.Speed.X > 0)
                {
                    RDrag = true;
                }
                else if (Player.Position.X < SlipL.Center.X && Player.Facing == Facings.Left && Player.Speed.X < 0)
                {
                    LDrag = true;
                }
                // Pulling stops as soon as horizontal aim no longer points away.
                if (RDrag && Input.Aim.Value.X <= 0f) RDrag = false;
                if (LDrag && Input.Aim.Value.X >= 0f) LDrag = false;
                if (RDrag)
                {
                    // The player is pushed back by DragForce times DeltaTime per frame (2 at 60
                    // fps is about 0.033 px). The object's edge then closes on the player by at
                    // most Player.Speed.X px per frame, a step not scaled by DeltaTime.
                    Player.WindMove(-MathF.Sign(Player.Speed.X) * DragForce * Engine.DeltaTime * Vector2.UnitX);
                    Right = Calc.Approach(Right, Player.Position.X - 4, Player.Speed.X);
                    sprite.Scale.X = 1;
                }
                else if (LDrag)
                {
                    Player.WindMove(-MathF.Sign(Player.Speed.X) * DragForce * Engine.DeltaTime * Vector2.UnitX);
                    Left = Calc.Approach(Left, Player.Position.X + 4, -Player.Speed.X);
                    sprite.Scale.X = -1;
                }
                else
                {
                    Speed.X = Calc.Approach(Speed.X, 0, Engine.DeltaTime * 500);
                }

                // Lifting needs up held, with vertical centers within 4 px, and either the climb
                // hop not blocked or no wall jump available at the facing.
                if (Input.GetAimVector(Facings.Right) == -Vector2.UnitY)
                {
                    if ((!Player.ClimbHopBlockedCheck() || !Player.WallJumpCheck((int)Player.Facing)) && MathF.Abs(Center.Y - Player.Center.Y) <= 4)
                    {
                        // The blocker counter starts at 24 frames before the swap attaches
                        // Holdable.
                        pickupBlocker = 24;
                        this.Swap.Swap();
                        State = StPickup;
                    }
                }

                if (Scene.OnInterval(0.1f))
                {
                    if (LDrag || RDrag)
                    {
                        SceneAs<Level>().Particles.Emit(VeryHeavyThrowable.P_Dust, (RDrag) ? Calc.Range(Calc.Random, BottomLeft, BottomCenter) : Calc.Range(Calc.Random, BottomCenter, BottomRight));
                    }
                }

                // When the object's bottom is above the player's, it falls faster, up to 300 at
                // 2000 px/s².
                if (Bottom < Player.Bottom)
                {
                    Speed.Y = Calc.Approach(Speed.Y, 300, 2000 * Engine.DeltaTime);

                }

                // The drag ends when the probe top and the player's feet differ by more than 3 px,
                // when the object is slipping, or when the player touches neither probe.
                if (MathF.Abs(SlipR.Top - Player.Bottom) > 3 || slipTime != 0 || (!SlipL.CollideCheck<Player>() && !SlipR.CollideCheck<Player>()))
                {
                    State = StNormal;
                }
                base.Collider = NormalCollider;
            }
            else
            {
                SceneAs<Level>().Session.SetFlag("VeryHeavyThrowable_InState_" + StPickup, true);

                // Carry branch: the probes are disabled, the object is held still, and stamina
                // drains one unit per second.
                pickupBlocker--;
                RDrag = LDrag = false;
                SlipR.Collidable = SlipL.Collidable = false;
                Player.varJumpSpeed = -20f;
                Stamina -= Engine.DeltaTime;
                sprite.Play("carry");
                sprite.SetOrigin(11, 20);
                Speed.Y = 0;
                Speed.X = Calc.Approach(Speed.X, 0, Engine.DeltaTime * 500);
                // Pushes the player against their own motion; at 90 px/s with CarrySlowdown 1.5,
                // that is 60 px/s, or 1 px per frame at 60 fps.
                Player.WindMove(-Player.Speed.X/CarrySlowdown * Engine.DeltaTime * Vector2.UnitX);
                // Pins the player's climbing stamina to zero once less than one second remains,
                // and to full (110) before that.
                if (Stamina < 1f)
                {
                    Player.Stamina = 0f;
                }
                else
                {
                    Player.Stamina = 110f;
                }
                // Exhaustion drops the object and swaps back to Draggable. It also starts the
                // tired cutscene and refills stamina so the next carry starts full.
                if (Stamina <= 0f)
                {
                    State = StNormal;
                    Swap.Swap();
                    Scene.Add(new TiredCutscene());
                    Stamina = StaminaTimer;
                    Depth = 100;

                }
            }


            // The collision callback runs the landing effect only on the first vertical hit after
            // being airborne: one landing sound and 16 dust particles along the bottom.
            MoveV(Speed.Y * Engine.DeltaTime, data => {
                if (Speed.Y == 0 || !this.ImpactFlag) return;
                
                ImpactFlag = false;

                Speed.Y = 0;
                landingSfx = Audio.Play("event:/teltenor/bag/landing", Center);
                landingSfx?.setParameterValue("fade", Speed.Y / 120);
                for (int i = 0; i < 16; i++)
                    SceneAs<Level>().Particles.Emit(VeryHeavyThrowable.P_Dust, Calc.Range(Calc.Random, BottomLeft, BottomRight));
                return;
            }, null);

            // Slipping happens while not carried and only one probe touches a solid; the object
            // accelerates away from that side. With SlipSpeed 0.7, the added speed builds 0.7,
            // 2.1, 4.2, 7.0, 10.5, 14.7 and hits the default cap of 15 on the seventh frame.
            if (State != StPickup)
            {
                if (SlipL.CollideCheck<Solid>() && !SlipR.CollideCheck<Solid>())
                {
                    slipTime += SlipSpeed;
                    Speed.X += slipTime;
                    Speed.X = MathF.Min(Speed.X, MaxSlipSpeed);
                    State = StNormal;
                    dragSfx?.setParameterValue("fade", Math.Abs(Speed.X) / MaxSlipSpeed);
                }
                else if (SlipR.CollideCheck<Solid>() && !SlipL.CollideCheck<Solid>())
                {
                    slipTime += SlipSpeed;
                    Speed.X -= slipTime;
                    Speed.X = MathF.Max(Speed.X, -MaxSlipSpeed);
                    State = StNormal;
                    dragSfx?.setParameterValue("fade", Math.Abs(Speed.X) / MaxSlipSpeed);
                }
                else
                {
                    dragSfx?.setParameterValue("fade", 1);
                    // With no one-sided contact, slipTime decays by one per frame down to zero,
                    // which allows dragging again.
                    slipTime--;
                    slipTime = MathF.Max(0, slipTime);
                }
            }
            // The ClimbBlocker is added to the player only once; afterwards it is found among the
            // player's components.
            if (!Player.Components.Contains(blocker))
            {
                Player.Add(blocker = new ClimbBlocker(false));
            }
            // The drag sound starts when the object moves sideways, is pulled, or slips, and stops
            // when it is neither pulled nor slipping.
            if (dragSfx == null && !(Speed.X == 0) && dragSfx is null)
            {
                dragSfx = (Audio.Play("event:/teltenor/bag/dragging", Center));
            }
            else
            {
                if (Speed.X == 0 && (RDrag || LDrag) && dragSfx is null)
                {
                    dragSfx = (Audio.Play("event:/teltenor/bag/dragging", Center));
                }
                else if (slipTime != 0 && dragSfx is null)
                {
                    dragSfx = Audio.Play("event:/teltenor/bag/dragging", Center);
                }
                else
                {
                    if (!RDrag && !LDrag && slipTime == 0)
                    {
                        Audio.Stop(dragSfx);
                        dragSfx = null;
                    }
                }
            }
            // A finished event is dropped so a new one can start on a later frame.
            if (!Audio.IsPlaying(dragSfx))
            {
                dragSfx = null;
            }
            // Remaining carry stamina is published as the "VHT_Stamina" session slider each frame.
            SceneAs<Level>().Session.SetSlider("VHT_Stamina", Stamina);
            // Horizontal movement comes last, after the state branch and slip logic have set
            // Speed.X.
            MoveH(Speed.X * Engine.DeltaTime, null);
        }

        public override void Render()
        {
            base.Render();

        }

        internal partial class SlipCollider : Entity
        {
            /// <summary>
            /// Receives 0 for SlipL and 16 for SlipR from Awake.
            /// </summary>
            int offset;
            private VeryHeavyThrowable parent;
            private ClimbBlocker blocker;
        }
 
        internal partial class BottomCollider : Entity
        {
            private VeryHeavyThrowable parent;
        }

        
        /// <summary>
        /// Large climb-blocking area centered on the throwable. Its ClimbBlocker component blocks
        /// climbing only while the entity is collidable, and Update recomputes that every frame.
        /// </summary>
        internal class GiantClimbBlockerIDontKnowAnymore : Entity
        {
            private VeryHeavyThrowable Parent;
            private Player player;

            public GiantClimbBlockerIDontKnowAnymore(VeryHeavyThrowable parent) : base(parent.Center)
            {
                // 320 by 184 with offsets of half each size, so the box is centered on its
                // position.
                base.Collider = new Hitbox(320, 184, -160, -92);
                Parent = parent;
            }
            public override void Awake(Scene scene)
            {
                base.Awake(scene);
                player = base.Scene.Tracker.GetEntity<Player>();
            }
            public override void Update()
            {
                base.Update();

                Position = Parent.Center;
                // Collidable while dragging, while resting with the grounded player touching
                // either probe, or while pickupBlocker is positive just after a lift.
                Collidable = Parent.State == StDrag || (Parent.State == StNormal && (Parent.SlipL.CollideCheck<Player>() || Parent.SlipR.CollideCheck<Player>()) && player.OnGround())||Parent.pickupBlocker>0;
            }
            public override void Added(Scene scene)
            {
                base.Added(scene);
                Add(new ClimbBlocker(true));
            }
        }
    }
}
