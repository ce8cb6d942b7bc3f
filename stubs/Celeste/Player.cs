// Stand-in for the game's Player: a plain Actor that runs its StateMachine, moves by Speed against solids and raises triggers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Celeste.Mod;
using FMOD.Studio;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste;

[Tracked]
public class Player : Actor {
    public enum IntroTypes { Transition, Respawn, WalkInRight, WalkInLeft, Jump, WakeUp, Fall, TempleMirrorVoid, None, ThinkForABit }

    public const int StNormal = 0, StClimb = 1, StDash = 2, StSwim = 3, StBoost = 4, StRedDash = 5, StHitSquash = 6,
        StLaunch = 7, StPickup = 8, StDreamDash = 9, StSummitLaunch = 10, StDummy = 11, StIntroWalk = 12, StIntroJump = 13,
        StIntroRespawn = 14, StIntroWakeUp = 15, StBirdDashTutorial = 16, StFrozen = 17, StReflectionFall = 18,
        StStarFly = 19, StTempleFall = 20, StCassetteFly = 21, StAttract = 22, StIntroMoonJump = 23, StFlingBird = 24,
        StIntroThinkForABit = 25;

    public const float MaxFall = 160f, Gravity = 900f, MaxRun = 90f, RunAccel = 1000f, JumpSpeed = -105f, DashSpeed = 240f,
        ClimbMaxStamina = 110f, ClimbUpSpeed = JumpSpeed / 2f, ClimbDownSpeed = MaxFall / 2f, LaunchSpeed = DashSpeed,
        CassetteFlyTime = 0.6f;

    public static readonly Color NormalHairColor = Color.Red;
    public static readonly Color TwoDashesHairColor = Color.HotPink;
    public static readonly Color UsedHairColor = Color.DeepSkyBlue;
    public static ParticleType P_DashA = DashParticles(Color.DeepSkyBlue, Color.Red);
    public static ParticleType P_DashB = DashParticles(Color.Red, Color.HotPink);
    public static ParticleType P_DashBadB = DashParticles(Color.Purple, Color.HotPink);
    public static ParticleType P_CassetteFly = new() { Color = Color.Yellow, Color2 = Color.Purple,
        ColorMode = ParticleType.ColorModes.Blink, FadeMode = ParticleType.FadeModes.Late, Size = 1f, LifeMin = 0.4f, LifeMax = 0.6f,
        SpeedMin = 4f, SpeedMax = 8f, DirectionRange = MathHelper.TwoPi };

    private static ParticleType DashParticles(Color color, Color color2) => new() {
        Color = color, Color2 = color2, ColorMode = ParticleType.ColorModes.Choose,
        FadeMode = ParticleType.FadeModes.Late, Size = 1f, LifeMin = 1f, LifeMax = 1f, SpeedMin = 10f, SpeedMax = 20f,
        SpeedMultiplier = 0.1f, DirectionRange = 0.67f };

    public StateMachine StateMachine;
    public Vector2 Speed;
    public Facings Facing = Facings.Right;
    public int Dashes = 1;
    public float Stamina = ClimbMaxStamina;
    public bool Dead;
    public bool DummyGravity = true;
    public bool DummyMoving;
    public bool DummyAutoAnimate = true;
    public bool DummyFriction = true;
    public bool AutoJump;
    public float AutoJumpTimer;
    public bool ForceCameraUpdate;
    public bool StartedDashing;
    public IntroTypes IntroType;
    public Vector2 DashDir;
    public Holdable Holding;
    public PlayerSprite Sprite;
    public PlayerHair Hair;
    public VertexLight Light;
    public BloomPoint starFlyBloom;
    public SoundSource starFlyLoopSfx;
    public SoundSource starFlyWarningSfx;
    public Leader Leader;
    public Hitbox normalHitbox = new(8f, 11f, -4f, -11f);
    public Hitbox duckHitbox = new(8f, 6f, -4f, -6f);
    public Hitbox normalHurtbox = new(8f, 9f, -4f, -11f);
    public Hitbox duckHurtbox = new(8f, 4f, -4f, -6f);
    public Hitbox starFlyHitbox = new(8f, 8f, -4f, -10f);
    public Hitbox starFlyHurtbox = new(6f, 6f, -3f, -9f);
    public Hitbox hurtbox;
    public Collision onCollideH;
    public Collision onCollideV;
    public Vector2 carryOffset = new(0f, -12f);

