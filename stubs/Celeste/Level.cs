// Stand-in for the game's Level scene: loads a room of the map (tiles, player, entities, triggers), updates it, moves between rooms, pauses with its menu, and keeps the camera, cutscene, zoom, shake and flash state.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Celeste.Mod;
using Celeste.Mod.Registry;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste;

public class Level : Scene {
    public Session Session;
    public Camera Camera = new();
    public bool InCutscene;
    public bool Transitioning;
    public bool Frozen;
    public bool CanRetry = true;
    public bool TimerStopped;
    public bool SaveQuitDisabled;
    public bool PauseLock;
    public Vector2 Wind;
    public float Zoom = 1f;
    public float ZoomTarget = 1f;
    public Vector2 ZoomFocusPoint;
    public Vector2 CameraOffset;
    public SolidTiles SolidTiles;
    public ParticleSystem Particles;
    public ParticleSystem ParticlesBG;
    public ParticleSystem ParticlesFG;
    public ScreenWipe Wipe;
    public BackdropRenderer Background = new();
    public BackdropRenderer Foreground = new();
    public LightingRenderer Lighting = new();
    public DisplacementRenderer Displacement = new();
    public HiresSnow HiresSnow;
    public TextMenu PauseMenu;
    public PlayerDeadBody RetryPlayerCorpse;
    public bool Completed;
    public bool SkippingCutscene;
    public Action<Level> onCutsceneSkip;
    public bool onCutsceneSkipFadeIn;
    public bool onCutsceneSkipResetZoom = true;
    public bool endingChapterAfterCutscene;
    public Vector2 ShakeVector;
    public float shakeTimer;
    public Vector2 shakeDirection;
    public float flash;
    public Color flashColor = Color.White;
    public bool flashDrawPlayer;
    public string lastColorGrade = "none";
    public string colorGradeTo = "none";
    public LevelData LevelData => Session.LevelData;

    public Level(Session session) {
        Session = session;
        ZoomFocusPoint = new Vector2(160f, 90f);
        Add(ParticlesBG = new ParticleSystem(10000, 500) { Tag = Tags.Global });
        Add(Particles = new ParticleSystem(-8000, 500) { Tag = Tags.Global });
        Add(ParticlesFG = new ParticleSystem(-50000, 500) { Tag = Tags.Global });
        foreach (BinaryPacker.Element element in session.MapData.BackgroundsData)
            if (Everest.Loader.CreateBackdrop(element) is Backdrop backdrop) Background.Backdrops.Add(Tagged(backdrop, element));
        foreach (BinaryPacker.Element element in session.MapData.ForegroundsData)
            if (Everest.Loader.CreateBackdrop(element) is Backdrop backdrop) Foreground.Backdrops.Add(Tagged(backdrop, element));
    }

