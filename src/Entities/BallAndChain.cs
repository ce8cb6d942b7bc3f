/*
 * A holdable weight the player can carry, drawn with a chain to the player whenever the player's
 * BallAndChainComponent reports it attached. Static hooks on level load and entity unload give the
 * player a BallAndChainComponent and ask it to deduplicate balls. Update branches on State:
 * Inactive and Dead stop after the base update, Scripted blocks pickup, and the other states run
 * magnet, ground, lift-carry and gravity physics. Holdable callbacks for pickup, release and
 * springs write the shared Speed field and the Persistent tag, and a failed squish kills both the
 * ball and the player.
 */
using Celeste;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using System;
using System.Collections.Generic;
using System.Linq;
using FMOD.Studio;
using Celeste.Mod.SantasGifts25.Entities;
using Celeste.Mod.SantasGifts25.Components;
namespace Celeste.Mod.SantasGifts25.Entities
{
    [CustomEntity(["SantasGifts25/BallAndChain"])]
    [Tracked(false)]
    class BallAndChain : Actor
    {
        internal static void Load()
        {
            Everest.Events.Level.OnLoadLevel += OnLoadLevel;

            On.Celeste.Level.UnloadEntities += OnLevelUnloadEntities;
        }

        internal static void Unload()
        {
            Everest.Events.Level.OnLoadLevel -= OnLoadLevel;

            On.Celeste.Level.UnloadEntities -= OnLevelUnloadEntities;
        }

        /// <summary>
        /// Deduplication runs before orig, while the level's entities are still in the scene.
        /// </summary>
        private static void OnLevelUnloadEntities(On.Celeste.Level.orig_UnloadEntities orig, Level self, List<Entity> entities)
        {
            DoBallAndChainDedup(self);
            orig(self, entities);
        }

        /// <summary>
        /// Only level loads that come with a player intro deduplicate; IntroTypes.None returns at
        /// once.
        /// </summary>
        private static void OnLoadLevel(Level level, Player.IntroTypes playerIntro, bool isFromLoader)
        {
            if (playerIntro == Player.IntroTypes.None)
                return;

            DoBallAndChainDedup(level);
        }

        /// <summary>
        /// With no tracked player nothing happens. Otherwise the component is created on first use,
        /// so each player reaching this point ends up with one, and it then deduplicates against
        /// this level.
        /// </summary>
        internal static void DoBallAndChainDedup(Level level)
        {
            Player player = level.Tracker.GetEntity<Player>();
            
            if (player == null)
                return;

            BallAndChainComponent bac = player.Get<BallAndChainComponent>();

            if (bac == null)
            {
                player.Add(bac = new BallAndChainComponent());
            }

            bac.DeduplicateBalls(level);
        }

        /// <summary>
        /// Inactive balls are neither simulated nor drawn until IntroEnter. Scripted balls move but
        /// can't be picked up. Dead balls freeze after Die.
        /// </summary>
        internal enum States
        {
            Inactive,
            Scripted,
            Normal,
            Dead
        }

        static MTexture weight = GFX.Game["objects/SSC2025/melvaria/weight"];

        /// <summary>
        /// The two link textures alternate by link index in Render.
        /// </summary>
        static MTexture[] links = [GFX.Game["objects/SSC2025/melvaria/chainlink_0"], GFX.Game["objects/SSC2025/melvaria/chainlink_1"]];

        /// <summary>
        /// Set only when a transition out begins on a non-persistent (unheld) ball. It suppresses
        /// EnforceBounds so the ball is not clamped against the old room's edges during the
        /// transition.
        /// </summary>
        public bool IsTransitioningOut { get; private set; } = false;
        internal States State = States.Normal;

        public Vector2 Speed;

        public Holdable Hold;

        private Level Level;

        private Collision onCollideH;
        private Collision onCollideV;

        /// <summary>
        /// Resolved through the component's entity, so it is null whenever no component is bound to
        /// this ball.
        /// </summary>
        private Player player => BaCComponent?.Entity as Player;
        /// <summary>
        /// While positive, the airborne branch of Update skips gravity. Springs, releases and
        /// lift-speed carry-over set it.
        /// </summary>
        private float noGravityTimer;
        /// <summary>
        /// Last nonzero lift speed seen while grounded. When lift speed drops to zero, this value
        /// is applied as a launch.
        /// </summary>
        private Vector2 prevLiftSpeed;
        private TransitionListener transitionListener;