    // Private game fields the code reaches: timers and flags of the moves below.
    public bool onGround;
    public int moveX;
    public float varJumpSpeed;
    public float varJumpTimer;
    public float jumpGraceTimer;
    public float dashCooldownTimer;
    public float dashRefillCooldownTimer;
    public float dashAttackTimer;
    public float dashTrailTimer;
    public int dashTrailCounter;
    public bool dashStartedOnGround;
    public bool calledDashEvents;
    public bool demoDashed;
    public bool wasDashB;
    public Vector2 beforeDashSpeed;
    public float gliderBoostTimer;
    public Vector2 gliderBoostDir;
    public float hairFlashTimer;
    public int wallSlideDir;
    public float wallSpeedRetentionTimer;
    public float wallSpeedRetained;
    public float starFlyTimer;
    public bool starFlyTransforming;
    public float starFlySpeedLerp;
    public Vector2 starFlyLastDir;
    public Color starFlyColor = Color.Gold;
    public int startHairCount = 4;
    public Vector2 cassetteFlyTarget;
    public Vector2 cassetteFlyControl;
    public Level level;
    public Vector2 lastAim = Vector2.UnitX;
    private bool ducking;
    public readonly HashSet<Trigger> triggersInside = new();

    public Player(Vector2 position, PlayerSpriteMode spriteMode) : base(position) {
        Collider = normalHitbox;
        hurtbox = normalHurtbox;
        onCollideH = OnCollideH;
        onCollideV = OnCollideV;
        Add(Hair = new PlayerHair(Sprite = new PlayerSprite(spriteMode)));
        Add(Sprite);
        Add(Light = new VertexLight(new Vector2(0f, -8f), Color.White, 1f, 32, 64));
        Add(Leader = new Leader(new Vector2(0f, -8f)));
        // Only the states wired below get callbacks in this stub; the game gives each of its
        // states its own routines.
        Add(StateMachine = new StateMachine(26));
        StateMachine.SetCallbacks(StNormal, NormalUpdate);
        StateMachine.SetCallbacks(StClimb, ClimbUpdate);
        StateMachine.SetCallbacks(StDash, DashUpdate, DashCoroutine, DashBegin);
        StateMachine.SetCallbacks(StDummy, DummyUpdate);
        StateMachine.SetCallbacks(StReflectionFall, ReflectionFallUpdate);
        StateMachine.SetCallbacks(StCassetteFly, () => StCassetteFly, CassetteFlyCoroutine);
        StateMachine.SetCallbacks(StSummitLaunch, () => Speed.Y >= 0f ? StNormal : StSummitLaunch);
        Everest.Events.Player.RegisterStates(this);
    }

    /// <summary>
    /// Only the dummy state, the frozen state and a cutscene take control away here; the game's
    /// InControl is also false in its intro states and other scripted states.
    /// </summary>
    public bool InControl => StateMachine.State is not StDummy and not StFrozen && !(level?.InCutscene ?? false);
    public bool CanDash => Input.Dash.Pressed && Dashes > 0 && dashCooldownTimer <= 0f;
    public bool DashAttacking => dashAttackTimer > 0f || StateMachine.State == StDash;
    public new bool OnSafeGround => onGround;
    public PlayerInventory Inventory => level?.Session.Inventory ?? PlayerInventory.Default;
    /// <summary>The dashes a refill gives: the inventory's.</summary>
    public int MaxDashes => Inventory.Dashes;
    public Vector2 CameraTarget => level?.CameraTarget(Position) ?? Position - new Vector2(160f, 90f);
    /// <summary>
    /// X passes through uncapped and a downward Y is kept here; the game caps X at 250 px/s either
    /// way and zeroes a downward Y.
    /// </summary>
    public Vector2 LiftBoost => new(LiftSpeed.X, Math.Max(LiftSpeed.Y, -130f));
    public bool SuperWallJumpAngleCheck => Math.Abs(DashDir.X) <= 0.2f && DashDir.Y <= -0.75f;

    /// <summary>Ducking swaps in the low hitbox.</summary>
    public bool Ducking {
        get => ducking;
        set {
            ducking = value;
            Collider = value ? duckHitbox : normalHitbox;
            hurtbox = value ? duckHurtbox : normalHurtbox;
        }
    }