    /// <summary>A styleground's `tag` attribute (comma-separated) gives its Tags.</summary>
    private static Backdrop Tagged(Backdrop backdrop, BinaryPacker.Element element) {
        foreach (string tag in element.Attr("tag").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            backdrop.Tags.Add(tag);
        return backdrop;
    }

    public bool CanPause => !Paused && !Transitioning && !PauseLock && RetryPlayerCorpse == null && !Completed;

    public bool InSpace => LevelData?.Space ?? false;

    public Rectangle Bounds => Session.LevelData.Bounds;
    public Vector2 LevelOffset => new(Bounds.Left, Bounds.Top);
    public bool FrozenOrPaused => Frozen || Paused;

    public override void Begin() {
        LoadLevel(Player.IntroTypes.Transition, true);
        base.Begin();
    }

    public override void End() {
        base.End();
        Background.Ended(this);
        Foreground.Ended(this);
    }

    /// <summary>
    /// Builds the session's room: solid tiles, the player at its spawn, then the room's entities and triggers; entering the
    /// level or respawning wipes the screen in.
    /// </summary>
    public void LoadLevel(Player.IntroTypes playerIntro, bool isFromLoader = false) {
        LevelData data = Session.LevelData ?? throw new InvalidOperationException("The map has no room named " + Session.Level);
        Vector2 offset = LevelOffset;
        Add(SolidTiles = new SolidTiles(offset, data.Solids));

        Vector2 spawn = Session.RespawnPoint ?? (data.Spawns.Count > 0 ? data.Spawns[0] : offset + new Vector2(16, data.Bounds.Height - 16));
        Session.RespawnPoint = spawn;
        // The room's entities are made before the player, so what they set up at load reaches the player.
        var loaded = new List<Entity>();
        foreach (EntityData entity in data.Entities.Concat(data.Triggers)) {
            if (entity.Name == "player" || Session.DoNotLoad.Contains(new EntityID(data.Name, entity.ID))) continue;
            if (EntityRegistry.TryCreate(this, data, offset, entity, out Entity created)) {
                if (created != null) loaded.Add(created);
            } else {
                Logger.Log(LogLevel.Warn, "LoadLevel", $"Failed loading entity {entity.Name}. Room: {data.Name} Position: {entity.Position}");
            }
        }
        if (Tracker.GetEntity<Player>() == null && !Entities.ToAdd.OfType<Player>().Any())
            Add(new Player(spawn, PlayerSpriteMode.Madeline) { IntroType = playerIntro });
        foreach (Entity created in loaded) Add(created);
        if (isFromLoader || playerIntro != Player.IntroTypes.Transition) new FadeWipe(this, true);
        if (!string.IsNullOrEmpty(data.Music)) Audio.SetMusic(data.Music);
        Entities.UpdateLists();
        Camera.Position = CameraTarget(Tracker.GetEntity<Player>()?.Position ?? offset);
        Everest.Events.Level.LoadLevel(this, playerIntro, isFromLoader);
    }

    public Vector2 CameraTarget(Vector2 at) =>
        new(MathHelper.Clamp(at.X - 160f + CameraOffset.X, Bounds.Left, Math.Max(Bounds.Left, Bounds.Right - 320)),
            MathHelper.Clamp(at.Y - 90f + CameraOffset.Y, Bounds.Top, Math.Max(Bounds.Top, Bounds.Bottom - 180)));

    public override void Update() {
        if (!Paused && CanPause && Input.Pause.Pressed) {
            Input.Pause.ConsumePress();
            Pause();
        }
        if (Paused || Frozen) {
            Entities.UpdateLists();
            int tag = Paused ? Tags.PauseUpdate : Tags.FrozenUpdate;
            foreach (Entity e in Entities.ToArray())
                if (e.Active && e.TagCheck(tag)) e.Update();
            return;
        }
        base.Update();
        if (!TimerStopped && !Completed) Session.Time += Engine.RawDeltaTime;
        Background.Update(this);
        Foreground.Update(this);
        Displacement.Update(this);
        if (Tracker.GetEntity<Player>() is Player player) {
            if (!Transitioning && !player.Dead && !Bounds.Contains((int)player.Center.X, (int)player.Center.Y)
                && Session.MapData.GetAt(player.Center) is LevelData next && next != LevelData)
                TransitionTo(player, next);
            if (!InCutscene || player.ForceCameraUpdate) Camera.Position = CameraTarget(player.Position);
        }
        if (shakeTimer > 0f) {
            shakeTimer -= Engine.DeltaTime;
            ShakeVector = shakeDirection == Vector2.Zero
                ? new Vector2(Calc.Random.Next(3) - 1, Calc.Random.Next(3) - 1)
                : shakeDirection * (OnInterval(0.04f) ? 1 : -1);
        } else ShakeVector = Vector2.Zero;
        if (flash > 0f) flash = Calc.Approach(flash, 0f, Engine.DeltaTime * 3f);
    }

    /// <summary>
    /// The player walked into the next room: TransitionListeners hear OnOutBegin, the old room's entities go (the
    /// player, global and persistent ones stay), the new room loads, the listeners hear OnInBegin.
    /// </summary>
    public void TransitionTo(Player player, LevelData next) {
        Transitioning = true;
        foreach (TransitionListener listener in Tracker.GetComponents<TransitionListener>().Cast<TransitionListener>().ToList())
            listener.OnOutBegin?.Invoke();
        UnloadEntities(RoomEntities(player, true));
        Session.Level = next.Name;
        Session.RespawnPoint = next.Spawns.Count > 0 ? next.Spawns.OrderBy(s => (s - player.Position).LengthSquared()).First() : null;
        Session.DeathsInCurrentLevel = 0;
        LoadLevel(Player.IntroTypes.Transition);
        foreach (TransitionListener listener in Tracker.GetComponents<TransitionListener>().Cast<TransitionListener>().ToList())
            listener.OnInBegin?.Invoke();
        Transitioning = false;
    }

    /// <summary>The entities that belong to the room: all but the global ones (and the persistent ones, and keep).</summary>
    private List<Entity> RoomEntities(Entity keep, bool keepPersistent) =>
        Entities.Concat(Entities.ToAdd).Where(e => e != keep && e != HelperEntity && !e.TagCheck(Tags.Global)
            && !(keepPersistent && e.TagCheck(Tags.Persistent))).ToList();

    /// <summary>Reloads the room after a death: every entity but the global ones goes, the room loads again at the respawn point.</summary>
    public void Reload() {
        if (Completed) return;
        UnloadEntities(RoomEntities(null, false));
        RetryPlayerCorpse = null;
        InCutscene = SkippingCutscene = false;
        onCutsceneSkip = null;
        ResetZoom();
        LoadLevel(Player.IntroTypes.Respawn);
    }

    /// <summary>Moves the player to another room of the map: the room's entities go, the new room loads, the player stands at its spawn.</summary>
    public void TeleportTo(Player player, string nextLevel, Player.IntroTypes introType, Vector2? nearestSpawn = null) {
        LevelData data = Session.MapData.Get(nextLevel) ?? throw new InvalidOperationException("The map has no room named " + nextLevel);
        Session.Level = nextLevel;
        Session.RespawnPoint = nearestSpawn.HasValue && data.Spawns.Count > 0
            ? data.Spawns.OrderBy(s => (s - nearestSpawn.Value).LengthSquared()).First()
            : null;
        Session.DeathsInCurrentLevel = 0;
        UnloadEntities(RoomEntities(player, true));
        LoadLevel(introType);
        if (player != null && player.Scene == this) {
            player.Position = Session.RespawnPoint ?? player.Position;
            player.Speed = Vector2.Zero;
            player.IntroType = introType;
        }
    }

    public void UnloadEntities(List<Entity> entities) => On.Celeste.Level.UnloadEntitiesHooks.Invoke(this, entities);
    public void orig_UnloadEntities(List<Entity> entities) {
        foreach (Entity entity in entities) Remove(entity);
        Entities.UpdateLists();
    }

    /// <summary>Shakes the camera in every direction for a while.</summary>
    public void Shake(float time = 0.3f) {
        shakeDirection = Vector2.Zero;
        shakeTimer = Math.Max(shakeTimer, time);
    }

    /// <summary>Shakes the camera back and forth along dir.</summary>
    public void DirectionalShake(Vector2 dir, float time = 0.3f) {
        shakeDirection = dir.SafeNormalize();
        shakeTimer = Math.Max(shakeTimer, time);
    }

    /// <summary>A full-screen flash of the colour that fades out.</summary>
    public void Flash(Color color, bool drawPlayerOver = false) {
        flash = 1f;
        flashColor = color;
        flashDrawPlayer = drawPlayerOver;
    }

    /// <summary>Switches the colour grade at once.</summary>
    public void SnapColorGrade(string next) => lastColorGrade = colorGradeTo = next;

    /// <summary>Zooms the camera to zoom around a screen point over duration seconds.</summary>
    public IEnumerator ZoomTo(Vector2 screenSpaceFocusPoint, float zoom, float duration) {
        ZoomFocusPoint = screenSpaceFocusPoint;
        ZoomTarget = zoom;
        float from = Zoom;
        for (float t = 0f; t < 1f; t += Engine.DeltaTime / duration) {
            Zoom = MathHelper.Lerp(from, zoom, Ease.SineInOut(t));
            yield return null;
        }
        Zoom = zoom;
    }

    public IEnumerator ZoomBack(float duration) => ZoomTo(ZoomFocusPoint, 1f, duration);

    public void ZoomSnap(Vector2 screenSpaceFocusPoint, float zoom) {
        ZoomFocusPoint = screenSpaceFocusPoint;
        Zoom = ZoomTarget = zoom;
    }

    public void ResetZoom() {
        Zoom = ZoomTarget = 1f;
        ZoomFocusPoint = new Vector2(160f, 90f);
    }

    /// <summary>Marks a cutscene running; onSkip is what skipping it does.</summary>
    public void StartCutscene(Action<Level> onSkip, bool fadeInOnSkip = true, bool endingChapterAfterCutscene = false, bool resetZoomOnSkip = true) {
        InCutscene = true;
        SkippingCutscene = false;
        onCutsceneSkip = onSkip;
        onCutsceneSkipFadeIn = fadeInOnSkip;
        onCutsceneSkipResetZoom = resetZoomOnSkip;
        this.endingChapterAfterCutscene = endingChapterAfterCutscene;
    }

    public void EndCutscene() {
        InCutscene = false;
        SkippingCutscene = false;
        onCutsceneSkip = null;
    }

    /// <summary>Ends the cutscene without its skip action.</summary>
    public void CancelCutscene() => EndCutscene();

    /// <summary>Skips the running cutscene: closes its open dialog, runs its skip action, then ends it.</summary>
    public void SkipCutscene() {
        if (!InCutscene) return;
        SkippingCutscene = true;
        Entities.Remove(Entities.Concat(Entities.ToAdd).OfType<Textbox>());
        onCutsceneSkip?.Invoke(this);
        if (onCutsceneSkipResetZoom) ResetZoom();
        EndCutscene();
    }

    /// <summary>Records the chapter as complete (the timer stops).</summary>
    public void RegisterAreaComplete() {
        if (Completed) return;
        Completed = true;
        TimerStopped = true;
    }

    /// <summary>Completes the chapter and leaves the level.</summary>
    public void CompleteArea(bool spotlightWipe = true, bool skipScreenWipe = false, bool skipCompleteScreen = false) {
        RegisterAreaComplete();
        Exit(LevelExit.Mode.Completed);
    }

    /// <summary>Leaves the level the given way: raises the loader's exit event and switches to the exit scene.</summary>
    public void Exit(LevelExit.Mode mode) {
        var exit = new LevelExit(mode, Session);
        Everest.Events.Level.Exit(this, exit, mode, Session, HiresSnow);
        Engine.Scene = exit;
    }

    /// <summary>
    /// Pauses and opens the pause menu (resume, skip cutscene, retry, save and quit); the loader's
    /// OnCreatePauseMenuButtons event adds its buttons before the menu shows.
    /// </summary>
    public void Pause(int startIndex = 0, bool minimal = false, bool quickReset = false) {
        if (Paused) return;
        Paused = true;
        var menu = PauseMenu = new TextMenu();
        void Close() {
            menu.RemoveSelf();
            if (PauseMenu == menu) PauseMenu = null;
            Paused = false;
        }
        if (!minimal) menu.Add(new TextMenu.Header(Dialog.Clean("menu_pause_title")));
        menu.Add(new TextMenu.Button(Dialog.Clean("menu_pause_resume")).Pressed(Close));
        if (InCutscene && !SkippingCutscene)
            menu.Add(new TextMenu.Button(Dialog.Clean("menu_pause_skip_cutscene")).Pressed(() => { Close(); SkipCutscene(); }));
        if (CanRetry)
            menu.Add(new TextMenu.Button(Dialog.Clean("menu_pause_retry")).Pressed(() => { Close(); Tracker.GetEntity<Player>()?.Die(Vector2.Zero, true); }));
        if (!SaveQuitDisabled)
            menu.Add(new TextMenu.Button(Dialog.Clean("menu_pause_savequit")).Pressed(() => { Close(); Exit(LevelExit.Mode.SaveAndQuit); }));
        menu.OnESC = menu.OnCancel = menu.OnPause = Close;
        Everest.Events.Level.CreatePauseMenuButtons(this, menu, minimal);
        if (startIndex > 0) menu.Selection = Math.Min(startIndex, menu.Items.Count - 1);
        Add(menu);
    }

    public bool IsInBounds(Entity entity) =>
        entity.Right > Bounds.Left && entity.Left < Bounds.Right && entity.Bottom > Bounds.Top && entity.Top < Bounds.Bottom;
    public bool IsInBounds(Vector2 position) => Bounds.Contains((int)position.X, (int)position.Y);
    public bool IsInBounds(Vector2 position, float pad) =>
        position.X >= Bounds.Left - pad && position.X < Bounds.Right + pad && position.Y >= Bounds.Top - pad && position.Y < Bounds.Bottom + pad;
    public bool IsInCamera(Vector2 position, float expand) => InsideCamera(position, expand);
    public bool InsideCamera(Vector2 position, float expand = 0f) =>
        position.X >= Camera.Left - expand && position.X < Camera.Right + expand && position.Y >= Camera.Top - expand && position.Y < Camera.Bottom + expand;
}

/// <summary>Enters a level: the session's map, at its current room.</summary>
public static class LevelEnter {
    public static void Go(Session session, bool fromSaveData) => Engine.Scene = new LevelLoader(session);
}

/// <summary>The scene that builds a session's Level and, on its first update, switches to it.</summary>
public class LevelLoader : Scene {
    public Level Level;
    public Session session;

    public LevelLoader(Session session, Vector2? startPosition = null) {
        this.session = session;
        if (startPosition.HasValue) session.RespawnPoint = startPosition;
        Level = new Level(session);
    }

    public override void Update() {
        base.Update();
        if (Engine.Scene == this) Engine.Scene = Level;
    }
}

/// <summary>The room's solid tiles as one Grid of 8 px cells.</summary>
[Tracked]
public class SolidTiles : Solid {
    public Grid Grid;

    public SolidTiles(Vector2 position, string solids) : base(position, 0, 0, true) {
        string[] rows = (solids ?? "").Replace("\r", "").Split('\n').Select(r => r.Trim()).Where(r => r.Length > 0).ToArray();
        int columns = rows.Length == 0 ? 0 : rows.Max(r => r.Length);
        Grid = new Grid(columns, rows.Length, 8f, 8f);
        for (int y = 0; y < rows.Length; y++)
            for (int x = 0; x < rows[y].Length; x++)
                Grid[x, y] = rows[y][x] != '0' && rows[y][x] != ' ';
        Collider = Grid;
    }
}