        /// <summary>
        /// Sets both the radius of the range circle and the link count in Render: ceil(56 / 5) = 12
        /// links.
        /// </summary>
        public float chainLength = 56f;
        internal BallAndChainComponent BaCComponent;

        public Vector2 ChainConnectionRenderOffset => new Vector2(0f, -20f);
        public Vector2 ChainConnectionRenderPosition => Position + ChainConnectionRenderOffset;

        public Vector2 ChainConnectionPhysicsOffset => new Vector2(0f, -6f);
        public Vector2 ChainConnectionPhysicsPosition => ExactPosition + ChainConnectionPhysicsOffset;

        /// <summary>
        /// The entity spawns 2 px above its placed point. The 8x12 hitbox spans x -4..4 and y
        /// -10..2 around Position. The 40x40 pickup box is much larger, spanning y -26..14.
        /// </summary>
        public BallAndChain(EntityData data, Vector2 offset)
            : base(data.Position + offset + new Vector2(0f, -2f))
        {
            // Maps flagged as intro start Inactive, and IntroEnter switches them to Normal.
            if (data.Bool("intro", false))
            {
                State = States.Inactive;
            }

            Depth = 100;
            Collider = new Hitbox(8f, 12f, -4f, -10f);
            onCollideH = OnCollideH;
            onCollideV = OnCollideV;
            LiftSpeedGraceTime = 0.1f;

            Add(new VertexLight(Collider.Center, Color.White, 1f, 32, 64));
            Add(new MirrorReflection());

            // The speed getter and setter expose the same Speed field that Update integrates, so
            // the holder and springs change it directly.
            Add(Hold = new Holdable(0.1f)
            {
                PickupCollider = new Hitbox(40f, 40f, -20f, -26f),
                SlowFall = false,
                SlowRun = true,
                OnPickup = OnPickup,
                OnRelease = OnRelease,
                DangerousCheck = Dangerous,
                OnHitSpring = HitSpring,
                SpeedGetter = () => Speed,
                SpeedSetter = (speed) => Speed = speed
            });
            Add(transitionListener = new TransitionListener());
            transitionListener.OnOutBegin = OnTransitionOutBegin;
        }
        /// <summary>
        /// Removes this copy if the player already holds a different BallAndChain. OnPickup makes a
        /// held ball Persistent, so it arrives with the player and the room's own copy would
        /// otherwise duplicate it.
        /// </summary>
        public override void Added(Scene scene)
        {
            base.Added(scene);
            Level = SceneAs<Level>();
            Depth = 100;

            if (scene.Tracker.GetEntity<Player>()?.Holding?.Entity is BallAndChain { } ball && ball != this)
            {
                RemoveSelf();
            }
        }
        /// <summary>
        /// The link is cleared only when the component points at this instance, so removing a
        /// duplicate leaves the real ball linked.
        /// </summary>
        public override void Removed(Scene scene)
        {
            base.Removed(scene);

            if (BaCComponent?.ball == this)
            {
                BaCComponent.ball = null;
                BaCComponent = null;
            }
        }

        private void OnTransitionOutBegin()
        {

            if (!TagCheck(Tags.Persistent))
            {
                IsTransitioningOut = true;
            }
        }

