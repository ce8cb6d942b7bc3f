// Stand-in for the game's map entities: hazards, springs, refills, switches, gates, moving blocks, pickups and NPCs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Celeste.Mod;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste;

/// <summary>Launches the player (and tells a holdable it hit it) away from its face: up for Floor, sideways for the wall kinds.</summary>
public class Spring : Entity {
    public enum Orientations { Floor, WallLeft, WallRight }
    public Orientations Orientation;

    public Spring(EntityData data, Vector2 offset, Orientations orientation) : base(data.Position + offset) {
        Orientation = orientation;
        Collider = orientation switch {
            Orientations.WallLeft => new Hitbox(6f, 16f, 0f, -8f),
            Orientations.WallRight => new Hitbox(6f, 16f, -6f, -8f),
            _ => new Hitbox(16f, 6f, -8f, -6f),
        };
        Add(new PlayerCollider(OnCollide));
        Add(new HoldableCollider(OnHoldable));
        Depth = -8501;
    }

    private void OnHoldable(Holdable holdable) => holdable.OnHitSpring?.Invoke(this);

    public static Entity LoadFloor(Level level, LevelData levelData, Vector2 offset, EntityData data) => new Spring(data, offset, Orientations.Floor);
    public static Entity LoadWallLeft(Level level, LevelData levelData, Vector2 offset, EntityData data) => new Spring(data, offset, Orientations.WallLeft);
    public static Entity LoadWallRight(Level level, LevelData levelData, Vector2 offset, EntityData data) => new Spring(data, offset, Orientations.WallRight);

    /// <summary>
    /// Speeds are written straight onto the player here; the game's spring instead calls the
    /// player's own bounce methods, and it also plays the spring's animation and sound.
    /// </summary>
    private void OnCollide(Player player) {
        if (player.StateMachine.State == Player.StDreamDash) return;
        switch (Orientation) {
            case Orientations.Floor:
                if (player.Speed.Y < 0f) return;
                player.Speed.Y = -185f;
                break;
            case Orientations.WallLeft:
                if (player.Speed.X < 0f) return;
                player.Speed = new Vector2(240f, -140f);
                break;
            case Orientations.WallRight:
                if (player.Speed.X > 0f) return;
                player.Speed = new Vector2(-240f, -140f);
                break;
        }
        if (player.StateMachine.State == Player.StDash) player.StateMachine.State = Player.StNormal;
        player.RefillDash();
        player.RefillStamina();
    }
}

/// <summary>A row of spikes; the player dies moving into them.</summary>
public class Spikes : Entity {
    public enum Directions { Up, Down, Left, Right }
    public Directions Direction;
    public int size;

    public Spikes(EntityData data, Vector2 offset, Directions dir) : base(data.Position + offset) {
        Direction = dir;
        size = dir is Directions.Up or Directions.Down ? data.Width : data.Height;
        Collider = dir switch {
            Directions.Up => new Hitbox(size, 3f, 0f, -3f),
            Directions.Down => new Hitbox(size, 3f),
            Directions.Left => new Hitbox(3f, size, -3f, 0f),
            _ => new Hitbox(3f, size),
        };
        Add(new PlayerCollider(OnCollide));
        Depth = -1;
    }

    public static Entity LoadUp(Level level, LevelData levelData, Vector2 offset, EntityData data) => new Spikes(data, offset, Directions.Up);
    public static Entity LoadDown(Level level, LevelData levelData, Vector2 offset, EntityData data) => new Spikes(data, offset, Directions.Down);
    public static Entity LoadLeft(Level level, LevelData levelData, Vector2 offset, EntityData data) => new Spikes(data, offset, Directions.Left);
    public static Entity LoadRight(Level level, LevelData levelData, Vector2 offset, EntityData data) => new Spikes(data, offset, Directions.Right);

    public void OnCollide(Player player) => On.Celeste.Spikes.OnCollideHooks.Invoke(this, player);
    public void orig_OnCollide(Player player) {
        bool into = Direction switch {
            Directions.Up => player.Speed.Y >= 0f,
            Directions.Down => player.Speed.Y <= 0f,
            Directions.Left => player.Speed.X >= 0f,
            _ => player.Speed.X <= 0f,
        };
        if (!into) return;
        Vector2 away = Direction switch {
            Directions.Up => -Vector2.UnitY,
            Directions.Down => Vector2.UnitY,
            Directions.Left => -Vector2.UnitX,
            _ => Vector2.UnitX,
        };
        player.Die(away);
    }
}

/// <summary>A crystal that refills the player's dashes (two with twoDash), then grows back unless oneUse.</summary>
public class Refill : Entity {
    public static ParticleType P_Shatter = new() { Color = Calc.HexToColor("d3ffd4"), LifeMin = 0.25f, LifeMax = 0.5f };
    public static ParticleType P_ShatterTwo = new() { Color = Calc.HexToColor("ffd3f9"), LifeMin = 0.25f, LifeMax = 0.5f };
    public bool twoDashes;
    public bool oneUse;
    public float respawnTimer;
    public Level level;
    public Sprite sprite;
    public Sprite flash;
    public Image outline;
    public Wiggler wiggler;
    public BloomPoint bloom;
    public VertexLight light;
    public SineWave sine;
    public ParticleType p_shatter;

    public Refill(EntityData data, Vector2 offset) : this(data.Position + offset, data.Bool("twoDash"), data.Bool("oneUse")) { }

    public Refill(Vector2 position, bool twoDashes, bool oneUse) : base(position) {
        this.twoDashes = twoDashes;
        this.oneUse = oneUse;
        p_shatter = twoDashes ? P_ShatterTwo : P_Shatter;
        string path = twoDashes ? "objects/refillTwo/" : "objects/refill/";
        Collider = new Hitbox(16f, 16f, -8f, -8f);
        Add(new PlayerCollider(OnPlayer));
        Add(outline = new Image(GFX.Game[path + "outline"]));
        outline.CenterOrigin();
        outline.Visible = false;
        Add(sprite = new Sprite(GFX.Game, path + "idle"));
        sprite.AddLoop("idle", "", 0.1f);
        sprite.Play("idle");
        sprite.CenterOrigin();
        Add(flash = new Sprite(GFX.Game, path + "flash"));
        flash.Add("flash", "", 0.05f);
        flash.CenterOrigin();
        Add(wiggler = Wiggler.Create(1f, 4f, v => sprite.Scale = flash.Scale = Vector2.One * (1f + v * 0.2f)));
        Add(bloom = new BloomPoint(0.8f, 16f));
        Add(light = new VertexLight(Color.White, 1f, 16, 48));
        Add(sine = new SineWave(0.6f, 0f));
        Depth = -100;
    }

    public override void Added(Scene scene) {
        base.Added(scene);
        level = scene as Level;
    }

    public override void Update() {
        base.Update();
        if (respawnTimer > 0f && (respawnTimer -= Engine.DeltaTime) <= 0f) Respawn();
    }

