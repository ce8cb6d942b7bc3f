// Stand-in for the CherryHelper mod's module and its session (the shadow dash the player holds).
namespace CherryHelper;

public class CherryHelperSession {
    public bool HasShadowDash;
}

public class CherryHelper {
    public static CherryHelperSession Session { get; } = new();
}