        /// <summary>
        /// Held or scripted balls still run the magnet and collider checks at the end of this
        /// method.
        /// </summary>
        public override void Update()
        {
            base.Update();
            switch (State)
            {
                case States.Inactive:
                    return;
                case States.Dead:
                    return;
                case States.Scripted:
                    // The timer is refreshed every frame, so pickup stays blocked for as long as
                    // the state is Scripted.
                    Hold.cannotHoldTimer = 0.1f;
                    break;
            }

            Depth = 100;

            // Overlapping a magnet field replaces the normal physics. When the ball is held, the
            // attraction goes into the player's speed; an Up field also cancels variable jump and
            // is skipped while the player is grounded. When the ball is loose, its speed is damped
            // toward zero at 800 px/s² before attraction is added, and Up fields are skipped while
            // it rests on ground.
            if (CollideAll<MagnetField>().Cast<MagnetField>() is IEnumerable<MagnetField> fields && fields.Any())
            {
                if (Hold.IsHeld)
                {
                    foreach (MagnetField field in fields)
                    {
                        if (field.Direction == "Up")
                        {
                            player.varJumpTimer = 0;
                            if (player.onGround) continue;
                        }

                        player.Speed += field.Attraction * Engine.DeltaTime;
                    }
                }
                else
                {
                    Speed = Calc.Approach(Speed, Vector2.Zero, 800f * Engine.DeltaTime);
                    foreach (MagnetField field in fields)
                    {
                        if (OnGround(1) && (field.Direction == "Up"))
                            continue;


                        Speed += field.Attraction * Engine.DeltaTime;
                    }
                }

                // This branch moves the ball itself and never calls EnforceBounds.
                MoveH(Speed.X * Engine.DeltaTime, onCollideH);
                MoveV(Speed.Y * Engine.DeltaTime, onCollideV);
            }
            else if (Hold.IsHeld)
            {
                // Clearing the stored lift here means a release can't trigger a stale lift launch.
                prevLiftSpeed = Vector2.Zero;
            }
            else
            {
                if (OnGround(1))
                {
                    // The ball slides toward an unsupported side. With no ground 3 px to the
                    // right, the target is 20. Otherwise, with ground 3 px to the left, it is 0;
                    // with no ground there, it is -20.
                    float target = !OnGround(Position + Vector2.UnitX * 3, 1) ? 20 : OnGround(Position - Vector2.UnitX * 3, 1) ? 0 : -20;
                    Speed.X = Calc.Approach(Speed.X, target, 800 * Engine.DeltaTime);
                    Vector2 liftSpeed = LiftSpeed;
                    // The platform stopped or the ball left it, so the last lift speed becomes a
                    // launch. Y is scaled by 0.6 and capped at 0, and a purely horizontal carry
                    // gets a -60 hop. For example, prevLiftSpeed (100, -50) gives Speed (100, -30)
                    // with 0.15 s of no gravity.
                    if (liftSpeed == Vector2.Zero && prevLiftSpeed != Vector2.Zero)
                    {
                        Speed = prevLiftSpeed;
                        prevLiftSpeed = Vector2.Zero;
                        Speed.Y = Math.Min(Speed.Y * 0.6f, 0);
                        if (Speed.X != 0 && Speed.Y == 0)
                            Speed.Y = -60;
                        if (Speed.Y < 0)
                            noGravityTimer = 0.15f;
                    }
                    else
                    {
                        prevLiftSpeed = liftSpeed;
                        // On a rising platform, the ball's own upward speed is dropped so it rides
                        // the platform instead of adding to it.
                        if (liftSpeed.Y < 0 && Speed.Y < 0)
                            Speed.Y = 0;
                    }
                }
                else if (Hold.ShouldHaveGravity)
                {
                    // Gravity pulls toward a terminal speed of 200 at 800 px/s², halved near the
                    // apex (|Y| ≤ 30). Horizontal drag is 350 px/s², halved while rising.
                    float mult = 800;
                    if (Math.Abs(Speed.Y) <= 30)
                    {
                        mult *= 0.5f;
                    }

                    float num = 350;
                    if (Speed.Y < 0)
                    {
                        num *= 0.5f;
                    }

                    Speed.X = Calc.Approach(Speed.X, 0, num * Engine.DeltaTime);

                    if (noGravityTimer > 0)
                    {
                        noGravityTimer -= Engine.DeltaTime;
                    }
                    else
                    {
                        Speed.Y = Calc.Approach(Speed.Y, 200f, mult * Engine.DeltaTime);
                    }
                }

                MoveH(Speed.X * Engine.DeltaTime, onCollideH);
                MoveV(Speed.Y * Engine.DeltaTime, onCollideV);

                if (State != States.Dead && !IsTransitioningOut)
                {
                    EnforceBounds();
                }
            }

            // Lets HoldableColliders react to the ball, and breaks every Magnet it overlaps.
            if (State != States.Dead)
            {
                Hold.CheckAgainstColliders();
                foreach (Magnet magnet in CollideAll<Magnet>().Cast<Magnet>())
                {
                    magnet.Break();
                }
            }
        }

        public void IntroEnter()
        {
            State = States.Normal;
        }

