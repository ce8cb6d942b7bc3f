// Stand-in for the game's map components: StaticMover, Switch, lights and bloom, TransitionListener, mirrors, DashListener, SeekerCollider, WaterInteraction, ClimbBlocker.
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste;

/// <summary>Keeps its entity attached to the first Solid its SolidChecker accepts: follows its moves, dies with it.</summary>
[Tracked]
public class StaticMover : Component {
    public Func<Solid, bool> SolidChecker;
    public Action<Vector2> OnMove;
    public Action<Vector2> OnShake;
    public Action OnDestroy;
    public Platform Platform;
    private Vector2 last;

    public StaticMover() : base(true, false) { }

    public override void EntityAwake() {
        if (SolidChecker == null || Scene == null) return;
        Platform = Scene.Tracker.GetEntities<Solid>().Cast<Solid>().FirstOrDefault(s => s != Entity && SolidChecker(s));
        if (Platform != null) last = Platform.Position;
    }

    public override void Update() {
        if (Platform == null) return;
        if (Platform.Scene == null) {
            Platform = null;
            if (OnDestroy != null) OnDestroy();
            else Entity.RemoveSelf();
            return;
        }
        Vector2 moved = Platform.Position - last;
        last = Platform.Position;
        if (moved == Vector2.Zero) return;
        if (OnMove != null) OnMove(moved);
        else Entity.Position += moved;
    }

    /// <summary>Sets off the platform it sits on (a falling or move block starts).</summary>
    public void TriggerPlatform() {
        if (Platform is FallingBlock falling) falling.Triggered = true;
        else if (Platform is MoveBlock move) move.triggered = true;
    }
}

/// <summary>One of a room's switches; when the last one activates, all of them finish (and the room remembers it).</summary>
[Tracked]
public class Switch : Component {
    public bool GroundReset;
    public bool Activated;
    public bool Finished;
    public Action OnActivate;
    public Action OnDeactivate;
    public Action OnFinish;
    public Action OnStartFinished;

    public Switch(bool groundReset) : base(true, false) => GroundReset = groundReset;

    public override void EntityAdded(Scene scene) {
        base.EntityAdded(scene);
        if (CheckLevelFlag(scene as Level)) {
            Activated = Finished = true;
            OnStartFinished?.Invoke();
        }
    }

    public override void Update() {
        if (GroundReset && Activated && !Finished && Scene?.Tracker.GetEntity<Player>() is Player p && p.OnGround()) Deactivate();
    }

    /// <summary>Activates this switch; true when it was the last one, which finishes them all.</summary>
    public bool Activate() {
        if (Finished || Activated) return false;
        Activated = true;
        OnActivate?.Invoke();
        return FinishedCheck(Scene as Level);
    }

    public void Deactivate() {
        if (Finished || !Activated) return;
        Activated = false;
        OnDeactivate?.Invoke();
    }

    public void Finish() {
        Finished = true;
        OnFinish?.Invoke();
    }

    /// <summary>True when the scene has switches and every one is on.</summary>
    public static bool Check(Scene scene) {
        var switches = scene.Tracker.GetComponents<Switch>();
        return switches.Count > 0 && switches.Cast<Switch>().All(s => s.Activated || s.Finished);
    }

    public static bool FinishedCheck(Level level) {
        if (level == null || !Check(level)) return false;
        foreach (Switch s in level.Tracker.GetComponents<Switch>().Cast<Switch>().ToList())
            if (!s.Finished) s.Finish();
        SetLevelFlag(level);
        return true;
    }

    public static bool CheckLevelFlag(Level level) => level != null && level.Session.GetFlag("switches_" + level.Session.Level);
    public static void SetLevelFlag(Level level) => level.Session.SetFlag("switches_" + level.Session.Level);
}

/// <summary>A point light in the lighting pass: colour, alpha and fade radii.</summary>
[Tracked]
public class VertexLight : Component {
    public Vector2 Position;
    public Color Color = Color.White;
    public float Alpha = 1f;
    public float startRadius = 16f;
    public float endRadius = 32f;

    public VertexLight() : base(true, false) { }
    public VertexLight(Color color, float alpha, int startFade, int endFade) : this(Vector2.Zero, color, alpha, startFade, endFade) { }
    public VertexLight(Vector2 position, Color color, float alpha, int startFade, int endFade) : base(true, false) {
        Position = position;
        Color = color;
        Alpha = alpha;
        startRadius = startFade;
        endRadius = endFade;
    }

