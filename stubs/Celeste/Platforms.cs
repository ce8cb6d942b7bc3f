// Stand-in for the game's Platform, Solid, JumpThru and Actor: pixel moves that stop at solids and carry riders.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste;

public delegate void Collision(CollisionData data);

public struct CollisionData {
    public Vector2 Direction;
    public Vector2 Moved;
    public Vector2 TargetPosition;
    public Platform Hit;
    public Solid Pusher;
}

public abstract class Platform : Entity {
    public Vector2 LiftSpeed;
    public bool Safe;
    public bool BlockWaterfalls = true;
    public int SurfaceSoundIndex = 8;
    public DashCollision OnDashCollide;
    public Vector2 Shake;
    public float shakeTimer;
    public bool shaking;
    public Vector2 movementCounter;

    protected Platform(Vector2 position, bool safe) : base(position) => Safe = safe;

    public Vector2 ExactPosition => Position + movementCounter;

    public abstract void MoveHExact(int move);
    public abstract void MoveVExact(int move);

    /// <summary>A move's lift speed is its distance over the frame, unless one is given.</summary>
    public void MoveH(float moveH) => MoveH(moveH, Engine.DeltaTime == 0f ? 0f : moveH / Engine.DeltaTime);
    public void MoveV(float moveV) => MoveV(moveV, Engine.DeltaTime == 0f ? 0f : moveV / Engine.DeltaTime);

    public void MoveH(float moveH, float liftSpeedH) {
        LiftSpeed.X = liftSpeedH;
        movementCounter.X += moveH;
        int move = (int)Math.Round(movementCounter.X);
        if (move == 0) return;
        movementCounter.X -= move;
        MoveHExact(move);
    }

    public void MoveV(float moveV, float liftSpeedV) {
        LiftSpeed.Y = liftSpeedV;
        movementCounter.Y += moveV;
        int move = (int)Math.Round(movementCounter.Y);
        if (move == 0) return;
        movementCounter.Y -= move;
        MoveVExact(move);
    }

    public void MoveTo(Vector2 position) { MoveH(position.X - ExactPosition.X); MoveV(position.Y - ExactPosition.Y); }
    public void MoveTo(Vector2 position, Vector2 liftSpeed) { MoveH(position.X - ExactPosition.X, liftSpeed.X); MoveV(position.Y - ExactPosition.Y, liftSpeed.Y); }
    public void MoveToX(float x) => MoveH(x - ExactPosition.X);
    public void MoveToY(float y) => MoveV(y - ExactPosition.Y);
    public void ZeroRemainderX() => movementCounter.X = 0f;
    public void ZeroRemainderY() => movementCounter.Y = 0f;

    /// <summary>While shaking, Shake jitters by a pixel each frame and OnShake hears each change.</summary>
    public override void Update() {
        // Nothing here clears LiftSpeed each frame, so a platform that stops moving keeps
        // reporting its last move's lift speed; the game's Platform.Update zeroes it every frame.
        base.Update();
        if (!shaking) return;
        if (shakeTimer > 0f && (shakeTimer -= Engine.DeltaTime) <= 0f) { StopShaking(); return; }
        Vector2 next = new(Calc.Random.Next(3) - 1, Calc.Random.Next(3) - 1);
        OnShake(next - Shake);
        Shake = next;
    }

    public virtual void OnShake(Vector2 amount) { }

    /// <summary>Shakes for time seconds, or until StopShaking when time is 0.</summary>
    public void StartShaking(float time = 0f) {
        shaking = true;
        shakeTimer = time;
    }

    public void StopShaking() {
        shaking = false;
        if (Shake != Vector2.Zero) OnShake(-Shake);
        Shake = Vector2.Zero;
    }

    public virtual int GetLandSoundIndex(Entity entity) => SurfaceSoundIndex;
    public virtual int GetWallSoundIndex(Player player, int side) => SurfaceSoundIndex;
    public virtual int GetStepSoundIndex(Entity entity) => SurfaceSoundIndex;
}

[Tracked(true)]
public class Solid : Platform {
    public Vector2 Speed;
    public bool AllowStaticMovers = true;
    public bool EnableAssistModeChecks = true;
    public bool DisableLightsInside = true;
    public bool StopPlayerRunIntoAnimation = true;
    public bool SquishEvenInAssistMode;

    public Solid(Vector2 position, float width, float height, bool safe) : base(position, safe) =>
        Collider = new Hitbox(width, height);