    public void Respawn() {
        if (Collidable) return;
        Collidable = true;
        sprite.Visible = true;
        outline.Visible = false;
        Depth = -100;
        wiggler.Start();
    }

    /// <summary>
    /// Here the crystal counts as used only when dashes are missing; the game's refill is also used
    /// when stamina is low (below 20), and it adds a brief freeze, a sound and shatter particles.
    /// </summary>
    private void OnPlayer(Player player) {
        bool used;
        if (!twoDashes) used = player.RefillDash();
        else if (used = player.Dashes < 2) player.Dashes = 2;
        if (!used) return;
        player.RefillStamina();
        Collidable = false;
        sprite.Visible = false;
        if (oneUse) RemoveSelf();
        else {
            outline.Visible = true;
            respawnTimer = 2.5f;
        }
    }
}

/// <summary>A switch the player turns on by touching it; see <see cref="Switch"/>.</summary>
public class TouchSwitch : Entity {
    public static ParticleType P_Fire = new() { Color = Calc.HexToColor("f141df"), LifeMin = 0.4f, LifeMax = 0.6f };
    public static ParticleType P_FireWhite = new() { Color = Color.White, LifeMin = 0.4f, LifeMax = 0.6f };
    public Switch Switch;
    public Sprite icon;

    public TouchSwitch(EntityData data, Vector2 offset) : this(data.Position + offset) { }

    public TouchSwitch(Vector2 position) : base(position) {
        Depth = 2000;
        Add(Switch = new Switch(false));
        Collider = new Hitbox(16f, 16f, -8f, -8f);
        Add(new PlayerCollider(_ => TurnOn(), null, new Hitbox(30f, 30f, -15f, -15f)));
        Add(icon = new Sprite(GFX.Game, "objects/touchswitch/icon"));
        icon.AddLoop("spin", "", 0.1f);
        icon.Play("spin");
        icon.Rate = 0.1f;
        icon.CenterOrigin();
        Switch.OnActivate = () => icon.Rate = 4f;
        Switch.OnStartFinished = () => icon.Rate = 0.1f;
    }

    public void TurnOn() {
        if (!Switch.Activated) Switch.Activate();
    }
}

/// <summary>A block that slides to its node once every switch of the room is finished.</summary>
public class SwitchGate : Solid {
    public Vector2 node;
    public bool persistent;
    public bool moving;

    public SwitchGate(EntityData data, Vector2 offset) : base(data.Position + offset, data.Width, data.Height, false) {
        node = data.Nodes.Length > 0 ? data.Nodes[0] + offset : Position;
        persistent = data.Bool("persistent");
    }

    public override void Awake(Scene scene) {
        base.Awake(scene);
        if (Switch.CheckLevelFlag(SceneAs<Level>())) MoveTo(node);
    }

    public override void Update() {
        base.Update();
        if (!moving && Position != node && Switch.Check(Scene)) {
            moving = true;
            Add(new Coroutine(Sequence(node)));
        }
    }

    private IEnumerator Sequence(Vector2 target) {
        Vector2 start = Position;
        for (float t = 0f; t < 1f; t += Engine.DeltaTime / 1.8f) {
            MoveTo(Vector2.Lerp(start, target, Ease.CubeOut(t)));
            yield return null;
        }
        MoveTo(target);
    }
}

/// <summary>A button on a wall, floor or ceiling pressed by dashing into it; pressing opens the nearest temple gate.</summary>
public class DashSwitch : Solid {
    public enum Sides { Up, Down, Left, Right }
    public static ParticleType P_PressA = new() { Color = Calc.HexToColor("99e550"), LifeMin = 0.3f, LifeMax = 0.6f };
    public static ParticleType P_PressAMirror = new() { Color = Calc.HexToColor("c9a1ff"), LifeMin = 0.3f, LifeMax = 0.6f };
    public Sides side;
    public bool persistent;
    public bool allGates;
    public EntityID id;
    public bool pressed;
    public Vector2 pressedTarget;
    public Vector2 pressDirection;
    public float startY;
    public bool mirrorMode;
    public Sprite sprite;

    public DashSwitch(Vector2 position, Sides side, bool persistent, bool allGates, EntityID id, string spriteName)
        : base(position, side is Sides.Up or Sides.Down ? 16f : 8f, side is Sides.Up or Sides.Down ? 8f : 16f, true) {
        this.side = side;
        this.persistent = persistent;
        this.allGates = allGates;
        this.id = id;
        mirrorMode = spriteName != "default";
        pressDirection = side switch {
            Sides.Up => -Vector2.UnitY,
            Sides.Down => Vector2.UnitY,
            Sides.Left => -Vector2.UnitX,
            _ => Vector2.UnitX,
        };
        pressedTarget = Position + pressDirection * 8f;
        startY = Y;
        Add(sprite = GFX.SpriteBank.Create("dashSwitch_" + spriteName));
        OnDashCollide = OnDashed;
    }

    public static Entity Create(Level level, LevelData levelData, Vector2 offset, EntityData data) {
        var id = new EntityID(levelData.Name, data.ID);
        Vector2 position = data.Position + offset;
        bool persistent = data.Bool("persistent"), allGates = data.Bool("allGates");
        string sprite = data.Attr("sprite", "default");
        Sides side = data.Name == "dashSwitchH" ? (data.Bool("leftSide") ? Sides.Left : Sides.Right)
            : (data.Bool("ceiling") ? Sides.Up : Sides.Down);
        return new DashSwitch(position, side, persistent, allGates, id, sprite);
    }

    public string FlagName => "dashSwitch_" + id.Key;

    public override void Awake(Scene scene) {
        base.Awake(scene);
        if (persistent && SceneAs<Level>()?.Session.GetFlag(FlagName) == true) {
            Position = pressedTarget;
            pressed = true;
            Collidable = false;
            GetGate()?.StartOpen();
        }
    }

    public DashCollisionResults OnDashed(Player player, Vector2 direction) {
        if (pressed || direction != pressDirection) return DashCollisionResults.NormalCollision;
        pressed = true;
        MoveTo(pressedTarget);
        Collidable = false;
        if (persistent) SceneAs<Level>()?.Session.SetFlag(FlagName);
        if (allGates)
            foreach (TempleGate gate in Scene.Tracker.GetEntities<TempleGate>().Cast<TempleGate>())
                if (gate.Type == TempleGate.Types.NearestSwitch && gate.LevelID == id.Level) gate.SwitchOpen();
        GetGate()?.SwitchOpen();
        return DashCollisionResults.Rebound;
    }

    /// <summary>The nearest gate of this room that waits for its nearest switch.</summary>
    public TempleGate GetGate() =>
        Scene?.Tracker.GetEntities<TempleGate>().Cast<TempleGate>()
            .Where(g => g.Type == TempleGate.Types.NearestSwitch && g.LevelID == id.Level)
            .OrderBy(g => Vector2.DistanceSquared(g.Position, Position)).FirstOrDefault();
}

