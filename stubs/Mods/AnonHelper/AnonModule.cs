// Stand-in for the AnonHelper mod's module and its session (the cloud dash the player holds).
namespace Anonhelper;

public class AnonModuleSession {
    public bool HasCloudDash;
}

public class AnonModule {
    public static AnonModuleSession Session { get; } = new();
}