        /// <summary>
        /// Only one of the four edge cases runs per call. The right check uses Center.X, and the
        /// top allows 4 px of overshoot before snapping the ball 4 px inside. The bottom bounce at
        /// -300 applies only under the invincibility assist. The final check nudges the ball right
        /// at 32 px/s while X is within 10 px of the left edge.
        /// </summary>
        private void EnforceBounds()
        {
            if (Center.X > Level.Bounds.Right)
            {
                Right = Level.Bounds.Right;
                Speed.X *= -0.4f;
                MoveH(32 * Engine.DeltaTime, null);
            }
            else if (Left < Level.Bounds.Left)
            {
                Left = Level.Bounds.Left;
                Speed.X *= -0.4f;
            }
            else if (Top < (Level.Bounds.Top - 4))
            {
                Top = Level.Bounds.Top + 4;
                Speed.Y = 0;
            }
            else if (Bottom > Level.Bounds.Bottom && SaveData.Instance.Assists.Invincible)
            {
                Bottom = Level.Bounds.Bottom;
                Speed.Y = -300;
                Audio.Play(SFX.game_general_assist_screenbottom, Position);
            }

            if (X < Level.Bounds.Left + 10)
            {
                MoveH(32 * Engine.DeltaTime, null);
            }
        }

        /// <summary>
        /// The launch is 120 px/s directly away from `from`, and held balls ignore it.
        /// </summary>
        public void ExplodeLaunch(Vector2 from)
        {
            if (!Hold.IsHeld)
            {
                Speed = (Center - from).SafeNormalize(120);
                SlashFx.Burst(Center, Speed.Angle());
            }
        }

        public void HitSpinner(Entity spinner)
        {
        }