/// <summary>A gate that opens (stops being solid) when its switch is pressed.</summary>
[Tracked]
public class TempleGate : Solid {
    public enum Types { NearestSwitch, CloseBehindPlayer, CloseBehindPlayerAlways, HoldingTheo, TouchSwitches, CloseBehindPlayerAndTheo }
    public Types Type;
    public string LevelID;
    public bool open;

    /// <summary>
    /// spriteName is ignored, so the gate gets no sprite; in the game it chooses the gate's look.
    /// </summary>
    public TempleGate(Vector2 position, int height, Types type, string spriteName, string levelID) : base(position, 8f, height, true) {
        Type = type;
        LevelID = levelID;
    }

    public TempleGate(EntityData data, Vector2 offset, string levelID)
        : this(data.Position + offset, data.Height, data.Enum("type", Types.NearestSwitch), data.Attr("sprite", "default"), levelID) { }

    public static Entity Load(Level level, LevelData levelData, Vector2 offset, EntityData data) => new TempleGate(data, offset, levelData.Name);

    /// <summary>
    /// Only the TouchSwitches type acts on its own here; in the game, the close-behind kinds shut
    /// behind the player, and HoldingTheo waits for Theo to be carried.
    /// </summary>
    public override void Update() {
        base.Update();
        if (Type == Types.TouchSwitches && !open && Switch.Check(Scene)) Open();
    }

    public void SwitchOpen() => Open();
    public void StartOpen() => Open();
    public void Open() {
        open = true;
        Collidable = false;
    }
}

/// <summary>A block that zips to its node when the player rides it, then returns.</summary>
public class ZipMover : Solid {
    public static ParticleType P_Scrape = new() { Color = Calc.HexToColor("a0a0a0"), LifeMin = 0.2f, LifeMax = 0.4f };
    public static ParticleType P_Sparks = new() { Color = Calc.HexToColor("ffb039"), LifeMin = 0.3f, LifeMax = 0.5f };
    public Vector2 start;
    public Vector2 target;
    public float percent;

    public ZipMover(EntityData data, Vector2 offset) : base(data.Position + offset, data.Width, data.Height, false) {
        start = Position;
        target = data.Nodes.Length > 0 ? data.Nodes[0] + offset : Position;
        Add(new Coroutine(Sequence()));
    }

    private IEnumerator Sequence() {
        while (true) {
            while (!HasPlayerRider()) yield return null;
            yield return 0.1f;
            for (percent = 0f; percent < 1f; percent = Calc.Approach(percent, 1f, 2f * Engine.DeltaTime)) {
                MoveTo(Vector2.Lerp(start, target, Ease.SineIn(percent)));
                yield return null;
            }
            MoveTo(target);
            yield return 0.5f;
            for (percent = 0f; percent < 1f; percent = Calc.Approach(percent, 1f, 0.5f * Engine.DeltaTime)) {
                MoveTo(Vector2.Lerp(target, start, Ease.SineIn(percent)));
                yield return null;
            }
            MoveTo(start);
            yield return 0.5f;
        }
    }
}

/// <summary>A block that, once triggered (ridden), moves one way until something stops it.</summary>
public class MoveBlock : Solid {
    public enum Directions { Left, Right, Up, Down }
    public Directions direction;
    public bool canSteer;
    public bool fast;
    public bool triggered;
    public float speed;

    /// <summary>
    /// canSteer is read but never used; the game's block turns with the player's input when it is
    /// set.
    /// </summary>
    public MoveBlock(EntityData data, Vector2 offset) : base(data.Position + offset, data.Width, data.Height, false) {
        direction = data.Enum("direction", Directions.Left);
        canSteer = data.Bool("canSteer", true);
        fast = data.Bool("fast");
    }

    /// <summary>
    /// A blocked block just sets its speed to zero and keeps trying each frame; the game's block,
    /// when it stays blocked, breaks apart and reforms at its start.
    /// </summary>
    public override void Update() {
        base.Update();
        if (!triggered && HasPlayerRider()) triggered = true;
        if (!triggered) return;
        speed = Calc.Approach(speed, fast ? 75f : 60f, 300f * Engine.DeltaTime);
        Vector2 dir = direction switch {
            Directions.Left => -Vector2.UnitX,
            Directions.Right => Vector2.UnitX,
            Directions.Up => -Vector2.UnitY,
            _ => Vector2.UnitY,
        };
        float amount = Clear(this, dir, speed * Engine.DeltaTime);
        if (SceneAs<Level>() is Level level) {
            Rectangle b = level.Bounds;
            Vector2 tl = TopLeft + dir * amount, br = BottomRight + dir * amount;
            if (tl.X < b.Left || tl.Y < b.Top || br.X > b.Right || br.Y > b.Bottom) amount = 0f;
        }
        if (amount <= 0f) speed = 0f;
        else if (dir.X != 0) MoveH(dir.X * amount, dir.X * speed);
        else MoveV(dir.Y * amount, dir.Y * speed);
    }

    /// <summary>How far (up to amount) the solid can go along dir before it meets another solid.</summary>
    public static float Clear(Solid solid, Vector2 dir, float amount) {
        for (int i = 1; i <= (int)Math.Ceiling(amount); i++)
            if (solid.CollideCheck<Solid>(solid.Position + dir * i)) {
                if (dir.X != 0) solid.ZeroRemainderX(); else solid.ZeroRemainderY();
                return i - 1;
            }
        return amount;
    }
}

/// <summary>A block that falls once triggered (ridden or set off) until it lands.</summary>
public class FallingBlock : Solid {
    public bool Triggered;
    public float fallSpeed;

    public FallingBlock(EntityData data, Vector2 offset) : base(data.Position + offset, data.Width, data.Height, false) { }

    public override void Update() {
        base.Update();
        if (!Triggered && HasPlayerRider()) Triggered = true;
        if (!Triggered) return;
        if (Top > (SceneAs<Level>()?.Bounds.Bottom ?? float.MaxValue) + 16) {
            RemoveSelf();
            return;
        }
        fallSpeed = Calc.Approach(fallSpeed, 160f, 500f * Engine.DeltaTime);
        float amount = MoveBlock.Clear(this, Vector2.UnitY, fallSpeed * Engine.DeltaTime);
        if (amount <= 0f) fallSpeed = 0f;
        else MoveV(amount, fallSpeed);
    }
}

/// <summary>A block that breaks when dashed into; broken blocks stay gone for the session when permanent.</summary>
public class DashBlock : Solid {
    public EntityID id;
    public bool permanent;

    public DashBlock(EntityData data, Vector2 offset, EntityID id) : base(data.Position + offset, data.Width, data.Height, true) {
        this.id = id;
        permanent = data.Bool("permanent", true);
        // Every dash breaks the block here; the game's block reads a canDash attribute, and
        // without it only certain player states break it.
        OnDashCollide = (player, direction) => { Break(player?.Center ?? Center, direction); return DashCollisionResults.Rebound; };
    }