    public float X { get => Position.X; set => Position.X = value; }
    public float Y { get => Position.Y; set => Position.Y = value; }
    public Vector2 Center => (Entity?.Position ?? Vector2.Zero) + Position;
}

/// <summary>A glow in the bloom pass.</summary>
[Tracked]
public class BloomPoint : Component {
    public Vector2 Position;
    public float Alpha;
    public float Radius;

    public BloomPoint(float alpha, float radius) : this(Vector2.Zero, alpha, radius) { }
    public BloomPoint(Vector2 position, float alpha, float radius) : base(false, true) {
        Position = position;
        Alpha = alpha;
        Radius = radius;
    }

    public float X { get => Position.X; set => Position.X = value; }
    public float Y { get => Position.Y; set => Position.Y = value; }
}

/// <summary>Marks its entity as blocking light.</summary>
[Tracked]
public class LightOcclude : Component {
    public float Alpha;
    public LightOcclude(float alpha = 1f) : base(true, false) => Alpha = alpha;
}

/// <summary>Drawn bloom of its own; the renderer calls it.</summary>
[Tracked]
public class CustomBloom : Component {
    public Action OnRenderBloom;
    public CustomBloom(Action onRenderBloom) : base(false, true) => OnRenderBloom = onRenderBloom;
}

/// <summary>Callbacks the level raises when the room changes.</summary>
[Tracked]
public class TransitionListener : Component {
    public Action OnOutBegin;
    public Action OnInBegin;
    public TransitionListener() : base(false, false) { }
}

/// <summary>Marks its entity as reflected in mirror surfaces.</summary>
[Tracked]
public class MirrorReflection : Component {
    public MirrorReflection() : base(false, true) { }
}

/// <summary>A reflecting surface: what it draws goes into the reflection pass.</summary>
[Tracked]
public class MirrorSurface : Component {
    public Action OnRender;
    public Vector2 ReflectionOffset;
    public Color ReflectionColor;
    public MirrorSurface(Action onRender = null) : base(false, false) => OnRender = onRender;
}

/// <summary>Told of each dash the player starts (direction).</summary>
[Tracked]
public class DashListener : Component {
    public Action<Vector2> OnDash;
    public DashListener() : base(false, false) { }
}

/// <summary>Calls OnCollide for each seeker overlapping its collider (or its entity's).</summary>
[Tracked]
public class SeekerCollider : Component {
    public Action<Seeker> OnCollide;
    public Collider Collider;

    public SeekerCollider(Action<Seeker> onCollide, Collider collider = null) : base(true, false) {
        OnCollide = onCollide;
        Collider = collider;
    }

    public override void Update() {
        if (Scene == null || !Entity.Collidable) return;
        Collider was = Entity.Collider;
        if (Collider != null) Entity.Collider = Collider;
        foreach (Seeker seeker in Scene.Tracker.GetEntities<Seeker>().Cast<Seeker>().ToList())
            if (Entity.CollideCheck(seeker)) OnCollide?.Invoke(seeker);
        Entity.Collider = was;
    }
}

/// <summary>Marks its entity as one that splashes water; IsDashing tells whether it is dashing.</summary>
[Tracked]
public class WaterInteraction : Component {
    public Func<bool> IsDashing;
    public WaterInteraction(Func<bool> isDashing) : base(false, false) => IsDashing = isDashing;
}

/// <summary>Marks its entity as a surface the player cannot climb (edge: only its edge).</summary>
[Tracked]
public class ClimbBlocker : Component {
    public bool Blocking = true;
    public bool Edge;

    public ClimbBlocker(bool edge) : base(false, false) => Edge = edge;

    public static bool Check(Scene scene, Entity entity, Vector2 at) {
        Vector2 was = entity.Position;
        entity.Position = at;
        try {
            return scene.Tracker.GetComponents<ClimbBlocker>().Cast<ClimbBlocker>()
                .Any(c => c.Blocking && c.Entity != entity && c.Entity.Collidable && entity.CollideCheck(c.Entity));
        } finally { entity.Position = was; }
    }

    public static bool EdgeCheck(Scene scene, Entity entity, int dir) {
        Vector2 at = entity.Position + Vector2.UnitX * dir * 2f;
        return scene.Tracker.GetComponents<ClimbBlocker>().Cast<ClimbBlocker>()
            .Any(c => c.Blocking && c.Edge && c.Entity != entity && entity.CollideCheck(c.Entity, at));
    }
}