    public bool CanUnDuck => !Ducking || DuckFreeAt(Position, normalHitbox);
    public bool DuckFreeAt(Vector2 at) => DuckFreeAt(at, duckHitbox);
    private bool DuckFreeAt(Vector2 at, Collider box) {
        Collider was = Collider;
        Collider = box;
        bool free = !CollideCheck<Solid>(at);
        Collider = was;
        return free;
    }

    public void Duck() => Ducking = true;

    public override void Added(Scene scene) {
        base.Added(scene);
        level = scene as Level;
        Dashes = MaxDashes;
        Everest.Events.Player.Spawn(this);
    }

    public override void Update() => orig_Update();

    public void orig_Update() {
        onGround = Speed.Y >= 0f && OnGround();
        if (onGround) jumpGraceTimer = 0.1f;
        else if (jumpGraceTimer > 0f) jumpGraceTimer -= Engine.DeltaTime;
        if (onGround && StateMachine.State != StDash && dashRefillCooldownTimer <= 0f) RefillDash();
        if (onGround) RefillStamina();
        if (varJumpTimer > 0f) varJumpTimer -= Engine.DeltaTime;
        if (dashCooldownTimer > 0f) dashCooldownTimer -= Engine.DeltaTime;
        if (dashRefillCooldownTimer > 0f) dashRefillCooldownTimer -= Engine.DeltaTime;
        if (dashAttackTimer > 0f) dashAttackTimer -= Engine.DeltaTime;
        if (hairFlashTimer > 0f) hairFlashTimer -= Engine.DeltaTime;
        if (wallSpeedRetentionTimer > 0f) wallSpeedRetentionTimer -= Engine.DeltaTime;
        moveX = Input.MoveX.Value;
        if (Input.Aim.Value != Vector2.Zero) lastAim = Input.Aim.Value.SafeNormalize();
        if (InControl && moveX != 0 && StateMachine.State != StClimb) Facing = (Facings)moveX;

        base.Update();

        if (InControl && StateMachine.State == StNormal) UpdateCarry();
        MoveH(Speed.X * Engine.DeltaTime, onCollideH);
        MoveV(Speed.Y * Engine.DeltaTime, onCollideV);
        if (Holding?.Entity == null) Holding = null; // a holdable taken off its entity is no longer carried
        if (Holding != null) Holding.Carry(Position + carryOffset + Vector2.UnitY * Sprite.CarryYOffset);
        UpdateSprite();
        if (level != null) level.Session.Dashes = Dashes;
        UpdateTriggers();
        UpdateColliders();

        if (level != null && Top > level.Bounds.Bottom + 4 && !Dead) Die(Vector2.Zero);
    }

    /// <summary>Grab picks up a holdable in reach; letting go of Grab throws what is held.</summary>
    private void UpdateCarry() {
        if (Holding == null && Input.GrabCheck && Scene != null) {
            foreach (Holdable hold in Scene.Tracker.GetComponents<Holdable>().Cast<Holdable>().ToList())
                if (hold.Check(this) && Pickup(hold)) break;
        } else if (Holding != null && !Input.GrabCheck) {
            Throw();
        }
        // What is carried touches the HoldableColliders it is carried through.
        Holding?.CheckAgainstColliders();
    }

    private void UpdateTriggers() {
        if (Scene == null) return;
        foreach (Trigger trigger in Scene.Tracker.GetEntities<Trigger>().Cast<Trigger>().ToList()) {
            if (CollideCheck(trigger)) {
                if (triggersInside.Add(trigger)) {
                    trigger.Triggered = true;
                    trigger.OnEnter(this);
                }
                trigger.OnStay(this);
            } else if (triggersInside.Remove(trigger)) {
                trigger.Triggered = false;
                trigger.OnLeave(this);
            }
        }
        triggersInside.RemoveWhere(t => t.Scene != Scene);
    }

    /// <summary>Each PlayerCollider in the scene that the hurtbox touches gets its callback.</summary>
    private void UpdateColliders() {
        if (Scene == null || Dead) return;
        Collider was = Collider;
        Collider = hurtbox;
        foreach (PlayerCollider pc in Scene.Tracker.GetComponents<PlayerCollider>().Cast<PlayerCollider>().ToList())
            if (!Dead && pc.Entity != null) pc.Check(this);
        if (Collider == hurtbox) Collider = was;
    }