    /// <summary>
    /// playSound and playDebrisSound are ignored, and no Debris is thrown out; the game's Break
    /// spawns debris over the block's tiles and plays the break sounds.
    /// </summary>
    public void Break(Vector2 from, Vector2 direction, bool playSound = true, bool playDebrisSound = true) {
        Collidable = false;
        if (permanent && SceneAs<Level>() is Level level) level.Session.DoNotLoad.Add(id);
        RemoveSelf();
    }
}

/// <summary>A wall that crumbles when something rumbles it.</summary>
[Tracked]
public class CrumbleWallOnRumble : Solid {
    public EntityID id;
    public bool permanent;

    public CrumbleWallOnRumble(EntityData data, Vector2 offset, EntityID id) : base(data.Position + offset, data.Width, data.Height, true) {
        this.id = id;
        permanent = data.Bool("persistent");
    }

    public void Break() {
        if (!Collidable || Scene == null) return;
        Collidable = false;
        if (permanent && SceneAs<Level>() is Level level) level.Session.DoNotLoad.Add(id);
        RemoveSelf();
    }
}

/// <summary>A crystal spinner that kills the player on touch.</summary>
[Tracked]
public class CrystalStaticSpinner : Entity {
    public CrystalStaticSpinner(EntityData data, Vector2 offset) : base(data.Position + offset) {
        Collider = new ColliderList(new Circle(6f), new Hitbox(16f, 4f, -8f, -3f));
        Add(new PlayerCollider(OnPlayer));
        Depth = -8500;
    }

    public void OnPlayer(Player player) => On.Celeste.CrystalStaticSpinner.OnPlayerHooks.Invoke(this, player);
    public void orig_OnPlayer(Player player) => player.Die((player.Position - Position).SafeNormalize());
}

/// <summary>A blade moving back and forth between its position and its node; deadly to touch.</summary>
public class TrackSpinner : Entity {
    public Vector2 Start;
    public Vector2 End;
    public float MoveTime;
    public float PauseTime;
    public float Percent;
    public bool Up = true;
    private float pauseTimer;

    public TrackSpinner(EntityData data, Vector2 offset) : base(data.Position + offset) {
        Start = Position;
        End = data.Nodes.Length > 0 ? data.Nodes[0] + offset : Position;
        string speed = data.Attr("speed", "Normal");
        MoveTime = speed == "Slow" ? 0.9f : speed == "Fast" ? 0.4f : 0.6f;
        PauseTime = data.Float("pauseTime", 0.2f);
        Collider = new Circle(6f);
        Add(new PlayerCollider(OnPlayer));
    }

    public override void Awake(Scene scene) => On.Celeste.TrackSpinner.AwakeHooks.Invoke(this, scene);
    public void orig_Awake(Scene scene) => base.Awake(scene);

    public override void Update() {
        base.Update();
        if (pauseTimer > 0f) { pauseTimer -= Engine.DeltaTime; return; }
        Percent = Calc.Approach(Percent, Up ? 1f : 0f, Engine.DeltaTime / MoveTime);
        Position = Vector2.Lerp(Start, End, Ease.SineInOut(Percent));
        if (Percent == (Up ? 1f : 0f)) {
            Up = !Up;
            pauseTimer = PauseTime;
        }
    }

    public void OnPlayer(Player player) => player.Die((player.Position - Position).SafeNormalize());
}

/// <summary>A blade circling its node; deadly to touch.</summary>
public class RotateSpinner : Entity {
    public Vector2 center;
    public float length;
    public float startAngle;
    public bool Clockwise;
    public float rotationPercent;

    public RotateSpinner(EntityData data, Vector2 offset) : base(data.Position + offset) {
        center = data.Nodes.Length > 0 ? data.Nodes[0] + offset : Position;
        Clockwise = data.Bool("clockwise");
        length = (Position - center).Length();
        startAngle = Calc.Angle(center, Position);
        Collider = new Circle(6f);
        Add(new PlayerCollider(OnPlayer));
    }

    public float Angle => startAngle + MathHelper.TwoPi * rotationPercent * (Clockwise ? 1f : -1f);

    public override void Awake(Scene scene) => On.Celeste.RotateSpinner.AwakeHooks.Invoke(this, scene);
    public void orig_Awake(Scene scene) => base.Awake(scene);

    public override void Update() {
        base.Update();
        rotationPercent = (rotationPercent + Engine.DeltaTime / 1.8f) % 1f;
        Position = center + Calc.AngleToVector(Angle, length);
    }

    public void OnPlayer(Player player) => player.Die((player.Position - Position).SafeNormalize());
}

/// <summary>A creature that chases the player it sees and kills on touch.</summary>
[Tracked]
public class Seeker : Actor {
    public Vector2 Speed;

    public Seeker(EntityData data, Vector2 offset) : base(data.Position + offset) {
        Collider = new Hitbox(6f, 6f, -3f, -3f);
        Add(new PlayerCollider(OnPlayer));
    }

    /// <summary>
    /// Chasing is reduced to steering at up to 100 px/s toward a player in line of sight; the
    /// game's seeker runs idle, patrol, spotted, attack, stunned and skid states. It also makes the
    /// scene's SeekerBarriers collidable around its own moves so that they stop it, which nothing
    /// here does.
    /// </summary>
    public override void Update() {
        base.Update();
        if (Scene.Tracker.GetEntity<Player>() is Player player && !Scene.CollideCheck<Solid>(Center, player.Center))
            Speed = Calc.Approach(Speed, (player.Center - Center).SafeNormalize() * 100f, 300f * Engine.DeltaTime);
        else Speed = Calc.Approach(Speed, Vector2.Zero, 300f * Engine.DeltaTime);
        MoveH(Speed.X * Engine.DeltaTime, _ => Speed.X = 0f);
        MoveV(Speed.Y * Engine.DeltaTime, _ => Speed.Y = 0f);
    }

    private void OnPlayer(Player player) => player.Die((player.Center - Center).SafeNormalize());
}

/// <summary>A field that stops seekers; the player passes through. Drawn by the room's SeekerBarrierRenderer.</summary>
[Tracked]
public class SeekerBarrier : Solid {
    public SeekerBarrier(EntityData data, Vector2 offset) : base(data.Position + offset, data.Width, data.Height, false) {
        Collidable = false;
    }

    public override void Added(Scene scene) {
        base.Added(scene);
        SeekerBarrierRenderer renderer = scene.Entities.FindFirst<SeekerBarrierRenderer>()
            ?? scene.Entities.ToAdd.OfType<SeekerBarrierRenderer>().FirstOrDefault();
        if (renderer == null) scene.Add(renderer = new SeekerBarrierRenderer());
        renderer.Track(this);
    }

    public override void Removed(Scene scene) {
        scene.Entities.FindFirst<SeekerBarrierRenderer>()?.Untrack(this);
        base.Removed(scene);
    }
}

