// Stand-in for the game's player-side components: Holdable, HoldableCollider, PlayerCollider, Leader/Follower, PlayerHair, dash collision results, the inventory and the death effect.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste;

public enum DashCollisionResults { NormalCollision, Rebound, Bounce, Ignore }

public delegate DashCollisionResults DashCollision(Player player, Vector2 direction);

/// <summary>What the player starts a level with: dash count and the backpack.</summary>
public struct PlayerInventory {
    public static readonly PlayerInventory Default = new(1, true);
    public int Dashes;
    public bool Backpack;

    public PlayerInventory(int dashes = 1, bool backpack = true) {
        Dashes = dashes;
        Backpack = backpack;
    }
}

/// <summary>Makes its entity something the player can pick up, carry and throw.</summary>
[Tracked]
public class Holdable : Component {
    public Collider PickupCollider = new Hitbox(16f, 16f, -8f, -16f);
    public bool SlowFall;
    public bool SlowRun = true;
    public Action OnPickup;
    public Action<Vector2> OnRelease;
    public Action<Vector2> OnCarry;
    public Func<HoldableCollider, bool> DangerousCheck;
    public Func<Spring, bool> OnHitSpring;
    public Func<Vector2> SpeedGetter;
    public Action<Vector2> SpeedSetter;
    public float cannotHoldDelay;
    public float cannotHoldTimer;
    public Player Holder { get; private set; }

    public Holdable(float cannotHoldDelay = 0.1f) : base(true, false) => this.cannotHoldDelay = cannotHoldDelay;

    public bool IsHeld => Holder != null;
    public bool ShouldHaveGravity => !IsHeld;

    public override void Update() {
        base.Update();
        if (cannotHoldTimer > 0f) cannotHoldTimer -= Engine.DeltaTime;
    }

    /// <summary>Carried to a position: OnCarry takes it, or the entity is put there.</summary>
    public void Carry(Vector2 position) {
        if (OnCarry != null) OnCarry(position);
        else if (Entity != null) Entity.Position = position;
    }

    /// <summary>Whether the player is in reach to pick it up.</summary>
    public bool Check(Player player) => On.Celeste.Holdable.CheckHooks.Invoke(this, player);
    public bool orig_Check(Player player) {
        if (IsHeld || cannotHoldTimer > 0f || Entity == null || !Entity.Collidable) return false;
        Collider was = Entity.Collider;
        Entity.Collider = PickupCollider;
        bool hit = player.CollideCheck(Entity);
        Entity.Collider = was;
        return hit;
    }

    public bool Pickup(Player player) {
        if (IsHeld || cannotHoldTimer > 0f) return false;
        Holder = player;
        OnPickup?.Invoke();
        return true;
    }

    /// <summary>Taken off its entity, it is no longer held.</summary>
    public override void Removed(Entity entity) {
        Holder = null;
        base.Removed(entity);
    }

    public void Release(Vector2 force) {
        if (Holder == null) return;
        Holder = null;
        cannotHoldTimer = cannotHoldDelay;
        OnRelease?.Invoke(force);
    }

    /// <summary>Calls each HoldableCollider the entity touches.</summary>
    public void CheckAgainstColliders() {
        if (Scene == null) return;
        foreach (HoldableCollider hc in Scene.Tracker.GetComponents<HoldableCollider>().Cast<HoldableCollider>().ToList())
            if (hc.Entity != Entity && hc.Check(this)) hc.OnCollide?.Invoke(this);
    }
}

/// <summary>Calls OnCollide for each holdable overlapping its collider (or its entity's).</summary>
[Tracked]
public class HoldableCollider : Component {
    public Action<Holdable> OnCollide;
    public Collider Collider;

    public HoldableCollider(Action<Holdable> onCollide, Collider collider = null) : base(false, false) {
        OnCollide = onCollide;
        Collider = collider;
    }

    public bool Check(Holdable holdable) {
        if (Entity == null || holdable.Entity == null) return false;
        Collider was = Entity.Collider;
        if (Collider != null) Entity.Collider = Collider;
        bool hit = holdable.Entity.CollideCheck(Entity);
        Entity.Collider = was;
        return hit;
    }
}

/// <summary>Calls OnCollide when the player's hurtbox overlaps its collider (or its entity's).</summary>
[Tracked]
public class PlayerCollider : Component {
    public Action<Player> OnCollide;
    public Collider Collider;
    public Collider FeatherCollider;

    public PlayerCollider(Action<Player> onCollide, Collider collider = null, Collider featherCollider = null) : base(false, false) {
        OnCollide = onCollide;
        Collider = collider;
        FeatherCollider = featherCollider;
    }

    public bool Check(Player player) {
        if (Entity == null || !Entity.Collidable) return false;
        Collider use = FeatherCollider != null && player.StateMachine.State == Player.StStarFly ? FeatherCollider : Collider;
        Collider was = Entity.Collider;
        if (use != null) Entity.Collider = use;
        bool hit = player.CollideCheck(Entity);
        Entity.Collider = was;
        if (hit) OnCollide?.Invoke(player);
        return hit;
    }
}