    public void OnCollideH(CollisionData data) {
        if (!DashAttacking || data.Hit?.OnDashCollide == null || DashCollide(data.Hit.OnDashCollide(this, data.Direction))) Speed.X = 0f;
    }

    public void OnCollideV(CollisionData data) {
        if (!DashAttacking || data.Hit?.OnDashCollide == null || DashCollide(data.Hit.OnDashCollide(this, data.Direction))) Speed.Y = 0f;
    }

    /// <summary>Acts on a dash collision's result; true when it stops the player on that axis (a normal collision).
    /// A rebound or a bounce sets its own speed; an ignored collision leaves the speed as the solid set it.</summary>
    private bool DashCollide(DashCollisionResults result) {
        if (result == DashCollisionResults.Rebound) Rebound(-(int)Facing);
        else if (result == DashCollisionResults.Bounce) ReflectBounce(-DashDir);
        return result == DashCollisionResults.NormalCollision;
    }

    private int NormalUpdate() {
        if (CanDash) return StartDash();
        if (Holding == null && Input.GrabCheck && Stamina > 0f && ClimbCheck((int)Facing)) return StClimb;
        // Down on the ground ducks; letting go stands up again where there is room.
        if (onGround && Input.MoveY.Value == 1) Ducking = true;
        else if (Ducking && CanUnDuck) Ducking = false;
        float maxRun = Holding?.SlowRun == true ? 70f : MaxRun;
        Speed.X = Calc.Approach(Speed.X, moveX * maxRun, RunAccel * Engine.DeltaTime);
        if (!onGround) {
            float fall = Holding?.SlowFall == true ? 120f : MaxFall;
            Speed.Y = Calc.Approach(Speed.Y, fall, Gravity * Engine.DeltaTime);
            if (varJumpTimer > 0f && (AutoJump || Input.Jump.Check)) Speed.Y = Math.Min(Speed.Y, varJumpSpeed);
        }
        if (Input.Jump.Pressed) {
            if (jumpGraceTimer > 0f) Jump();
            else if (WallJumpCheck(1)) WallJump(-1);
            else if (WallJumpCheck(-1)) WallJump(1);
        }
        return StNormal;
    }

    private int ClimbUpdate() {
        if (!Input.GrabCheck || Stamina <= 0f || !ClimbCheck((int)Facing)) return StNormal;
        if (Input.Jump.Pressed) {
            if (moveX == -(int)Facing) WallJump(-(int)Facing);
            else ClimbJump();
            return StNormal;
        }
        if (CanDash) return StartDash();
        int moveY = Input.MoveY.Value;
        if (moveY < 0 && ClimbHopBlockedCheck()) moveY = 0;
        Speed.X = 0f;
        Speed.Y = moveY < 0 ? ClimbUpSpeed : moveY > 0 ? ClimbDownSpeed : 0f;
        // Climbing up empties the stamina in two seconds, holding still in ten.
        Stamina -= (moveY < 0 ? ClimbMaxStamina / 2f : moveY == 0 ? ClimbMaxStamina / 10f : 0f) * Engine.DeltaTime;
        return StClimb;
    }

    /// <summary>Enters the dash state; returns the state to switch to.</summary>
    public int StartDash() {
        demoDashed = Input.CrouchDashPressed;
        Input.Dash.ConsumePress();
        Input.CrouchDash.ConsumePress();
        return StDash;
    }

    public void DashBegin() {
        calledDashEvents = false;
        dashStartedOnGround = onGround;
        beforeDashSpeed = Speed;
        wasDashB = Dashes == 2;
        Dashes = Math.Max(0, Dashes - 1);
        dashCooldownTimer = 0.2f;
        dashRefillCooldownTimer = 0.1f;
        dashAttackTimer = 0.3f;
        StartedDashing = true;
        DashDir = CorrectDashPrecision(Input.Aim.Value == Vector2.Zero ? Vector2.UnitX * (int)Facing : Input.Aim.Value);
        if (DashDir.X != 0f) Facing = (Facings)Math.Sign(DashDir.X);
        Speed = DashDir * DashSpeed;
        CallDashEvents();
    }

    public int DashUpdate() => On.Celeste.Player.DashUpdateHooks.Invoke(this);
    public int orig_DashUpdate() {
        StartedDashing = false;
        return StDash;
    }

