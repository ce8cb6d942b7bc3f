// Stand-in for the CollabUtils2 mod: its silver berry, the scene that leaves a level for the lobby, and its return-to-lobby export.
using Celeste;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod.ModInterop;

namespace Celeste.Mod.CollabUtils2.Entities {
    /// <summary>A berry of the collab's maps, collected like a strawberry.</summary>
    [CustomEntity("CollabUtils2/SilverBerry")]
    [RegisterStrawberry(false, true)]
    public class SilverBerry : Strawberry {
        public SilverBerry(EntityData data, Vector2 offset, EntityID gid) : base(data, offset, gid) { }
    }
}

namespace Celeste.Mod.CollabUtils2.UI {
    /// <summary>Leaving a level to go back to the collab's lobby: keeps how the level was left and its session.</summary>
    public class LevelExitToLobby : LevelExit {
        public LevelExitToLobby(Mode exitMode, Session currentSession) : base(exitMode, currentSession) { }
    }
}

namespace Celeste.Mod.CollabUtils2 {
    [ModExportName("CollabUtils2.ReturnToLobbyHelper")]
    public static class ReturnToLobbyHelper {
        /// <summary>Leaves the current level for the lobby (as completed when the level registered its completion).</summary>
        public static void TriggerReturnToLobby() {
            if (Engine.Scene is Level level)
                Engine.Scene = new UI.LevelExitToLobby(level.Completed ? LevelExit.Mode.Completed : LevelExit.Mode.GiveUp, level.Session);
        }
    }
}