/// <summary>Keeps the entities following its entity (berries, keys) and moves them along a trail.</summary>
public class Leader : Component {
    public List<Follower> Followers = new();
    public Vector2 Position;
    private readonly List<Vector2> trail = new();

    public Leader() : base(true, false) { }
    public Leader(Vector2 position) : base(true, false) => Position = position;

    public void GainFollower(Follower follower) {
        if (follower.Leader == this) return;
        follower.Leader?.LoseFollower(follower);
        Followers.Add(follower);
        follower.Leader = this;
    }

    public void LoseFollower(Follower follower) {
        if (Followers.Remove(follower)) follower.Leader = null;
    }

    /// <summary>When its entity leaves the scene (the player dies), the followers stop following.</summary>
    public override void EntityRemoved(Scene scene) {
        foreach (Follower follower in Followers.ToList()) LoseFollower(follower);
        base.EntityRemoved(scene);
    }

    /// <summary>Each follower trails the one before it, a few steps behind on the leader's path.</summary>
    public override void Update() {
        if (Entity == null) return;
        Vector2 at = Entity.Position + Position;
        if (trail.Count == 0 || trail[0] != at) trail.Insert(0, at);
        if (trail.Count > 200) trail.RemoveAt(trail.Count - 1);
        for (int i = 0; i < Followers.Count; i++) {
            Follower f = Followers[i];
            if (f.Entity == null) continue;
            Vector2 target = trail[Math.Min(trail.Count - 1, (i + 1) * 5)];
            f.Entity.Position = Calc.Approach(f.Entity.Position, target, 240f * Engine.DeltaTime);
        }
    }
}

/// <summary>Lets its entity follow a Leader.</summary>
[Tracked]
public class Follower : Component {
    public Leader Leader;
    public EntityID ParentEntityID;

    public Follower(EntityID entityID) : base(true, false) => ParentEntityID = entityID;

    public override void Removed(Entity entity) {
        Leader?.LoseFollower(this);
        base.Removed(entity);
    }
}

/// <summary>The player's hair: its colour and how many segments it draws (drawing itself is the renderer's).</summary>
public class PlayerHair : Component {
    public Color Color = Player.NormalHairColor;
    public Color Border = Color.Black;
    public float Alpha = 1f;
    public Facings Facing = Facings.Right;
    public bool DrawPlayerSpriteOutline;
    public List<Vector2> Nodes = new();
    public PlayerSprite Sprite;

    public PlayerHair(PlayerSprite sprite) : base(true, true) => Sprite = sprite;

    /// <summary>The segments hang from the head and trail behind, each a few pixels from the one before.</summary>
    public override void Update() {
        base.Update();
        if (Entity == null) return;
        int count = Math.Max(1, Sprite?.HairCount ?? 4);
        Vector2 head = Entity.Position + new Vector2(-(int)Facing, -9f);
        while (Nodes.Count < count) Nodes.Add(head);
        if (Nodes.Count > count) Nodes.RemoveRange(count, Nodes.Count - count);
        Nodes[0] = head;
        Vector2 step = new(-(int)Facing * 2f, 1f);
        for (int i = 1; i < Nodes.Count; i++) {
            Vector2 target = Nodes[i - 1] + step;
            Nodes[i] = Calc.Approach(Nodes[i], target, 3f);
        }
    }

    /// <summary>A hair segment's texture: the bangs first, then round segments.</summary>
    public MTexture GetHairTexture(int index) => GFX.Game[index == 0 ? "characters/player/bangs00" : "characters/player/hair00"];

    /// <summary>Segments shrink towards the tip and face the way the player does.</summary>
    public Vector2 GetHairScale(int index) {
        float scale = 0.25f + (1f - (float)index / Math.Max(1, Sprite?.HairCount ?? 4)) * 0.75f;
        return new Vector2((index == 0 ? (int)Facing : scale) * Math.Abs(Sprite?.Scale.X ?? 1f), scale * (Sprite?.Scale.Y ?? 1f));
    }

    public Color GetHairColor(int index) => Color * Alpha;

    public override void Render() => On.Celeste.PlayerHair.RenderHooks.Invoke(this);
    public void orig_Render() { }
}

/// <summary>The burst that plays where the player died; Finished once its time is up.</summary>
public class DeathEffect : Component {
    public Vector2 Position;
    public Color Color;
    public float Percent;
    public float Duration = 0.834f;
    public Action OnEnd;

    public DeathEffect(Color color, Vector2? offset = null) : base(true, true) {
        Color = color;
        Position = offset ?? Vector2.Zero;
    }

    public bool Finished => Percent >= 1f;

    /// <summary>Draws the burst at a point (the renderer's part: nothing headless).</summary>
    public static void Draw(Vector2 position, Color color, float ease) { }

    public override void Update() {
        base.Update();
        if (Percent >= 1f) return;
        Percent = Math.Min(1f, Percent + Engine.DeltaTime / Duration);
        if (Percent >= 1f) OnEnd?.Invoke();
    }
}