    private IEnumerator DashCoroutine() {
        yield return 0.15f;
        // The game also scales an upward end-of-dash speed by 0.75; this stub keeps the full 160
        // px/s.
        if (DashDir.Y <= 0f) Speed = DashDir * 160f;
        StateMachine.State = StNormal;
    }

    /// <summary>Tells the scene's DashListeners of the dash, once per dash.</summary>
    public void CallDashEvents() {
        if (calledDashEvents) return;
        calledDashEvents = true;
        if (Scene != null)
            foreach (DashListener listener in Scene.Tracker.GetComponents<DashListener>().Cast<DashListener>().ToList())
                listener.OnDash?.Invoke(DashDir);
    }

    /// <summary>Rounds an aim to the nearest of the eight directions, as a unit vector.</summary>
    public Vector2 CorrectDashPrecision(Vector2 dir) => dir == Vector2.Zero ? Vector2.UnitX * (int)Facing : dir.EightWayNormal();
    public bool DashCorrectCheck(Vector2 add) => CollideCheck<Solid>(Position + add);
    /// <summary>
    /// Empty here; the game's version starts dash-assist aiming when that assist is on.
    /// </summary>
    public void DashAssistInit() { }

    /// <summary>A long fall out of control: straight down under gravity, back to normal on landing.</summary>
    private int ReflectionFallUpdate() {
        Speed.X = 0f;
        if (onGround) return StNormal;
        Speed.Y = Calc.Approach(Speed.Y, MaxFall, Gravity * Engine.DeltaTime);
        return StReflectionFall;
    }

    private int DummyUpdate() {
        if (DummyGravity && !onGround) Speed.Y = Calc.Approach(Speed.Y, MaxFall, Gravity * Engine.DeltaTime);
        if (DummyFriction && !DummyMoving) Speed.X = Calc.Approach(Speed.X, 0f, RunAccel * Engine.DeltaTime);
        return StDummy;
    }

    /// <summary>Walks the player (in the dummy state) to x, then stops.</summary>
    public IEnumerator DummyWalkTo(float x, bool walkBackwards = false, float speedMultiplier = 1f, bool keepWalkingIntoWalls = false) =>
        DummyMoveTo(x, 64f * speedMultiplier, walkBackwards, keepWalkingIntoWalls);

    public IEnumerator DummyRunTo(float x, bool fastAnimation = false) => DummyMoveTo(x, MaxRun, false, false);

    private IEnumerator DummyMoveTo(float x, float speed, bool backwards, bool intoWalls) {
        StateMachine.State = StDummy;
        if (Math.Abs(X - x) > 4f && !Dead) {
            DummyMoving = true;
            int sign = Math.Sign(x - X);
            Facing = (Facings)(backwards ? -sign : sign);
            while (Math.Abs(X - x) > 4f && Scene != null && (intoWalls || !CollideCheck<Solid>(Position + Vector2.UnitX * sign))) {
                Speed.X = Calc.Approach(Speed.X, sign * speed, RunAccel * Engine.DeltaTime);
                yield return null;
            }
            Speed.X = 0f;
            DummyMoving = false;
        }
    }

    /// <summary>An upward jump from the ground.</summary>
    public void Jump(bool particles = true, bool playSfx = true) => On.Celeste.Player.JumpHooks.Invoke(this, particles, playSfx);
    public void orig_Jump(bool particles, bool playSfx) {
        Input.Jump.ConsumeBuffer();
        jumpGraceTimer = 0f;
        varJumpTimer = 0.2f;
        AutoJump = false;
        // No sideways boost is added here; the game's jump adds 40 px/s in the held direction.
        Speed.Y = JumpSpeed;
        Speed += LiftBoost;
        varJumpSpeed = Speed.Y;
        onGround = false;
    }

    /// <summary>A jump out of a dash that keeps the dash's speed forward.</summary>
    public void SuperJump() {
        Jump();
        Ducking = false;
        // The game's super jump uses 260 px/s forward, with changes for a ducking start, not the
        // dash speed used here.
        Speed.X = DashSpeed * (int)Facing;
    }