        /// <summary>
        /// Returns true when the spring consumes the ball, which happens only when the ball is
        /// loose and moving into the spring. A floor spring halves X and sets Y to -160. A wall
        /// spring first eases Y toward the spring centre + 5 (at most 4 px), then launches at ±220
        /// horizontally with Y -120.
        /// </summary>
        public bool HitSpring(Spring spring)
        {
            if (!Hold.IsHeld)
            {
                if (spring.Orientation == Spring.Orientations.Floor && Speed.Y >= 0f)
                {
                    Speed.X *= 0.5f;
                    Speed.Y = -160f;
                    noGravityTimer = 0.15f;
                    return true;
                }

                if (spring.Orientation == Spring.Orientations.WallLeft && Speed.X <= 0f)
                {
                    MoveTowardsY(spring.CenterY + 5f, 4f);
                    Speed.X = 220f;
                    Speed.Y = -120f;
                    noGravityTimer = 0.1f;
                    return true;
                }

                if (spring.Orientation == Spring.Orientations.WallRight && Speed.X >= 0f)
                {
                    MoveTowardsY(spring.CenterY + 5f, 4f);
                    Speed.X = -220f;
                    Speed.Y = -120f;
                    noGravityTimer = 0.1f;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A DashSwitch is pressed in the direction of travel. Particles need more than 100 px/s.
        /// The bounce keeps 40% reversed, so 150 becomes -60.
        /// </summary>
        private void OnCollideH(CollisionData data)
        {
            if (data.Hit is DashSwitch) (data.Hit as DashSwitch).OnDashCollide(null, Vector2.UnitX * System.Math.Sign(Speed.X));

            Audio.Play("event:/game/05_mirror_temple/crystaltheo_hit_side", Position);
            if (System.Math.Abs(Speed.X) > 100f)
            {
                ImpactParticles(data.Direction);
            }

            Speed.X *= -0.4f;
        }

        /// <summary>
        /// The landing sound plays only when falling, with speed 0..200 mapped to a 0..1 parameter.
        /// Vertical hits never bounce, because Y is zeroed.
        /// </summary>
        private void OnCollideV(CollisionData data)
        {
            if (data.Hit is DashSwitch) (data.Hit as DashSwitch).OnDashCollide(null, Vector2.UnitY * System.Math.Sign(Speed.Y));

            if (Speed.Y > 0f)
            {
                EventInstance hitSound = Audio.Play("event:/game/05_mirror_temple/crystaltheo_hit_ground", Position, "crystal_velocity", Calc.ClampedMap(Speed.Y, 0f, 200f));
                hitSound.setVolume(2f);
                hitSound.setPitch(0.6f);
            }

            ImpactParticles(data.Direction);
            Speed.Y = 0;
        }

        /// <summary>
        /// Twelve particles are emitted on the side that was hit, aimed away from it. A hit moving
        /// right (dir.X &gt; 0) sits at Right and points at angle π, to the left.
        /// </summary>
        private void ImpactParticles(Vector2 dir)
        {
            float direction;
            Vector2 position;
            Vector2 positionRange;
            if (dir.X > 0f)
            {
                direction = (float)Math.PI;
                position = new Vector2(Right, Y - 4f);
                positionRange = Vector2.UnitY * 6f;
            }
            else if (dir.X < 0f)
            {
                direction = 0;
                position = new Vector2(Left, Y - 4f);
                positionRange = Vector2.UnitY * 6f;
            }
            else if (dir.Y > 0f)
            {
                direction = -(float)Math.PI / 2;
                position = new Vector2(X, Bottom);
                positionRange = Vector2.UnitX * 6f;
            }
            else
            {
                direction = (float)Math.PI / 2;
                position = new Vector2(X, Top);
                positionRange = Vector2.UnitX * 6f;
            }

            Level.Particles.Emit(TheoCrystal.P_Impact, 12, position, positionRange, direction);
        }

        /// <summary>
        /// The ball rides solids only at zero vertical speed, so a ball that is jumping or falling
        /// isn't carried.
        /// </summary>
        public override bool IsRiding(Solid solid)
        {
            if (Speed.Y != 0)
            {
                return false;
            }

            return base.IsRiding(solid);
        }

        public override void OnSquish(CollisionData data)
        {
            if (!TrySquishWiggle(data) && !SaveData.Instance.Assists.Invincible)
            {
                Die();
            }
        }

        /// <summary>
        /// Persistent while held, so the ball moves with the player across rooms; OnRelease removes
        /// the tag.
        /// </summary>
        private void OnPickup()
        {
            Speed = Vector2.Zero;
            AddTag(Tags.Persistent);
        }

        /// <summary>
        /// A flat throw gets a small upward component. Force (1, 0) becomes (1, -0.4) and then
        /// Speed (200, -80), with 0.1 s of no gravity.
        /// </summary>
        private void OnRelease(Vector2 force)
        {
            RemoveTag(Tags.Persistent);
            if (force.X != 0 && force.Y == 0)
                force.Y = -0.4f;
            Speed = force * 200f;
            if (Speed != Vector2.Zero)
                noGravityTimer = 0.1f;
        }

        public bool Dangerous(HoldableCollider holdableCollider)
        {
            return false;
        }

        /// <summary>
        /// The State guard makes repeat calls do nothing. The player is killed with a push opposite
        /// to its facing, and the ball is drawn at the front.
        /// </summary>
        public void Die()
        {
            if (State != States.Dead)
            {
                State = States.Dead;
                Player entity = Level.Tracker.GetEntity<Player>();
                entity?.Die(-Vector2.UnitX * (int)entity.Facing);
                Audio.Play(SFX.char_mad_death, Position);
                Add(new DeathEffect(Color.ForestGreen, Center - Position));
                Depth = -1000000;
                AllowPushing = false;
            }
        }
        /// <summary>
        /// The weight is drawn 8 px above Position. Nothing else is drawn unless the component
        /// reports the ball attached.
        /// </summary>
        public override void Render()
        {
            base.Render();

            if (State == States.Dead || State == States.Inactive) return;

            weight.DrawCentered(Position + new Vector2(0f, -8f));

            if (!(BaCComponent?.Attached == true)) return;

            int count = (int)Math.Ceiling(chainLength / 5f);
            float rotateison = Calc.Angle(player.Center - ChainConnectionRenderPosition);

            for (int i = 0; i < count; i++)
            {
                // Links are drawn in a staggered order. Even i take indices 0..5 and odd i take
                // (i+12)/2 = 6..11, so i = 0, 1, 2, 3 give 0, 6, 1, 7.
                int staggeredIndex = (i & 1) == 0 ? i / 2 : (i + count) / 2;
                // (k + 0.5) / 12 puts each link at the centre of one of 12 equal segments between
                // the player and the connection point.
                float percent = (staggeredIndex + 0.5f) / count;
                Vector2 linkPosition = Vector2.Lerp(player.Center, ChainConnectionRenderPosition, percent); //Position along the chain based on the staggered index

                links[staggeredIndex % 2].DrawCentered(linkPosition, Color.White, 1, rotateison); //Draw chain links, alternating texture

            }

            // Calc.Map is unclamped, so the circle's alpha is 0 at 22.4 px of separation and
            // reaches 0.25 at the full 56 px.
            float alpha = Calc.Map(BaCComponent.DistBetweenPlayerAndBall, chainLength * 0.4f, chainLength, 0f, 0.25f); //Get alpha relative to distance from player to ball (from 40% to 100% of the chain length)
            Draw.Circle(ChainConnectionPhysicsPosition, chainLength, Color.Silver * alpha, 16);
        }
    }
}
