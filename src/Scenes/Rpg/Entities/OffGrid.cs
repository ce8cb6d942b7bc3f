/*
 * A plain Solid of the given size that adds no behaviour of its own.
 */
using Monocle;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities;

public class OffGrid : Solid
{
    public OffGrid(Vector2 position, float width, float height) : base(position, width, height, true)
    {
    }
}