    /// <summary>A jump off a wall, away from it (dir is the push direction).</summary>
    public void WallJump(int dir) => On.Celeste.Player.WallJumpHooks.Invoke(this, dir);
    public void orig_WallJump(int dir) {
        Input.Jump.ConsumeBuffer();
        Ducking = false;
        varJumpTimer = 0.2f;
        // The game pushes a wall jump off at MaxRun plus its 40 px/s jump boost, 130 px/s, not
        // MaxRun alone.
        Speed.X = MaxRun * dir;
        Speed.Y = JumpSpeed;
        Speed += LiftBoost;
        varJumpSpeed = Speed.Y;
        Facing = (Facings)dir;
    }

    /// <summary>A wall jump out of an upward dash: it keeps the dash's speed upward.</summary>
    public void SuperWallJump(int dir) {
        WallJump(dir);
        // The game's super wall jump rises at 160 px/s and pushes off at 170 px/s; this stub uses
        // the full dash speed upward.
        Speed.Y = -DashSpeed;
        varJumpSpeed = Speed.Y;
    }

    /// <summary>A jump straight up a wall while climbing; it costs stamina.</summary>
    public void ClimbJump() {
        Jump(false, false);
        Stamina -= ClimbMaxStamina / 4f;
        Speed.X = 0f;
    }

    public void ClimbTrigger(int dir) {
        if (Scene == null) return;
        foreach (Trigger trigger in CollideAll<Trigger>(Position + Vector2.UnitX * dir * 3f).Cast<Trigger>())
            if (triggersInside.Add(trigger)) trigger.OnEnter(this);
    }

    /// <summary>Pushed back off a wall: a small hop away from it.</summary>
    public void Rebound(int direction = 0) {
        Speed.X = direction * MaxRun;
        Speed.Y = JumpSpeed;
        varJumpSpeed = Speed.Y;
        varJumpTimer = 0.15f;
        AutoJump = true;
        dashAttackTimer = 0f;
        StateMachine.State = StNormal;
    }

    public void ReflectBounce(Vector2 direction) {
        if (direction.X != 0f) Speed.X = direction.X * LaunchSpeed;
        if (direction.Y != 0f) Speed.Y = direction.Y * LaunchSpeed;
        StateMachine.State = StNormal;
    }

    /// <summary>An upward bounce off something below (an enemy's head), landing the feet at fromY.</summary>
    public void Bounce(float fromY) {
        if (StateMachine.State is StBoost or StRedDash) return;
        MoveVExact((int)(fromY - Bottom));
        RefillDash();
        RefillStamina();
        // The game bounces at 140 px/s upward, faster than the jump speed used here.
        Speed.Y = JumpSpeed;
        varJumpSpeed = Speed.Y;
        varJumpTimer = 0.2f;
        AutoJump = true;
        StateMachine.State = StNormal;
    }

    /// <summary>Sent flying away from a point.</summary>
    public void PointBounce(Vector2 from) {
        Vector2 dir = (Center - from).SafeNormalize(-Vector2.UnitY);
        RefillDash();
        RefillStamina();
        Speed = dir * LaunchSpeed;
        StateMachine.State = StNormal;
    }

    /// <summary>Blown away from a point at launch speed; returns the direction. Refills the dashes.</summary>
    public Vector2 ExplodeLaunch(Vector2 from, bool snapUp = true, bool sidesOnly = false) {
        Vector2 dir = (Center - from).SafeNormalize(-Vector2.UnitY);
        if (sidesOnly) dir = new Vector2(Math.Sign(dir.X) == 0 ? (int)Facing : Math.Sign(dir.X), 0f);
        else if (snapUp && Math.Abs(dir.Y) < 0.3f) dir = new Vector2(dir.X, -0.3f).SafeNormalize();
        Speed = dir * LaunchSpeed;
        if (Speed.Y < 0f) { varJumpSpeed = Speed.Y; varJumpTimer = 0.2f; AutoJump = true; }
        RefillDash();
        RefillStamina();
        dashCooldownTimer = 0.2f;
        StateMachine.State = StNormal;
        return dir;
    }

    /// <summary>A straight launch upward, ending when the player starts falling.</summary>
    public void SummitLaunch(float targetX) {
        // targetX is ignored here; the game steers the launch toward it.
        Speed = new Vector2(0f, -LaunchSpeed);
        StateMachine.State = StSummitLaunch;
    }

    public void BadelineBoostLaunch(float atX) {
        Speed = new Vector2(0f, -LaunchSpeed);
        varJumpSpeed = Speed.Y;
        varJumpTimer = 0.2f;
        AutoJump = true;
        RefillDash();
        RefillStamina();
        StateMachine.State = StNormal;
    }

