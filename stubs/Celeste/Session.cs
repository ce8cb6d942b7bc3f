// Stand-in for the game's Session (the current map and room, flags, counters and sliders) and SaveData (the assist options).
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Celeste;

/// <summary>
/// Holds the state of one play-through of a map: its area and map data, the current room, flags,
/// counters, sliders and collected entity IDs. Counters and sliders are looked up by key in their
/// lists. A missing key reads as zero, and setting one adds an entry for it.
/// </summary>
public class Session {
    public class Counter {
        public string Key;
        public int Value;
    }

    public class Slider {
        public string Key;
        public float Value;
    }

    public AreaKey Area;
    public MapData MapData;
    public string Level;
    public Vector2? RespawnPoint;
    public HashSet<string> Flags = new();
    public HashSet<string> LevelFlags = new();
    public List<Counter> Counters = new();
    public List<Slider> Sliders = new();
    public HashSet<EntityID> DoNotLoad = new();
    public HashSet<EntityID> Keys = new();
    public HashSet<EntityID> Strawberries = new();
    public int Deaths;
    public int DeathsInCurrentLevel;
    public bool Dreaming;
    public float Time;
    public PlayerInventory Inventory = PlayerInventory.Default;
    public AudioState Audio = new();
    public int Dashes = 1;
    public int DashesAtLevelStart = 1;

    public Session(MapData mapData) {
        MapData = mapData;
        Area = mapData.Area;
        AreaData.Register(mapData);
        Level = mapData.Levels.FirstOrDefault()?.Name;
    }

    /// <summary>A fresh session of a map the host has loaded (found by its SID).</summary>
    public Session(AreaKey area) : this(AreaData.Get(area.SID)?.Map ?? throw new ArgumentException("No map loaded for " + area.SID)) =>
        Area = area;

    /// <summary>Records the dash count the room was entered with.</summary>
    public void UpdateLevelStartDashes() => DashesAtLevelStart = Dashes;

    public LevelData LevelData => MapData.Get(Level);

    public bool GetFlag(string flag) => Flags.Contains(flag);

    public void SetFlag(string flag, bool setTo = true) {
        if (setTo) Flags.Add(flag);
        else Flags.Remove(flag);
    }

    public bool GetLevelFlag(string level) => LevelFlags.Contains(level);

    public int GetCounter(string counter) => Counters.FirstOrDefault(c => c.Key == counter)?.Value ?? 0;

    public void SetCounter(string counter, int value) {
        Counter c = Counters.FirstOrDefault(c => c.Key == counter);
        if (c == null) Counters.Add(c = new Counter { Key = counter });
        c.Value = value;
    }

    public void IncrementCounter(string counter) => SetCounter(counter, GetCounter(counter) + 1);

    public float GetSlider(string slider) => Sliders.FirstOrDefault(s => s.Key == slider)?.Value ?? 0f;

    public void SetSlider(string slider, float value) {
        Slider s = Sliders.FirstOrDefault(s => s.Key == slider);
        if (s == null) Sliders.Add(s = new Slider { Key = slider });
        s.Value = value;
    }
}

/// <summary>The game's save file: here only the assist options the code reads.</summary>
public class SaveData {
    public static SaveData Instance = new();
    public Assists Assists;
}

public struct Assists {
    public bool Invincible;
    public bool DashAssist;
    public bool SuperDashing;
    public bool NoGrabbing;
    public bool MirrorMode;
}
