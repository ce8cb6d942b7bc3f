// Stand-in for the game's debug map editor (Celeste.Editor): its rooms as templates, and loading the level at a room.
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Editor;

/// <summary>A room of the map as the editor shows it.</summary>
public class LevelTemplate {
    public string Name;
    public int X;
    public int Y;
    public int Width;
    public int Height;

    public LevelTemplate(LevelData data) {
        Name = data.Name;
        X = data.Bounds.X / 8;
        Y = data.Bounds.Y / 8;
        Width = data.Bounds.Width / 8;
        Height = data.Bounds.Height / 8;
    }

    public Rectangle Rect => new(X, Y, Width, Height);
}

/// <summary>The editor scene over a session's map; LoadLevel plays the level from a room.</summary>
public class MapEditor : Scene {
    public Session CurrentSession;
    public List<LevelTemplate> levels;

    public MapEditor(Session session) {
        CurrentSession = session;
        levels = session.MapData.Levels.Select(l => new LevelTemplate(l)).ToList();
    }

    public void LoadLevel(LevelTemplate level, Vector2 at) => On.Celeste.Editor.MapEditor.LoadLevelHooks.Invoke(this, level, at);
    public void orig_LoadLevel(LevelTemplate level, Vector2 at) {
        CurrentSession.Level = level.Name;
        CurrentSession.RespawnPoint = at;
        Engine.Scene = new Level(CurrentSession);
    }
}
