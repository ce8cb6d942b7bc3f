// Stand-in for the game's map data: EntityID, EntityData, LevelData, MapData (read from the host's map file).
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste;

public struct EntityID : IEquatable<EntityID> {
    public static readonly EntityID None = new("null", -1);
    public string Level;
    public int ID;

    public EntityID(string level, int entityID) {
        Level = level;
        ID = entityID;
    }

    public string Key => Level + ":" + ID;
    public bool Equals(EntityID other) => Level == other.Level && ID == other.ID;
    public override bool Equals(object obj) => obj is EntityID other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(Level, ID);
    public override string ToString() => Key;
    public static bool operator ==(EntityID a, EntityID b) => a.Equals(b);
    public static bool operator !=(EntityID a, EntityID b) => !a.Equals(b);
}

public class EntityData {
    public int ID;
    public string Name;
    public LevelData Level;
    public Vector2 Position;
    public Vector2 Origin;
    public int Width;
    public int Height;
    public Vector2[] Nodes = Array.Empty<Vector2>();
    public Dictionary<string, object> Values = new();

    public bool Has(string key) => Values != null && Values.ContainsKey(key);

    public string Attr(string key, string defaultValue = "") =>
        Values != null && Values.TryGetValue(key, out object v) ? v?.ToString() ?? defaultValue : defaultValue;

    /// <summary>
    /// Text that does not parse as a bool gives the default here, where the game's EntityData.Bool
    /// throws on it.
    /// </summary>
    public bool Bool(string key, bool defaultValue = false) =>
        Values != null && Values.TryGetValue(key, out object v) && bool.TryParse(v.ToString(), out bool b) ? b : defaultValue;

    public float Float(string key, float defaultValue = 0f) =>
        Values != null && Values.TryGetValue(key, out object v) && float.TryParse(v.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : defaultValue;

    public int Int(string key, int defaultValue = 0) {
        if (Values == null || !Values.TryGetValue(key, out object v)) return defaultValue;
        if (int.TryParse(v.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)) return i;
        return float.TryParse(v.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? (int)f : defaultValue;
    }

    public char Char(string key, char defaultValue = '\0') {
        string s = Attr(key, null);
        return string.IsNullOrEmpty(s) ? defaultValue : s[0];
    }

    public T Enum<T>(string key, T defaultValue = default) where T : struct =>
        Values != null && Values.TryGetValue(key, out object v) && System.Enum.TryParse(v.ToString(), true, out T e) ? e : defaultValue;

    public Color HexColor(string key, Color defaultValue = default) {
        string s = Attr(key, null);
        return s != null && s.TrimStart('#').Length == 6 ? Calc.HexToColor(s) : defaultValue;
    }

    public Vector2? FirstNodeNullable(Vector2? offset = null) =>
        Nodes == null || Nodes.Length == 0 ? null : Nodes[0] + (offset ?? Vector2.Zero);

    public Vector2[] NodesOffset(Vector2 offset) {
        var nodes = new Vector2[Nodes.Length];
        for (int i = 0; i < Nodes.Length; i++) nodes[i] = Nodes[i] + offset;
        return nodes;
    }

    public Vector2[] NodesWithPosition(Vector2 offset) {
        var nodes = new Vector2[Nodes.Length + 1];
        nodes[0] = Position + offset;
        for (int i = 0; i < Nodes.Length; i++) nodes[i + 1] = Nodes[i] + offset;
        return nodes;
    }
}

public class LevelData {
    public string Name;
    public Rectangle Bounds;
    public List<EntityData> Entities = new();
    public List<EntityData> Triggers = new();
    public List<Vector2> Spawns = new();
    /// <summary>Tile rows, one character per 8 px cell, '0' (or a space) empty.</summary>
    public string Solids = "";
    public string Bg = "";
    public bool Dark;
    public bool Space;
    public bool Underwater;
    public string Music = "";
    public Vector2 Position { get => new(Bounds.X, Bounds.Y); set { Bounds.X = (int)value.X; Bounds.Y = (int)value.Y; } }
    public Vector2? DefaultSpawn => Spawns.Count > 0 ? Spawns[0] : null;
    public Rectangle TileBounds => new(Bounds.X / 8, Bounds.Y / 8, Bounds.Width / 8, Bounds.Height / 8);
    public int TileWidth => Bounds.Width / 8;
    public int TileHeight => Bounds.Height / 8;

    public LevelData(string name) => Name = name;
}

public class MapData {
    public List<LevelData> Levels = new();
    public List<BinaryPacker.Element> BackgroundsData = new();
    public List<BinaryPacker.Element> ForegroundsData = new();
    public string Filename;
    public AreaData Data = new();
    public AreaKey Area;

    public LevelData Get(string levelName) => Levels.Find(l => l.Name == levelName);

    /// <summary>The bounds of all rooms, in 8 px tiles.</summary>
    public Rectangle TileBounds {
        get {
            Rectangle b = Bounds;
            return new Rectangle(b.X / 8, b.Y / 8, (int)Math.Ceiling(b.Width / 8f), (int)Math.Ceiling(b.Height / 8f));
        }
    }

    public LevelData GetAt(Vector2 at) => Levels.Find(l => l.Bounds.Contains((int)at.X, (int)at.Y));

    public Rectangle Bounds {
        get {
            if (Levels.Count == 0) return Rectangle.Empty;
            Rectangle r = Levels[0].Bounds;
            foreach (LevelData l in Levels) r = Rectangle.Union(r, l.Bounds);
            return r;
        }
    }
}

public struct AreaKey {
    public int ID;
    public AreaMode Mode;
    public string SID;
    public AreaKey(int id, AreaMode mode = AreaMode.Normal) { ID = id; Mode = mode; SID = ""; }
    public string GetSID() => SID;
}

public enum AreaMode { Normal, BSide, CSide }

/// <summary>A chapter: its SID and name, and the map the host loaded for it. Get finds a loaded one by SID.</summary>
public class AreaData {
    public static readonly List<AreaData> Areas = new();
    public string SID = "";
    public string Name = "";
    public int ID;
    public MapData Map;

    public static AreaData Get(string sid) => Areas.Find(a => a.SID == sid);
    public static AreaData Get(AreaKey area) => Get(area.SID);

    public static void Register(MapData map) {
        map.Data.Map = map;
        if (Areas.Contains(map.Data)) return;
        Areas.RemoveAll(a => a.SID == map.Data.SID);
        map.Data.ID = Areas.Count;
        Areas.Add(map.Data);
    }

    public AreaKey ToKey(AreaMode mode = AreaMode.Normal) => new(ID, mode) { SID = SID };
}

public static class BinaryPacker {
    /// <summary>A map file element: a name, attributes and children.</summary>
    public class Element {
        public string Package;
        public string Name;
        public Dictionary<string, object> Attributes = new();
        public List<Element> Children = new();

        public bool HasAttr(string name) => Attributes.ContainsKey(name);
        public string Attr(string name, string defaultValue = "") =>
            Attributes.TryGetValue(name, out object v) ? v?.ToString() ?? defaultValue : defaultValue;
        public bool AttrBool(string name, bool defaultValue = false) =>
            Attributes.TryGetValue(name, out object v) && bool.TryParse(v.ToString(), out bool b) ? b : defaultValue;
        public float AttrFloat(string name, float defaultValue = 0f) =>
            Attributes.TryGetValue(name, out object v) && float.TryParse(v.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : defaultValue;
        public int AttrInt(string name, int defaultValue = 0) =>
            Attributes.TryGetValue(name, out object v) && int.TryParse(v.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : defaultValue;
    }
}