/// <summary>Draws every seeker barrier of the scene as one shape, its outline made of edges.</summary>
public class SeekerBarrierRenderer : Entity {
    public class Edge {
        public SeekerBarrier Parent;
        public Vector2 A;
        public Vector2 B;
        public float Length;

        public Edge(SeekerBarrier parent, Vector2 a, Vector2 b) {
            Parent = parent;
            A = a;
            B = b;
            Length = (b - a).Length();
        }
    }

    public List<SeekerBarrier> list = new();
    private List<Edge> edges = new();

    public SeekerBarrierRenderer() {
        Tag = Tags.Global | Tags.TransitionUpdate;
        Depth = 0;
        Add(new CustomBloom(() => { }));
    }

    public void Track(SeekerBarrier block) {
        if (list.Contains(block)) return;
        list.Add(block);
        UpdateEdges();
    }

    public void Untrack(SeekerBarrier block) {
        if (list.Remove(block)) UpdateEdges();
    }

    /// <summary>Each barrier's four sides, as edges relative to the barrier.</summary>
    private void UpdateEdges() {
        // Here every side of every barrier is kept, even where two barriers touch or overlap; the
        // game's renderer keeps only the edges that don't border another barrier, so touching
        // barriers show a single outline.
        edges.Clear();
        foreach (SeekerBarrier b in list) {
            Vector2 tl = Vector2.Zero, tr = new(b.Width, 0f), bl = new(0f, b.Height), br = new(b.Width, b.Height);
            edges.Add(new Edge(b, tl, tr));
            edges.Add(new Edge(b, tr, br));
            edges.Add(new Edge(b, br, bl));
            edges.Add(new Edge(b, bl, tl));
        }
    }
}

/// <summary>The angry ghost hotel owner: chases the player; touching kills, landing on top bounces.</summary>
public class AngryOshiro : Entity {
    public PlayerCollider bounceCollider;
    public bool fromCutscene;

    public AngryOshiro(Vector2 position, bool fromCutscene) : base(position) {
        this.fromCutscene = fromCutscene;
        Collider = new Circle(14f);
        Add(bounceCollider = new PlayerCollider(OnPlayerBounce, new Hitbox(28f, 6f, -14f, -14f)));
        Add(new PlayerCollider(OnPlayer));
    }

    public AngryOshiro(EntityData data, Vector2 offset) : this(data.Position + offset, false) { }

    /// <summary>
    /// Only a vertical chase is kept, toward the player's height at 60 px/s, and fromCutscene goes
    /// unused; the game's Oshiro also charges across the room in horizontal attack passes.
    /// </summary>
    public override void Update() {
        base.Update();
        if (Scene.Tracker.GetEntity<Player>() is Player player)
            Position = Calc.Approach(Position, new Vector2(Position.X, player.CenterY), 60f * Engine.DeltaTime);
    }

    /// <summary>Touching it kills, unless the player was just bounced up off its head.</summary>
    public void OnPlayer(Player player) {
        if (player.Speed.Y < 0f && player.Bottom <= CenterY) return;
        player.Die((player.Center - Center).SafeNormalize(Vector2.UnitX));
    }

    public void OnPlayerBounce(Player player) {
        if (player.Bottom > CenterY) return;
        player.Speed.Y = -200f;
        player.RefillDash();
        player.RefillStamina();
    }
}

/// <summary>The dark reflection's boost: carries the player to its next node; at the last one it leaves.</summary>
public class BadelineBoost : Entity {
    public static ParticleType P_Move = new() { Color = Calc.HexToColor("f78ae7"), LifeMin = 0.4f, LifeMax = 0.6f };
    public Vector2[] nodes;
    public int nodeIndex;
    public bool travelling;
    public Player holding;
    public Sprite sprite;
    public Image stretch;
    public SoundSource relocateSfx;

    public BadelineBoost(Vector2[] nodes, bool lockCamera) : base(nodes[0]) {
        this.nodes = nodes;
        Depth = -1000000;
        Collider = new Circle(16f);
        Add(new PlayerCollider(OnPlayer));
        Add(sprite = GFX.SpriteBank.Create("badelineBoost"));
        Add(stretch = new Image(GFX.Game["objects/badelineboost/stretch"]));
        stretch.Visible = false;
        stretch.CenterOrigin();
        Add(relocateSfx = new SoundSource());
    }

    public BadelineBoost(EntityData data, Vector2 offset) : this(data.NodesWithPosition(offset), data.Bool("lockCamera", true)) { }

    public void OnPlayer(Player player) => Add(new Coroutine(BoostRoutine(player)));

    private IEnumerator BoostRoutine(Player player) {
        holding = player;
        travelling = true;
        nodeIndex++;
        Collidable = false;
        player.Speed = Vector2.Zero;
        player.Position = Position;
        yield return 0.2f;
        holding = null;
        player.Speed = new Vector2(0f, -330f);
        player.RefillDash();
        if (nodeIndex >= nodes.Length) {
            Finish();
            RemoveSelf();
            yield break;
        }
        Vector2 from = Position, to = nodes[nodeIndex];
        for (float p = 0f; p < 1f; p += Engine.DeltaTime / Math.Max(0.1f, Vector2.Distance(from, to) / 320f)) {
            Position = Vector2.Lerp(from, to, Ease.SineInOut(p));
            yield return null;
        }
        Position = to;
        travelling = false;
        Collidable = true;
    }

    /// <summary>Ends a throw; a booster with nodes left stays to be used again from the next one.</summary>
    public void Finish() {
        travelling = false;
    }
}

/// <summary>A feather: touching it refills the player and flings them along their aim; it grows back unless singleUse.</summary>
public class FlyFeather : Entity {
    public const float RespawnTime = 3f;
    public static ParticleType P_Collect = new() { Color = Calc.HexToColor("ffd65c"), LifeMin = 0.6f, LifeMax = 1f };
    public static ParticleType P_Boost = new() { Color = Calc.HexToColor("ffd65c"), LifeMin = 0.5f, LifeMax = 0.8f };
    public static ParticleType P_Flying = new() { Color = Calc.HexToColor("ffd65c"), LifeMin = 0.3f, LifeMax = 0.6f };
    public bool shielded;
    public bool singleUse;
    public float respawnTimer;
    public Level level;
    public Sprite sprite;
    public Image outline;
    public Wiggler wiggler;
    public Wiggler moveWiggle;
    public Wiggler shieldRadiusWiggle;
    public Vector2 moveWiggleDir;

    public FlyFeather(EntityData data, Vector2 offset) : this(data.Position + offset, data.Bool("shielded"), data.Bool("singleUse")) { }

