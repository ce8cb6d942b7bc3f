// Stand-in for the loader's own core module (Celeste.Mod.Core): the settings it keeps for every mod.
namespace Celeste.Mod.Core;

public static class CoreModule {
    public static CoreModuleSettings Settings { get; } = new();
}

public class CoreModuleSettings : EverestModuleSettings {
    /// <summary>Whether glitch effects may show (a player can turn them off).</summary>
    public bool AllowGlitch { get; set; } = true;
}
