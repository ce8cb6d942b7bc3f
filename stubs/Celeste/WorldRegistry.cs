// Stand-in for the game's own entity loading: the vanilla map IDs of the world entities, registered with the loader's EntityRegistry.
using Celeste.Mod.Registry;

namespace Celeste;

public static class WorldRegistry {
    private static bool registered;

    /// <summary>Registers the vanilla map IDs of the stand-in entities (once).</summary>
    public static void RegisterVanilla() {
        if (registered) return;
        registered = true;
        EntityRegistry.Register(typeof(Spring), "spring = LoadFloor");
        EntityRegistry.Register(typeof(Spring), "wallSpringLeft = LoadWallLeft");
        EntityRegistry.Register(typeof(Spring), "wallSpringRight = LoadWallRight");
        EntityRegistry.Register(typeof(Spikes), "spikesUp = LoadUp");
        EntityRegistry.Register(typeof(Spikes), "spikesDown = LoadDown");
        EntityRegistry.Register(typeof(Spikes), "spikesLeft = LoadLeft");
        EntityRegistry.Register(typeof(Spikes), "spikesRight = LoadRight");
        EntityRegistry.Register(typeof(Refill), "refill");
        EntityRegistry.Register(typeof(TouchSwitch), "touchSwitch");
        EntityRegistry.Register(typeof(SwitchGate), "switchGate");
        EntityRegistry.Register(typeof(DashSwitch), "dashSwitchH = Create");
        EntityRegistry.Register(typeof(DashSwitch), "dashSwitchV = Create");
        EntityRegistry.Register(typeof(TempleGate), "templeGate = Load");
        EntityRegistry.Register(typeof(ZipMover), "zipMover");
        EntityRegistry.Register(typeof(MoveBlock), "moveBlock");
        EntityRegistry.Register(typeof(FallingBlock), "fallingBlock");
        EntityRegistry.Register(typeof(DashBlock), "dashBlock");
        EntityRegistry.Register(typeof(CrumbleWallOnRumble), "crumbleWallOnRumble");
        EntityRegistry.Register(typeof(CrystalStaticSpinner), "spinner");
        EntityRegistry.Register(typeof(TrackSpinner), "trackSpinner");
        EntityRegistry.Register(typeof(RotateSpinner), "rotateSpinner");
        EntityRegistry.Register(typeof(Seeker), "seeker");
        EntityRegistry.Register(typeof(SeekerBarrier), "seekerBarrier");
        EntityRegistry.Register(typeof(BadelineBoost), "badelineBoost");
        EntityRegistry.Register(typeof(FlyFeather), "infiniteStar");
        EntityRegistry.Register(typeof(Bonfire), "bonfire");
        EntityRegistry.Register(typeof(BirdNPC), "bird");
        EntityRegistry.Register(typeof(LookoutBlocker), "lookoutBlocker");
        EntityRegistry.Register(typeof(CameraOffsetTrigger), "cameraOffsetTrigger");
        EntityRegistry.Register(typeof(EventTrigger), "eventTrigger");
        EntityRegistry.Register(typeof(IceBlock), "iceBlock");
        EntityRegistry.Register(typeof(Key), "key");
        EntityRegistry.Register(typeof(LockBlock), "lockBlock");
        EntityRegistry.Register(typeof(Strawberry), "strawberry");
        EntityRegistry.Register(typeof(Strawberry), "goldenBerry");
        EntityRegistry.Register(typeof(Booster), "booster");
        EntityRegistry.Register(typeof(Water), "water");
        EntityRegistry.Register(typeof(CutsceneNode), "cutsceneNode");
    }
}
