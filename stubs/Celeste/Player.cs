// Stand-in for the game's Player: a plain Actor that runs its StateMachine, moves by Speed against solids and raises triggers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Celeste.Mod;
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
        ClimbMaxStamina = 110f;

    public StateMachine StateMachine;
    public Vector2 Speed;
    public Facings Facing = Facings.Right;
    public int Dashes = 1;
    public int MaxDashes = 1;
    public float Stamina = ClimbMaxStamina;
    public bool Dead;
    public bool DummyGravity = true;
    public bool DummyMoving;
    public bool DummyAutoAnimate = true;
    public bool DummyFriction = true;
    public bool AutoJump;
    public bool JustRespawned;
    public IntroTypes IntroType;
    public Vector2 DashDir;
    public bool onGround;
    public float varJumpSpeed;
    public float varJumpTimer;
    public Level level;
    public Vector2 lastAim = Vector2.UnitX;
    private readonly HashSet<Trigger> triggersInside = new();

    public Player(Vector2 position, PlayerSpriteMode spriteMode) : base(position) {
        Collider = new Hitbox(8f, 11f, -4f, -11f);
        Add(StateMachine = new StateMachine(26));
        StateMachine.SetCallbacks(StNormal, NormalUpdate);
        StateMachine.SetCallbacks(StDash, DashUpdate, DashCoroutine, DashBegin);
        StateMachine.SetCallbacks(StDummy, DummyUpdate);
        Everest.Events.Player.RegisterStates(this);
    }

    public bool InControl => StateMachine.State is not StDummy and not StFrozen && !(level?.InCutscene ?? false);
    public bool CanDash => Input.Dash.Pressed && Dashes > 0;
    public bool DashAttacking => StateMachine.State == StDash;
    public bool Ducking { get; set; }
    public bool OnSafeGround => onGround;

    public override void Added(Scene scene) {
        base.Added(scene);
        level = scene as Level;
        Everest.Events.Player.Spawn(this);
    }

    public override void Update() {
        onGround = Speed.Y >= 0f && OnGround();
        if (onGround && StateMachine.State != StDash) RefillDash();
        if (varJumpTimer > 0f) varJumpTimer -= Engine.DeltaTime;
        if (Input.MoveX.Value != 0) Facing = (Facings)Input.MoveX.Value;
        if (Input.Aim.Value != Vector2.Zero) lastAim = Input.Aim.Value.SafeNormalize();

        base.Update();

        MoveH(Speed.X * Engine.DeltaTime, OnCollideH);
        MoveV(Speed.Y * Engine.DeltaTime, OnCollideV);
        UpdateTriggers();

        if (level != null && Top > level.Bounds.Bottom + 4 && !Dead) Die(Vector2.Zero);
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

    public void OnCollideH(CollisionData data) => Speed.X = 0f;
    public void OnCollideV(CollisionData data) => Speed.Y = 0f;

    private int NormalUpdate() {
        if (CanDash) return StDash;
        Speed.X = Calc.Approach(Speed.X, Input.MoveX.Value * MaxRun, RunAccel * Engine.DeltaTime);
        if (!onGround) Speed.Y = Calc.Approach(Speed.Y, MaxFall, Gravity * Engine.DeltaTime);
        if (Input.Jump.Pressed && onGround) {
            Input.Jump.ConsumeBuffer();
            Jump();
        }
        return StNormal;
    }

    private void DashBegin() {
        Dashes = Math.Max(0, Dashes - 1);
        Input.Dash.ConsumePress();
        DashDir = Input.Aim.Value == Vector2.Zero ? Vector2.UnitX * (int)Facing : Input.Aim.Value.EightWayNormal();
        Speed = DashDir * DashSpeed;
    }

    private int DashUpdate() => StDash;

    private IEnumerator DashCoroutine() {
        yield return 0.15f;
        if (DashDir.Y <= 0f) Speed = DashDir * 160f;
        StateMachine.State = StNormal;
    }

    private int DummyUpdate() {
        if (DummyGravity && !onGround) Speed.Y = Calc.Approach(Speed.Y, MaxFall, Gravity * Engine.DeltaTime);
        if (DummyFriction && !DummyMoving) Speed.X = Calc.Approach(Speed.X, 0f, RunAccel * Engine.DeltaTime);
        return StDummy;
    }

    /// <summary>An upward jump from the ground.</summary>
    public void Jump(bool particles = true, bool playSfx = true) => On.Celeste.Player.JumpHooks.Invoke(this, particles, playSfx);
    public void orig_Jump(bool particles, bool playSfx) {
        Input.Jump.ConsumeBuffer();
        varJumpTimer = 0.2f;
        Speed.X += Input.MoveX.Value * 40f;
        Speed.Y = JumpSpeed;
        varJumpSpeed = Speed.Y;
        onGround = false;
    }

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

    /// <summary>Leaves a PlayerDeadBody where the player stood, removes the player and raises the death events.</summary>
    public PlayerDeadBody Die(Vector2 direction, bool evenIfInvincible = false, bool registerDeathInStats = true) =>
        On.Celeste.Player.DieHooks.Invoke(this, direction, evenIfInvincible, registerDeathInStats);
    public PlayerDeadBody orig_Die(Vector2 direction, bool evenIfInvincible, bool registerDeathInStats) {
        if (Dead || Scene == null) return null;
        Dead = true;
        Speed = Vector2.Zero;
        if (level != null && registerDeathInStats) {
            level.Session.Deaths++;
            level.Session.DeathsInCurrentLevel++;
        }
        var body = new PlayerDeadBody(this, direction);
        Scene.Add(body);
        RemoveSelf();
        Everest.Events.Player.Die(this);
        return body;
    }
}

/// <summary>What stays of the player after death; after a moment it reloads the room at the respawn point.</summary>
public class PlayerDeadBody : Entity {
    public Player player;
    public Vector2 bounce;
    public Action DeathAction;
    public bool HasGolden;

    public PlayerDeadBody(Player player, Vector2 direction) : base(player.Position) {
        this.player = player;
        bounce = direction;
        Add(new Coroutine(DeathRoutine()));
    }

    private IEnumerator DeathRoutine() {
        yield return 1f;
        if (DeathAction != null) DeathAction();
        else if (Scene is Level level) Engine.Scene = new Level(level.Session);
        RemoveSelf();
    }
}