    public FlyFeather(Vector2 position, bool shielded, bool singleUse) : base(position) {
        this.shielded = shielded;
        this.singleUse = singleUse;
        Collider = new Hitbox(20f, 20f, -10f, -10f);
        Add(new PlayerCollider(OnPlayer));
        Add(sprite = GFX.SpriteBank.Create("flyFeather"));
        Add(outline = new Image(GFX.Game["objects/flyFeather/outline"]));
        outline.CenterOrigin();
        outline.Visible = false;
        Add(wiggler = Wiggler.Create(0.5f, 4f, v => sprite.Scale = Vector2.One * (1f + v * 0.2f)));
        Add(moveWiggle = Wiggler.Create(0.8f, 2f));
        Add(shieldRadiusWiggle = Wiggler.Create(0.5f, 4f));
    }

    public override void Added(Scene scene) {
        base.Added(scene);
        level = scene as Level;
    }

    public override void Update() {
        base.Update();
        if (respawnTimer > 0f && (respawnTimer -= Engine.DeltaTime) <= 0f) {
            Collidable = true;
            sprite.Visible = true;
            outline.Visible = false;
            wiggler.Start();
        }
    }

    /// <summary>
    /// A collected feather only refills the player and flings them along lastAim at 190 px/s; the
    /// game's feather puts the player into its flying state, and a shielded one bounces the player
    /// off with a point bounce instead of the fixed 200 px/s push here.
    /// </summary>
    public void OnPlayer(Player player) {
        if (shielded && !player.DashAttacking) {
            moveWiggle.Start();
            shieldRadiusWiggle.Start();
            moveWiggleDir = (Center - player.Center).SafeNormalize(Vector2.UnitY);
            player.Speed = (player.Center - Center).SafeNormalize(Vector2.UnitY) * 200f;
            return;
        }
        player.RefillDash();
        player.RefillStamina();
        player.Speed = player.lastAim * 190f;
        Collidable = false;
        sprite.Visible = false;
        if (singleUse) RemoveSelf();
        else {
            outline.Visible = true;
            respawnTimer = RespawnTime;
        }
    }
}

/// <summary>A campfire with a light and a glow; its mode changes how it looks.</summary>
[Tracked]
public class Bonfire : Entity {
    public enum Mode { Unlit, Lit, Smoking }
    public Mode mode;
    public BloomPoint bloom;
    public VertexLight light;
    public Sprite sprite;

    public Bonfire(Vector2 position, Mode mode) : base(position) {
        Add(sprite = GFX.SpriteBank.Create("campfire"));
        Add(bloom = new BloomPoint(new Vector2(0f, -6f), 1f, 32f));
        Add(light = new VertexLight(new Vector2(0f, -6f), Color.PaleVioletRed, 1f, 32, 64));
        Depth = -5;
        SetMode(mode);
    }

    public Bonfire(EntityData data, Vector2 offset) : this(data.Position + offset, data.Enum("mode", Mode.Unlit)) { }

    public void SetMode(Mode mode) {
        this.mode = mode;
        bool lit = mode == Mode.Lit;
        bloom.Visible = light.Visible = lit;
        bloom.Alpha = light.Alpha = lit ? 1f : 0f;
        sprite.Play(mode == Mode.Lit ? "burn" : mode == Mode.Smoking ? "smoking" : "idle");
    }
}

/// <summary>A bird; some show a tutorial bubble, and all fly off when startled.</summary>
public class BirdNPC : Actor {
    public enum Modes { ClimbingTutorial, DashingTutorial, DreamJumpTutorial, SuperWallJumpTutorial, HyperJumpTutorial, FlyAway, None, Sleeping, MoveToNodes, WaitForLightningOff }
    public Modes mode;
    public Facings Facing = Facings.Left;
    public Sprite Sprite;
    public Coroutine tutorialRoutine;
    public BirdTutorialGui gui;
    public Vector2[] nodes;
    public bool flyingAway;

    /// <summary>
    /// Mode and nodes are stored but drive nothing here; in the game, each mode runs its own
    /// routine, such as a tutorial or flying between nodes.
    /// </summary>
    public BirdNPC(Vector2 position, Modes mode) : base(position) {
        this.mode = mode;
        Add(Sprite = GFX.SpriteBank.Create("bird"));
        Sprite.Play("idle");
        Collider = new Hitbox(8f, 8f, -4f, -8f);
        Depth = -1000000;
    }

    public BirdNPC(EntityData data, Vector2 offset) : this(data.Position + offset, data.Enum("mode", Modes.None)) {
        nodes = data.NodesOffset(offset);
        Facing = data.Bool("faceLeft", true) ? Facings.Left : Facings.Right;
    }

    public override void Update() {
        base.Update();
        Sprite.Scale.X = (int)Facing;
    }

    /// <summary>
    /// caw is ignored; in the game, the bird first plays its caw animation and sound when it is
    /// set.
    /// </summary>
    public IEnumerator ShowTutorial(BirdTutorialGui gui, bool caw = false) {
        this.gui = gui;
        gui.Open = true;
        Scene.Add(gui);
        while (gui.Scale < 1f) yield return null;
    }

    public IEnumerator HideTutorial() {
        if (gui == null) yield break;
        gui.Open = false;
        while (gui.Scale > 0f) yield return null;
        Scene.Remove(gui);
        gui = null;
    }

    public IEnumerator StartleAndFlyAway() {
        Depth = -1000000;
        flyingAway = true;
        yield return HideTutorial();
        Sprite.Play("fly");
        Vector2 speed = new(Calc.Random.Range(-32f, 32f), -120f);
        while (Y > SceneAs<Level>().Bounds.Top - 32) {
            Position += speed * Engine.DeltaTime;
            yield return null;
        }
        RemoveSelf();
    }
}

/// <summary>A non-player character: a sprite at a position that cutscenes move around.</summary>
public class NPC : Entity {
    public Sprite Sprite;

    public NPC(Vector2 position) : base(position) => Depth = 1000;
}

/// <summary>An area the lookout view cannot enter.</summary>
[Tracked]
public class LookoutBlocker : Entity {
    public LookoutBlocker(EntityData data, Vector2 offset) : base(data.Position + offset) {
        Collider = new Hitbox(data.Width, data.Height);
        Visible = false;
    }
}

/// <summary>Shifts the level camera by its offset while the player is inside.</summary>
public class CameraOffsetTrigger : Trigger {
    public Vector2 CameraOffset;

    public CameraOffsetTrigger(EntityData data, Vector2 offset) : base(data, offset) =>
        CameraOffset = new Vector2(data.Float("cameraX") * 48f, data.Float("cameraY") * 32f);

    public override void OnEnter(Player player) {
        base.OnEnter(player);
        if (Scene is Level level) level.CameraOffset = CameraOffset;
    }
}

/// <summary>Starts the custom event registered under its `event` attribute when the player enters.</summary>
public class EventTrigger : Trigger {
    public string Event;
    public bool triggered;

    public EventTrigger(EntityData data, Vector2 offset) : base(data, offset) => Event = data.Attr("event", "");

