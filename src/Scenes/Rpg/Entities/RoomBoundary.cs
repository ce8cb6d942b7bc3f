/*
 * Builds a solid ring of 16 px cells around a room's tile area, with nothing inside. Example: a
 * 20x15-cell room gets a 24x19 grid; after the 32 px shift its walls sit at room cells -2 and 21,
 * leaving cells -1 and 20 empty.
 */
using Monocle;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities;

public class RoomBoundary : Solid
{
    public RoomBoundary(Vector2 position, TileLayerData data)
        : base(position, 0, 0, true)
    {
        Grid grid = new Grid(data.CellsX + 4, data.CellsY + 4, 16, 16);
        Collider = grid;
        for (int i = 0; i < grid.CellsX; i++)
        {
            grid[i, 0] = true;
            grid[i, grid.CellsY - 1] = true;
        }
        for (int i = 0; i < grid.CellsY; i++)
        {
            grid[0, i] = true;
            grid[grid.CellsX - 1, i] = true;
        }
        Position -= new Vector2(32, 32);
    }
}