    /// <summary>A cassette's bubble flight: along a curve through control to the target, then back to normal.</summary>
    public void StartCassetteFly(Vector2 targetPosition, Vector2 control) =>
        On.Celeste.Player.StartCassetteFlyHooks.Invoke(this, targetPosition, control);
    public void orig_StartCassetteFly(Vector2 targetPosition, Vector2 control) {
        cassetteFlyTarget = targetPosition;
        cassetteFlyControl = control;
        Speed = Vector2.Zero;
        Holding?.Release(Vector2.Zero);
        Holding = null;
        StateMachine.State = StCassetteFly;
    }

    private IEnumerator CassetteFlyCoroutine() {
        Vector2 from = Position;
        for (float t = 0f; t < 1f; t += Engine.DeltaTime / CassetteFlyTime) {
            float u = 1f - t;
            Vector2 at = u * u * from + 2f * u * t * cassetteFlyControl + t * t * cassetteFlyTarget;
            MoveToX(at.X);
            MoveToY(at.Y);
            yield return null;
        }
        MoveToX(cassetteFlyTarget.X);
        MoveToY(cassetteFlyTarget.Y);
        StateMachine.State = StNormal;
    }

    public void StarFlyReturnToNormalHitbox() {
        Collider = normalHitbox;
        hurtbox = normalHurtbox;
    }

    /// <summary>A push that moves the player directly (wind does this), stopping at solids.</summary>
    public void WindMove(Vector2 move) {
        if (move.X != 0f) MoveH(move.X);
        if (move.Y != 0f) MoveV(move.Y);
    }

    /// <summary>Picks up a holdable: it is carried above the head until thrown or dropped.</summary>
    public bool Pickup(Holdable pickup) {
        if (Holding != null || !pickup.Pickup(this)) return false;
        Holding = pickup;
        Ducking = false;
        return true;
    }

    /// <summary>Throws what is held forward (with Down held it is only dropped).</summary>
    public void Throw() => On.Celeste.Player.ThrowHooks.Invoke(this);
    public void orig_Throw() {
        if (Holding == null) return;
        if (Input.MoveY.Value == 1) {
            Drop();
            return;
        }
        // No recoil here; the game pushes the player back by 80 px/s away from the throw.
        Holding.Release(Vector2.UnitX * (int)Facing);
        Holding = null;
    }

    /// <summary>Lets go of what is held, straight down.</summary>
    public void Drop() {
        if (Holding == null) return;
        Holding.Release(Vector2.Zero);
        Holding = null;
    }

    /// <summary>A wall to grab beside the player on side dir, where no ClimbBlocker's entity is in the way.</summary>
    public bool ClimbCheck(int dir, int yAdd = 0) => On.Celeste.Player.ClimbCheckHooks.Invoke(this, dir, yAdd);
    public bool orig_ClimbCheck(int dir, int yAdd) =>
        dir != 0 && CollideCheck<Solid>(Position + new Vector2(dir * 2f, yAdd))
        && (Scene == null || !ClimbBlocker.Check(Scene, this, Position + new Vector2(dir * 2f, yAdd)));

    /// <summary>Climbing up is blocked by a solid just above the head.</summary>
    public bool ClimbHopBlockedCheck() => On.Celeste.Player.ClimbHopBlockedCheckHooks.Invoke(this);
    public bool orig_ClimbHopBlockedCheck() => CollideCheck<Solid>(Position - Vector2.UnitY * 6f);

    /// <summary>A wall near enough on side dir to jump off.</summary>
    public bool WallJumpCheck(int dir) => On.Celeste.Player.WallJumpCheckHooks.Invoke(this, dir);
    /// <summary>
    /// A fixed 3 px reach here; the game reaches 5 px during a straight-up dash.
    /// </summary>
    public bool orig_WallJumpCheck(int dir) => CollideCheck<Solid>(Position + Vector2.UnitX * dir * 3f);

    /// <summary>Water above lets the swimmer rise out of it.</summary>
    public bool SwimRiseCheck() => !CollideCheck<Solid>(Position - Vector2.UnitY * 4f);

    public bool RefillDash() => On.Celeste.Player.RefillDashHooks.Invoke(this);
    public bool orig_RefillDash() {
        if (Dashes >= MaxDashes) return false;
        Dashes = MaxDashes;
        return true;
    }