    public override void Update() {
        base.Update();
        MoveH(Speed.X * Engine.DeltaTime);
        MoveV(Speed.Y * Engine.DeltaTime);
    }

    public HashSet<Actor> riders = new();

    public List<Actor> GetRiders() => Scene.Tracker.GetEntities<Actor>().Cast<Actor>().Where(a => a.IsRiding(this)).ToList();
    public Player GetPlayerRider() => Scene.Tracker.GetEntities<Player>().Cast<Player>().FirstOrDefault(p => p.IsRiding(this));
    public bool HasPlayerRider() => GetPlayerRider() != null;
    public bool HasPlayerOnTop() => GetPlayerOnTop() != null;
    public Player GetPlayerOnTop() => CollideFirst<Player>(Position - Vector2.UnitY);
    /// <summary>
    /// Always false in this stub; the game's Solid reports a player in the climb state holding on
    /// to its side.
    /// </summary>
    public bool HasPlayerClimbing() => false;

    public override void MoveHExact(int move) => MoveExact(new Vector2(move, 0));
    public override void MoveVExact(int move) => MoveExact(new Vector2(0, move));

    /// <summary>Moves by whole pixels; riders move along, actors in the way are pushed (and squished against other solids).</summary>
    private void MoveExact(Vector2 move) {
        riders.Clear();
        if (Scene != null) riders.UnionWith(GetRiders());
        Position += move;
        if (Scene == null) return;
        bool was = Collidable;
        Collidable = false;
        // Every pushed or carried actor moves through MoveHExact or MoveVExact even when
        // TreatNaive is set, and nothing here moves static movers; the game's Solid moves a
        // TreatNaive actor with NaiveMove and carries its static movers along.
        foreach (Actor actor in Scene.Tracker.GetEntities<Actor>().Cast<Actor>()) {
            if (!actor.AllowPushing) continue;
            Collidable = was;
            bool overlaps = actor.CollideCheck(this);
            Collidable = false;
            Vector2 push;
            if (overlaps) {
                push = move.X > 0 ? new(Right - actor.Left, 0) : move.X < 0 ? new(Left - actor.Right, 0)
                    : move.Y > 0 ? new(0, Bottom - actor.Top) : new(0, Top - actor.Bottom);
                actor.LiftSpeed = LiftSpeed;
                if (push.X != 0) actor.MoveHExact((int)push.X, actor.SquishCallback, this);
                else actor.MoveVExact((int)push.Y, actor.SquishCallback, this);
            } else if (riders.Contains(actor)) {
                actor.LiftSpeed = LiftSpeed;
                if (move.X != 0) actor.MoveHExact((int)move.X);
                else actor.MoveVExact((int)move.Y);
            }
        }
        Collidable = was;
    }
}

[Tracked(true)]
public class JumpThru : Platform {
    public JumpThru(Vector2 position, int width, bool safe) : base(position, safe) => Collider = new Hitbox(width, 5f);
    /// <summary>
    /// Only the platform moves here; the game's JumpThru also moves the actors riding it by the
    /// same amount.
    /// </summary>
    public override void MoveHExact(int move) => Position.X += move;
    public override void MoveVExact(int move) => Position.Y += move;
}

[Tracked(true)]
public class Actor : Entity {
    public Collision SquishCallback;
    public bool TreatNaive;
    public bool AllowPushing = true;
    public bool IgnoreJumpThrus;
    public float LiftSpeedGraceTime = 0.16f;
    public Vector2 movementCounter;
    private Vector2 liftSpeed;
    private float liftSpeedTimer;

    public Actor(Vector2 position) : base(position) => SquishCallback = OnSquish;

    public Vector2 ExactPosition => Position + movementCounter;
    public Vector2 PositionRemainder => movementCounter;

    public Vector2 LiftSpeed {
        get => liftSpeed;
        set {
            liftSpeed = value;
            if (value != Vector2.Zero && LiftSpeedGraceTime > 0f) liftSpeedTimer = LiftSpeedGraceTime;
        }
    }

    public void ResetLiftSpeed() { liftSpeed = Vector2.Zero; liftSpeedTimer = 0f; }

    public override void Update() {
        base.Update();
        if (liftSpeedTimer > 0f && (liftSpeedTimer -= Engine.DeltaTime) <= 0f) liftSpeed = Vector2.Zero;
    }

    public virtual void OnSquish(CollisionData data) {
        if (!TrySquishWiggle(data)) RemoveSelf();
    }

