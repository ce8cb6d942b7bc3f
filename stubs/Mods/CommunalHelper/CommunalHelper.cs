// Stand-in for the CommunalHelper mod: its connected zip mover, the dream tunnel dash counter and its Type extension.
using System;
using System.Collections.Generic;
using System.Linq;
using Celeste;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.CommunalHelper {
    public static class Extensions {
        /// <summary>Every type of the type's assembly that derives from it, however deep.</summary>
        public static IEnumerable<Type> GetSubClasses(this Type type) =>
            type.Assembly.GetTypes().Where(t => t != type && type.IsAssignableFrom(t));
    }
}

namespace Celeste.Mod.CommunalHelper.DashStates {
    public static class DreamTunnelDash {
        /// <summary>Dream tunnel dashes the player has left.</summary>
        public static int DreamTunnelDashCount;
    }
}

namespace Celeste.Mod.CommunalHelper.Entities {
    /// <summary>A zip mover block (placed size) with its path of nodes.</summary>
    [CustomEntity("CommunalHelper/ConnectedZipMover")]
    public class ConnectedZipMover : Solid {
        public Vector2 Start;
        public Vector2[] Nodes;

        public ConnectedZipMover(EntityData data, Vector2 offset) : base(data.Position + offset, data.Width, data.Height, false) {
            Start = Position;
            Nodes = data.NodesOffset(offset);
        }
    }
}