    /// <summary>
    /// Only events registered with the loader run here; the game's trigger also has built-in events
    /// that it picks by name.
    /// </summary>
    public override void OnEnter(Player player) {
        base.OnEnter(player);
        if (triggered) return;
        triggered = true;
        if (Everest.Loader.Events.TryGetValue(Event, out Type type)) {
            Entity created = (Entity)Activator.CreateInstance(type, this, player, Event);
            Scene.Add(created);
        } else {
            Logger.Log(LogLevel.Warn, "EventTrigger", "No event registered as " + Event);
        }
    }
}

/// <summary>A block of ice that kills the player on touch and carries a solid.</summary>
public class IceBlock : Entity {
    public static ParticleType P_Deactivate = new() { Color = Calc.HexToColor("6cd6eb"), LifeMin = 0.4f, LifeMax = 0.8f };
    public Solid solid;

    public IceBlock(EntityData data, Vector2 offset) : base(data.Position + offset) {
        Collider = new Hitbox(data.Width, data.Height);
        Add(new PlayerCollider(OnPlayer));
        solid = new Solid(Position + new Vector2(2f, 3f), data.Width - 4, data.Height - 5, false);
        Depth = -8500;
    }

    public override void Added(Scene scene) {
        base.Added(scene);
        scene.Add(solid);
    }

    public override void Removed(Scene scene) {
        scene.Remove(solid);
        base.Removed(scene);
    }

    private void OnPlayer(Player player) => player.Die((player.Center - Center).SafeNormalize());
}

/// <summary>A key: touching it makes it follow the player; a lock block uses it up.</summary>
public class Key : Entity {
    public static ParticleType P_Collect = new() { Color = Calc.HexToColor("e2d926"), LifeMin = 0.6f, LifeMax = 1f };
    public EntityID ID;
    public Follower follower;
    public Vector2[] nodes;
    public Wiggler wiggler;
    public Sprite sprite;
    public bool IsUsed;
    public bool StartedUsing;

    public Key(Vector2 position, EntityID id, Vector2[] nodes) : base(position) {
        ID = id;
        this.nodes = nodes;
        Collider = new Hitbox(12f, 12f, -6f, -6f);
        Add(follower = new Follower(id));
        Add(new PlayerCollider(OnPlayer));
        Add(sprite = GFX.SpriteBank.Create("key"));
        Add(wiggler = Wiggler.Create(0.4f, 4f, v => sprite.Scale = Vector2.One * (1f + v * 0.35f)));
        Depth = -1000000;
    }

    public Key(EntityData data, Vector2 offset, EntityID id) : this(data.Position + offset, id, data.NodesOffset(offset)) { }

    public void OnPlayer(Player player) {
        if (follower.Leader != null) return;
        player.Leader.GainFollower(follower);
        Collidable = false;
        if (SceneAs<Level>() is Level level) {
            level.Session.DoNotLoad.Add(ID);
            level.Session.Keys.Add(ID);
        }
        wiggler.Start();
        if (nodes != null && nodes.Length >= 2) Add(new Coroutine(NodeRoutine(player)));
    }

    /// <summary>Carries the key along its first two nodes before it follows the player.</summary>
    public IEnumerator NodeRoutine(Player player) {
        Vector2 start = Position;
        var curve = new SimpleCurve(start, nodes[1], nodes[0]);
        for (float p = 0f; p < 1f; p += Engine.DeltaTime) {
            Position = curve.GetPoint(Ease.CubeInOut(p));
            yield return null;
        }
        Position = nodes[1];
    }

    /// <summary>The key is spent: it leaves the session's keys and the follower chain.</summary>
    public void RegisterUsed() => On.Celeste.Key.RegisterUsedHooks.Invoke(this);
    public void orig_RegisterUsed() {
        IsUsed = true;
        follower.Leader?.LoseFollower(follower);
        if (SceneAs<Level>() is Level level) level.Session.Keys.Remove(ID);
    }
}

/// <summary>A locked block that opens with a key the player (or anyone) brings close.</summary>
public class LockBlock : Solid {
    public EntityID ID;
    public bool opening;

    public LockBlock(EntityData data, Vector2 offset, EntityID id) : base(data.Position + offset, 32f, 32f, false) {
        ID = id;
        Add(new PlayerCollider(OnPlayer, new Circle(60f, 16f, 16f)));
    }

    private void OnPlayer(Player player) {
        if (opening) return;
        foreach (Follower follower in player.Leader.Followers)
            if (follower.Entity is Key key && !key.StartedUsing) {
                key.StartedUsing = true;
                Add(new Coroutine(UnlockRoutine(follower)));
                break;
            }
    }

    public IEnumerator UnlockRoutine(Follower fol) {
        opening = true;
        Key key = fol.Entity as Key;
        Vector2 from = key.Position;
        for (float p = 0f; p < 1f; p += Engine.DeltaTime / 0.5f) {
            key.Position = Vector2.Lerp(from, Center, p);
            yield return null;
        }
        key.RegisterUsed();
        key.RemoveSelf();
        if (SceneAs<Level>() is Level level) level.Session.DoNotLoad.Add(ID);
        RemoveSelf();
    }
}

/// <summary>A strawberry: touching it makes it follow the player; it is collected on safe ground.</summary>
[Tracked(true)]
public class Strawberry : Entity {
    public static ParticleType P_Glow = new() { Color = Calc.HexToColor("ff8563"), LifeMin = 0.6f, LifeMax = 1f };
    public static ParticleType P_GhostGlow = new() { Color = Calc.HexToColor("8287ff"), LifeMin = 0.6f, LifeMax = 1f };
    public static ParticleType P_GoldGlow = new() { Color = Calc.HexToColor("fff155"), LifeMin = 0.6f, LifeMax = 1f };
    public static ParticleType P_MoonGlow = new() { Color = Calc.HexToColor("55c6ff"), LifeMin = 0.6f, LifeMax = 1f };
    public EntityID ID;
    public bool Golden;
    public bool Moon;
    public bool Winged;
    public bool isGhostBerry;
    public bool collected;
    public float collectTimer;
    public Sprite sprite;
    public Follower Follower { get; private set; }

    public Strawberry(EntityData data, Vector2 offset, EntityID gid) : base(data.Position + offset) {
        ID = gid;
        Golden = data.Name == "goldenBerry";
        Moon = data.Bool("moon");
        Winged = data.Bool("winged");
        Collider = new Hitbox(14f, 14f, -7f, -7f);
        Add(new PlayerCollider(OnPlayer));
        Add(Follower = new Follower(ID));
        Add(sprite = GFX.SpriteBank.Create(Golden ? "goldberry" : Moon ? "moonberry" : "strawberry"));
        Depth = -100;
    }

    /// <summary>
    /// Winged berries behave like plain ones here; in the game, a winged berry flies away when the
    /// player dashes before catching it, and berries in the follower chain are collected one at a
    /// time, starting with the first.
    /// </summary>
    public override void Update() {
        base.Update();
        if (collected || Follower.Leader?.Entity is not Player player) return;
        collectTimer = player.OnSafeGround && !player.Dead ? collectTimer + Engine.DeltaTime : 0f;
        if (collectTimer > 0.15f) OnCollect();
    }