    public bool TrySquishWiggle(CollisionData data, int wiggleX = 3, int wiggleY = 3) {
        for (int dx = 0; dx <= wiggleX; dx++)
            for (int dy = 0; dy <= wiggleY; dy++)
                foreach (Vector2 d in new[] { new Vector2(dx, dy), new Vector2(-dx, dy), new Vector2(dx, -dy), new Vector2(-dx, -dy) })
                    if (!CollideCheck<Solid>(Position + d)) { Position += d; return true; }
        return false;
    }

    public virtual bool IsRiding(JumpThru jumpThru) => !IgnoreJumpThrus && CollideCheckOutside(jumpThru, Position + Vector2.UnitY);
    public virtual bool IsRiding(Solid solid) => CollideCheck(solid, Position + Vector2.UnitY);

    public bool OnGround(int downCheck = 1) => OnGround(Position, downCheck);
    public bool OnGround(Vector2 at, int downCheck = 1) =>
        CollideCheck<Solid>(at + Vector2.UnitY * downCheck) || (!IgnoreJumpThrus && CollideCheckOutside<JumpThru>(at + Vector2.UnitY * downCheck));
    public bool OnSafeGround => OnGround();

    public bool MoveH(float moveH, Collision onCollide = null, Solid pusher = null) {
        movementCounter.X += moveH;
        int move = (int)Math.Round(movementCounter.X);
        if (move == 0) return false;
        movementCounter.X -= move;
        return MoveHExact(move, onCollide, pusher);
    }

    public bool MoveV(float moveV, Collision onCollide = null, Solid pusher = null) {
        movementCounter.Y += moveV;
        int move = (int)Math.Round(movementCounter.Y);
        if (move == 0) return false;
        movementCounter.Y -= move;
        return MoveVExact(move, onCollide, pusher);
    }

    /// <summary>Steps a pixel at a time; a solid in the way stops the move and calls onCollide. True when stopped.</summary>
    public bool MoveHExact(int moveH, Collision onCollide = null, Solid pusher = null) {
        int sign = Math.Sign(moveH), moved = 0;
        while (moveH != 0) {
            Solid hit = CollideFirst<Solid>(Position + Vector2.UnitX * sign);
            if (hit != null && hit != pusher) {
                movementCounter.X = 0f;
                onCollide?.Invoke(new CollisionData { Direction = Vector2.UnitX * sign, Moved = Vector2.UnitX * moved, TargetPosition = Position + Vector2.UnitX * moveH, Hit = hit, Pusher = pusher });
                return true;
            }
            moved += sign;
            moveH -= sign;
            X += sign;
        }
        return false;
    }

    public bool MoveVExact(int moveV, Collision onCollide = null, Solid pusher = null) {
        int sign = Math.Sign(moveV), moved = 0;
        while (moveV != 0) {
            Platform hit = CollideFirst<Solid>(Position + Vector2.UnitY * sign);
            if (hit == null && sign > 0 && !IgnoreJumpThrus) hit = CollideFirstOutside<JumpThru>(Position + Vector2.UnitY * sign);
            if (hit != null && hit != pusher) {
                movementCounter.Y = 0f;
                onCollide?.Invoke(new CollisionData { Direction = Vector2.UnitY * sign, Moved = Vector2.UnitY * moved, TargetPosition = Position + Vector2.UnitY * moveV, Hit = hit, Pusher = pusher });
                return true;
            }
            moved += sign;
            moveV -= sign;
            Y += sign;
        }
        return false;
    }

    public void MoveTowardsX(float targetX, float maxAmount, Collision onCollide = null) =>
        MoveH(Calc.Approach(ExactPosition.X, targetX, maxAmount) - ExactPosition.X, onCollide);
    public void MoveTowardsY(float targetY, float maxAmount, Collision onCollide = null) =>
        MoveV(Calc.Approach(ExactPosition.Y, targetY, maxAmount) - ExactPosition.Y, onCollide);
    public void NaiveMove(Vector2 amount) {
        movementCounter += amount;
        int x = (int)Math.Round(movementCounter.X), y = (int)Math.Round(movementCounter.Y);
        Position += new Vector2(x, y);
        movementCounter -= new Vector2(x, y);
    }
    public void ZeroRemainderX() => movementCounter.X = 0f;
    public void ZeroRemainderY() => movementCounter.Y = 0f;
    public bool MoveToX(float toX, Collision onCollide = null) => MoveH(toX - ExactPosition.X, onCollide);
    public bool MoveToY(float toY, Collision onCollide = null) => MoveV(toY - ExactPosition.Y, onCollide);
}
