/*
 * Persistent save data: a flag for whether map prompts were decided, the unlocked plugin names
 * stored as strings, and a flag for the lobby platinum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Celeste.Mod.SantasGifts25.Plugins;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.SantasGifts25;

public class SantasGifts25ModuleSaveData : EverestModuleSaveData
{
    public bool DecidedMapPrompts { get; set; } = false;

    // Consider this the replacement for List<Type> Unlocks.
    public List<string> UnlockStrings = new List<string>();
    
    /// <summary>
    /// Fixed lookup from stored name to plugin type; an unlock string not listed here makes reading
    /// Unlocks throw KeyNotFoundException.
    /// </summary>
    private static Dictionary<string, Type> UnlockRegistry = new Dictionary<string, Type>{
        {"onDash", typeof(onDash)},
        {"onJump", typeof(onJump)},
        {"Delay", typeof(Delay)},
        {"onThrow", typeof(onThrow)},
        {"sp_Activate", typeof(sp_Activate)},
        {"sp_Fireball", typeof(sp_Fireball)},
        {"sp_Freeze", typeof(sp_Freeze)},
        {"sp_Wind", typeof(sp_Wind)},
        {"sp_Watchtower", typeof(sp_Watchtower)},
    };

    /// <summary>
    /// Rebuilt on every read; a null UnlockStrings gives null rather than an empty list.
    /// </summary>
    public List<Type> Unlocks => UnlockStrings?.Select(s => UnlockRegistry[s])?.ToList();

    public bool hasLobbyPlat = false;
    
}
