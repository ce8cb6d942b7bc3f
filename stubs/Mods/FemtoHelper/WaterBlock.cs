// Stand-in for the FemtoHelper mod's WaterBlock: a block of water of the placed size, drawn with the sprites at "spritePath".
using Celeste;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.FemtoHelper.Entities;

[CustomEntity("FemtoHelper/WaterBlock")]
public class WaterBlock : Water {
    public string SpritePath;

    public WaterBlock(EntityData data, Vector2 offset) : base(data.Position + offset, true, true, data.Width, data.Height) =>
        SpritePath = data.Attr("spritePath");
}
