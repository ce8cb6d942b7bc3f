// Stand-in for the game's Level scene: loads a room of the map (tiles, player, entities, triggers) and updates it.
using System;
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
    public SolidTiles SolidTiles;
    public LevelData LevelData => Session.LevelData;

    public Level(Session session) => Session = session;

    public Rectangle Bounds => Session.LevelData.Bounds;
    public Vector2 LevelOffset => new(Bounds.Left, Bounds.Top);
    public bool FrozenOrPaused => Frozen || Paused;

    public override void Begin() {
        LoadLevel(Player.IntroTypes.Transition, true);
        base.Begin();
    }

    /// <summary>Builds the session's room: solid tiles, the player at its spawn, then the room's entities and triggers.</summary>
    public void LoadLevel(Player.IntroTypes playerIntro, bool isFromLoader = false) {
        LevelData data = Session.LevelData ?? throw new InvalidOperationException("The map has no room named " + Session.Level);
        Vector2 offset = LevelOffset;
        Add(SolidTiles = new SolidTiles(offset, data.Solids));

        Vector2 spawn = Session.RespawnPoint ?? (data.Spawns.Count > 0 ? data.Spawns[0] : offset + new Vector2(16, data.Bounds.Height - 16));
        Session.RespawnPoint = spawn;
        Add(new Player(spawn, PlayerSpriteMode.Madeline) { IntroType = playerIntro });

        foreach (EntityData entity in data.Entities.Concat(data.Triggers)) {
            if (entity.Name == "player" || Session.DoNotLoad.Contains(new EntityID(data.Name, entity.ID))) continue;
            if (EntityRegistry.TryCreate(this, data, offset, entity, out Entity created)) {
                if (created != null) Add(created);
            } else {
                Logger.Log(LogLevel.Warn, "LoadLevel", $"Failed loading entity {entity.Name}. Room: {data.Name} Position: {entity.Position}");
            }
        }
        Entities.UpdateLists();
        Camera.Position = CameraTarget(Tracker.GetEntity<Player>()?.Position ?? offset);
        Everest.Events.Level.LoadLevel(this, playerIntro, isFromLoader);
    }

    public Vector2 CameraTarget(Vector2 at) =>
        new(MathHelper.Clamp(at.X - 160f, Bounds.Left, Math.Max(Bounds.Left, Bounds.Right - 320)),
            MathHelper.Clamp(at.Y - 90f, Bounds.Top, Math.Max(Bounds.Top, Bounds.Bottom - 180)));

    public override void Update() {
        if (Paused || Frozen) {
            int tag = Paused ? Tags.PauseUpdate : Tags.FrozenUpdate;
            foreach (Entity e in Entities.ToArray())
                if (e.Active && e.TagCheck(tag)) e.Update();
            return;
        }
        base.Update();
        if (Tracker.GetEntity<Player>() is Player player && !InCutscene)
            Camera.Position = CameraTarget(player.Position);
    }

    public bool IsInBounds(Entity entity) =>
        entity.Right > Bounds.Left && entity.Left < Bounds.Right && entity.Bottom > Bounds.Top && entity.Top < Bounds.Bottom;
    public bool IsInBounds(Vector2 position) => Bounds.Contains((int)position.X, (int)position.Y);
    public bool InsideCamera(Vector2 position, float expand = 0f) =>
        position.X >= Camera.Left - expand && position.X < Camera.Right + expand && position.Y >= Camera.Top - expand && position.Y < Camera.Bottom + expand;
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

public enum PlayerSpriteMode { Madeline, MadelineNoBackpack, Badeline, MadelineSoH, Playback, Jump }