    public void OnPlayer(Player player) {
        if (Follower.Leader != null || collected) return;
        player.Leader.GainFollower(Follower);
        Collidable = false;
        Depth = -1000000;
    }

    /// <summary>Collects the berry: the session remembers it and it leaves the scene.</summary>
    public void OnCollect() => On.Celeste.Strawberry.OnCollectHooks.Invoke(this);
    public void orig_OnCollect() {
        if (collected) return;
        collected = true;
        Follower.Leader?.LoseFollower(Follower);
        if (SceneAs<Level>() is Level level) {
            level.Session.DoNotLoad.Add(ID);
            level.Session.Strawberries.Add(ID);
        }
        RemoveSelf();
    }
}

/// <summary>Marks a custom entity as a strawberry the map counts (tracked) and whether it blocks normal collection.</summary>
[AttributeUsage(AttributeTargets.Class)]
public class RegisterStrawberryAttribute : Attribute {
    public bool isTracked;
    public bool blocksNormalCollection;

    public RegisterStrawberryAttribute(bool tracked, bool blocksCollection) {
        isTracked = tracked;
        blocksNormalCollection = blocksCollection;
    }
}

/// <summary>A bubble that refills the player's dash and sends them off in a dash.</summary>
public class Booster : Entity {
    public static ParticleType P_Burst = new() { Color = Calc.HexToColor("2c956e"), LifeMin = 0.6f, LifeMax = 1f };
    public bool red;
    public float respawnTimer;

    public Booster(EntityData data, Vector2 offset) : base(data.Position + offset) {
        red = data.Bool("red");
        Collider = new Circle(10f, 0f, 2f);
        Add(new PlayerCollider(OnPlayer));
    }

    public override void Update() {
        base.Update();
        if (respawnTimer > 0f && (respawnTimer -= Engine.DeltaTime) <= 0f) Collidable = true;
    }

    /// <summary>
    /// red is read but unused, and the player is moved and switched into a dash at once; the game's
    /// booster first holds the player inside for a moment and then launches them, a red one in its
    /// own travelling dash state.
    /// </summary>
    private void OnPlayer(Player player) {
        player.Position = Center;
        player.Dashes = player.MaxDashes;
        player.RefillStamina();
        player.StateMachine.State = Player.StDash;
        Collidable = false;
        respawnTimer = 1f;
    }
}

/// <summary>A body of water.</summary>
[Tracked]
public class Water : Entity {
    public bool TopSurface;
    public bool BottomSurface;

    public Water(Vector2 position, bool topSurface, bool bottomSurface, float width, float height) : base(position) {
        TopSurface = topSurface;
        BottomSurface = bottomSurface;
        Collider = new Hitbox(width, height);
        Depth = -9999;
    }

    public Water(EntityData data, Vector2 offset) : this(data.Position + offset, true, data.Bool("hasBottom"), data.Width, data.Height) { }
}

/// <summary>Blows the level's wind in a pattern.</summary>
public class WindController : Entity {
    public enum Patterns { None, Left, Right, LeftStrong, RightStrong, LeftOnOff, RightOnOff, LeftOnOffFast, RightOnOffFast, Alternating, LeftGemsOnly, RightCrazy, Down, Up, Space }
    public Patterns pattern;
    public Vector2 targetSpeed;

    public WindController(Patterns pattern) {
        Tag = Tags.TransitionUpdate;
        SetPattern(pattern);
    }

    public void SetPattern(Patterns pattern) {
        this.pattern = pattern;
        // On-off and alternating patterns blow steadily here; in the game, they switch the wind on
        // and off, or from side to side, on a timer.
        targetSpeed = pattern switch {
            Patterns.Left or Patterns.LeftOnOff or Patterns.LeftOnOffFast or Patterns.LeftGemsOnly => new Vector2(-400f, 0f),
            Patterns.Right or Patterns.RightOnOff or Patterns.RightOnOffFast => new Vector2(400f, 0f),
            Patterns.LeftStrong => new Vector2(-800f, 0f),
            Patterns.RightStrong or Patterns.RightCrazy => new Vector2(800f, 0f),
            Patterns.Down => new Vector2(0f, 300f),
            Patterns.Up or Patterns.Space => new Vector2(0f, -400f),
            _ => Vector2.Zero,
        };
    }

    /// <summary>The level's wind approaches the pattern's and pushes the player (a tenth of it, in px/s).</summary>
    public override void Update() {
        base.Update();
        if (Scene is not Level level) return;
        level.Wind = Calc.Approach(level.Wind, targetSpeed, 1000f * Engine.DeltaTime);
        if (level.Wind != Vector2.Zero) level.Tracker.GetEntity<Player>()?.WindMove(level.Wind * 0.1f * Engine.DeltaTime);
    }
}

/// <summary>A named position for cutscenes (map name `cutsceneNode`, attribute `nodeName`).</summary>
public class CutsceneNode : Entity {
    public string Name;

    public CutsceneNode(EntityData data, Vector2 offset) : base(data.Position + offset) => Name = data.Attr("nodeName");

    /// <summary>The current scene's node of that name, or null.</summary>
    public static CutsceneNode Find(string name) => Find(Engine.Scene as Level, name);
    public static CutsceneNode Find(Level level, string name) =>
        level?.Entities.OfType<CutsceneNode>().Concat(level.Entities.ToAdd.OfType<CutsceneNode>()).FirstOrDefault(n => n.Name == name);
}

/// <summary>A curve from Begin to End bent towards Control.</summary>
public struct SimpleCurve {
    public Vector2 Begin;
    public Vector2 End;
    public Vector2 Control;

    public SimpleCurve(Vector2 begin, Vector2 end, Vector2 control) {
        Begin = begin;
        End = end;
        Control = control;
    }

    public Vector2 GetPoint(float percent) {
        float inv = 1f - percent;
        return inv * inv * Begin + 2f * inv * percent * Control + percent * percent * End;
    }
}

/// <summary>Entities that carry only the particle types the project borrows.</summary>
public class BadelineOldsite : Entity {
    public static ParticleType P_Vanish = new() { Color = Color.Black, LifeMin = 0.4f, LifeMax = 0.8f };
}

public class TheoCrystal : Actor {
    public static ParticleType P_Impact = new() { Color = Calc.HexToColor("eeeeee"), LifeMin = 0.3f, LifeMax = 0.5f };
    public TheoCrystal(Vector2 position) : base(position) { }
}

public class LightningBreakerBox : Solid {
    public static ParticleType P_Sparks = new() { Color = Calc.HexToColor("fcf579"), LifeMin = 0.3f, LifeMax = 0.5f };
    public LightningBreakerBox(Vector2 position) : base(position, 32f, 32f, true) { }
}

public class DreamMirror : Entity {
    public static ParticleType P_Shatter = new() { Color = Calc.HexToColor("5b6ee1"), LifeMin = 0.5f, LifeMax = 1f };
}
