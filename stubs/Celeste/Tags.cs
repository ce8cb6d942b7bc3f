// Stand-in for the game's Tags, Facings, the game class Celeste (Freeze) and the Glitch effect's strength.
using System;
using Monocle;

namespace Celeste;

public static class Tags {
    public static readonly BitTag PauseUpdate = new("pauseUpdate");
    public static readonly BitTag FrozenUpdate = new("frozenUpdate");
    public static readonly BitTag TransitionUpdate = new("transitionUpdate");
    public static readonly BitTag HUD = new("hud");
    public static readonly BitTag Persistent = new("persistent");
    public static readonly BitTag Global = new("global");
}

public enum Facings { Right = 1, Left = -1 }

/// <summary>The game itself, an Engine. Inside a namespace Celeste.* the name `Celeste` binds to this class, so the
/// namespace is written `global::Celeste.X` there.</summary>
public class Celeste : Engine {
    public const float PI = MathF.PI;
    public const float TAU = MathF.PI * 2f;

    /// <summary>Holds the game still for time seconds (the engine skips updates while its freeze timer runs).</summary>
    public static void Freeze(float time) {
        if (Engine.FreezeTimer < time) Engine.FreezeTimer = time;
    }
}

/// <summary>The screen glitch effect: only its strength (drawing it is the renderer's).</summary>
public static class Glitch {
    public static float Value;
}
