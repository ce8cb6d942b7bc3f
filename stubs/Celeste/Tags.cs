// Stand-in for the game's Tags, Facings and small enums.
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
