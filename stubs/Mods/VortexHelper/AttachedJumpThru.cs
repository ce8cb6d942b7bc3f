// Stand-in for the VortexHelper mod's AttachedJumpThru: a jumpthru of the placed width.
using Celeste;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.VortexHelper.Entities;

[CustomEntity("VortexHelper/AttachedJumpThru")]
public class AttachedJumpThru : JumpThru {
    public AttachedJumpThru(EntityData data, Vector2 offset) : base(data.Position + offset, data.Width, true) { }
}