    public bool RefillStamina() {
        Stamina = ClimbMaxStamina;
        return true;
    }

    public void UpdateSprite() => On.Celeste.Player.UpdateSpriteHooks.Invoke(this);
    /// <summary>Eases the sprite's squash back; in the normal, climb, dash and dummy states picks the animation the motion calls for.</summary>
    internal void orig_UpdateSprite() {
        wallSlideDir = !onGround && Speed.Y > 0f && moveX != 0 && ClimbCheck(moveX) ? moveX : 0;
        Sprite.Scale = Calc.Approach(Sprite.Scale, Vector2.One, 1.75f * Engine.DeltaTime);
        Hair.Facing = Facing;
        Hair.Color = Dashes == 0 ? UsedHairColor : Dashes >= 2 ? TwoDashesHairColor : NormalHairColor;
        string carry = Holding != null ? "_carry" : "";
        int state = StateMachine.State;
        // Only a few animation IDs are chosen here; the game's sprite logic picks from many more,
        // such as walking, fast running and fast falling.
        string anim = state switch {
            StDash => "dash",
            StClimb => Speed.Y < 0f ? "climbUp" : "wallslide",
            not (StNormal or StDummy) => null,
            StDummy when !DummyAutoAnimate => null,
            _ when Ducking => "duck",
            _ when onGround => moveX != 0 || Math.Abs(Speed.X) > 1f ? "runSlow" + carry : "idle" + carry,
            _ when wallSlideDir != 0 && Holding == null => "wallslide",
            _ => Speed.Y < 0f ? "jumpSlow" + carry : "fallSlow" + carry,
        };
        if (anim != null && Sprite.CurrentAnimationID != anim) Sprite.Play(anim);
    }

    /// <summary>Puts on the sprite of another mode (the hair follows it).</summary>
    public void ResetSprite(PlayerSpriteMode mode) {
        Remove(Sprite);
        Add(Sprite = new PlayerSprite(mode));
        Hair.Sprite = Sprite;
    }

    /// <summary>Plays a sound at the player.</summary>
    public EventInstance Play(string sound, string param = null, float value = 0f) =>
        param == null ? Audio.Play(sound, Center) : Audio.Play(sound, Center, param, value);

    /// <summary>
    /// Empty here; the game leaves a fading afterimage of the player's sprite.
    /// </summary>
    public void CreateTrail() { }

    /// <summary>Leaves a PlayerDeadBody where the player stood, removes the player and raises the death events.</summary>
    public PlayerDeadBody Die(Vector2 direction, bool evenIfInvincible = false, bool registerDeathInStats = true) =>
        On.Celeste.Player.DieHooks.Invoke(this, direction, evenIfInvincible, registerDeathInStats);
    public PlayerDeadBody orig_Die(Vector2 direction, bool evenIfInvincible, bool registerDeathInStats) {
        if (Dead || Scene == null) return null;
        if (!evenIfInvincible && SaveData.Instance.Assists.Invincible) {
            Speed.Y = -200f;
            return null;
        }
        Dead = true;
        Speed = Vector2.Zero;
        Drop();
        if (level != null && registerDeathInStats) {
            level.Session.Deaths++;
            level.Session.DeathsInCurrentLevel++;
        }
        var body = new PlayerDeadBody(this, direction);
        Scene.Add(body);
        if (level != null) level.RetryPlayerCorpse = body;
        RemoveSelf();
        Everest.Events.Player.Die(this);
        return body;
    }
}

/// <summary>What stays of the player after death; after its death effect it runs DeathAction, or reloads the room.</summary>
public class PlayerDeadBody : Entity {
    public Player player;
    public Vector2 bounce;
    public Action DeathAction;
    public DeathEffect deathEffect;

    public PlayerDeadBody(Player player, Vector2 direction) : base(player.Position) {
        this.player = player;
        bounce = direction;
        Add(new Coroutine(DeathRoutine()));
    }

    private IEnumerator DeathRoutine() {
        yield return 0.5f;
        Add(deathEffect = new DeathEffect(player.Hair.Color, Collider?.Center));
        yield return deathEffect.Duration;
        if (DeathAction != null) DeathAction();
        else if (Scene is Level level) level.Reload();
        RemoveSelf();
    }
}
