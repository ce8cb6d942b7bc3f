/*
 * Draws one 16-pixel tile layer of a room and, when asked, collides with it. The constructor
 * builds a Grid collider from the tile list and chooses a tileset cell for every grid position
 * once, so random picks stay the same between frames. The choice depends on the layer's depth and,
 * for solid and grass tiles, on which neighbours hold the same id. Awake adds decals for log and
 * tree tiles at room coordinates. Update picks the normal or alternate tileset from the scene's
 * Autumn flag, and Render draws each chosen cell from it.
 */
using System.Linq;
using Monocle;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities;

[Tracked]
public class RpgTiles : global::Celeste.Solid
{
    /// <summary>
    /// Source tile list and grid size. They are read at construction, in Awake and by every
    /// HasTileAt query.
    /// </summary>
    private readonly TileLayerData Data;
    /// <summary>
    /// Chosen tileset cell for each grid position, indexed [x, y]; null entries are not drawn.
    /// </summary>
    private readonly TilePosition[,] TileTextures;
    
    /// <summary>
    /// Per-cell chance of a decorative variation on the depth 4999 layer. On a 20x12 layer, about
    /// 9.6 of the 240 cells get one on average.
    /// </summary>
    private const float VariationChance = 0.04f;
    
    private string TilesetToUse;
    private readonly string Tileset;
    private readonly string AltTileset;

    /// <summary>
    /// Entries are tileset cells given as column and row in 16-pixel units; each selection picks
    /// one entry at random.
    /// </summary>
    private readonly TilePosition[] GrassBgTilesCenter =
    [
        new TilePosition(8, 1), new TilePosition(9, 1), new TilePosition(10, 1), new TilePosition(11, 1),
        new TilePosition(8, 2), new TilePosition(9, 2), new TilePosition(10, 2), new TilePosition(11, 2),
        new TilePosition(8, 3), new TilePosition(9, 3), new TilePosition(10, 3), new TilePosition(11, 3)
    ];

    private readonly TilePosition[] GrassBgTilesTop =
    [
        new TilePosition(2, 1), new TilePosition(3, 1), new TilePosition(4, 1), new TilePosition(5, 1),
        new TilePosition(3, 5), new TilePosition(4, 5)
    ];

    private readonly TilePosition[] GrassBgTilesBottom =
    [
        new TilePosition(2, 6), new TilePosition(3, 6), new TilePosition(4, 6), new TilePosition(5, 6),
        new TilePosition(3, 2), new TilePosition(4, 2)
    ];

    private readonly TilePosition[] GrassBgTilesLeft =
    [
        new TilePosition(1, 2), new TilePosition(1, 3), new TilePosition(1, 4), new TilePosition(1, 5),
        new TilePosition(5, 3), new TilePosition(5, 4)
    ];

    private readonly TilePosition[] GrassBgTilesRight =
    [
        new TilePosition(6, 2), new TilePosition(6, 3), new TilePosition(6, 4), new TilePosition(6, 5),
        new TilePosition(2, 3), new TilePosition(2, 4)
    ];

    private readonly TilePosition[] GrassBgTilesTopLeft =
    [
        new TilePosition(0, 0), new TilePosition(1, 0),
        new TilePosition(0, 1), new TilePosition(1, 1)
    ];

    private readonly TilePosition[] GrassBgTilesTopRight =
    [
        new TilePosition(6, 0), new TilePosition(7, 0),
        new TilePosition(6, 1), new TilePosition(7, 1)
    ];

    private readonly TilePosition[] GrassBgTilesBottomLeft =
    [
        new TilePosition(0, 6), new TilePosition(1, 6),
        new TilePosition(0, 7), new TilePosition(1, 7)
    ];

    private readonly TilePosition[] GrassBgTilesBottomRight =
    [
        new TilePosition(6, 6), new TilePosition(7, 6),
        new TilePosition(6, 7), new TilePosition(7, 7)
    ];

    private readonly TilePosition[] GrassBgTilesInnerTopLeft =
        [
            new TilePosition(2, 2)
        ];

    private readonly TilePosition[] GrassBgTilesInnerTopRight =
        [
            new TilePosition(5, 2)
        ];

    private readonly TilePosition[] GrassBgTilesInnerBottomLeft =
        [
            new TilePosition(2, 5)
        ];

    private readonly TilePosition[] GrassBgTilesInnerBottomRight =
        [
            new TilePosition(5, 5)
        ];

    /// <summary>
    /// Only the depth -1000 layer uses this top set, placing it in the cell above a solid tile.
    /// </summary>
    private readonly TilePosition[] SolidTilesTop =
    [
        new TilePosition(13, 0), new TilePosition(14, 0), new TilePosition(15, 0),
        new TilePosition(16, 0), new TilePosition(17, 0), new TilePosition(18, 0)
    ];

    private readonly TilePosition[] SolidTilesBottom =
    [
        new TilePosition(14, 4), new TilePosition(15, 4), new TilePosition(16, 4), new TilePosition(17, 4)
    ];

    private readonly TilePosition[] SolidTilesLeft =
    [
        new TilePosition(13, 1), new TilePosition(13, 2), new TilePosition(13, 3)
    ];

    private readonly TilePosition[] SolidTilesRight =
    [
        new TilePosition(18, 1), new TilePosition(18, 2), new TilePosition(18, 3)
    ];

    private readonly TilePosition[] SolidTilesBottomLeft =
        [
            new TilePosition(13, 4)
        ];

    private readonly TilePosition[] SolidTilesBottomRight =
        [
            new TilePosition(18, 4)
        ];

    private readonly TilePosition[] SolidTilesCenter =
    [
        new TilePosition(14, 2), new TilePosition(15, 2), new TilePosition(16, 2), new TilePosition(17, 2),
        new TilePosition(14, 3), new TilePosition(15, 3), new TilePosition(16, 3), new TilePosition(17, 3)
    ];

    /// <summary>
    /// (8, 4) fills 17 of the 24 entries, so about 71% of dirt cells get it and the other seven
    /// cells share the rest evenly.
    /// </summary>
    private readonly TilePosition[] DirtTiles =
    [
        new TilePosition(8, 4), new TilePosition(8, 4), new TilePosition(8, 4), new TilePosition(8, 4),
        new TilePosition(8, 4), new TilePosition(8, 4), new TilePosition(8, 4), new TilePosition(8, 4),
        new TilePosition(8, 4), new TilePosition(8, 4), new TilePosition(8, 4), new TilePosition(8, 4),
        new TilePosition(8, 4), new TilePosition(8, 4), new TilePosition(8, 4), new TilePosition(8, 4),
        new TilePosition(8, 4), new TilePosition(9, 4), new TilePosition(10, 4), new TilePosition(11, 4),
        new TilePosition(8, 5), new TilePosition(9, 5), new TilePosition(10, 5), new TilePosition(11, 5)
    ];

    private readonly TilePosition[] Variation =
    [
        new TilePosition(15, 6), new TilePosition(16, 6), new TilePosition(15, 7), new TilePosition(16, 7),
    ];

    /// <summary>
    /// The Solid starts with a zero-size box. When collidable, a Grid of 16-pixel cells, one per
    /// tile position, replaces it.
    /// </summary>
    public RpgTiles(Vector2 position, TileLayerData data, int depth, bool collidable, string tileset, string altTileset) : base(position, 0, 0, true)
    {
        AddTag(Tags.Global);
        Depth = depth;

        Data = data;
        
        Tileset = tileset;
        AltTileset = altTileset;

        if (collidable)
        {
            var grid = new Grid(Data.CellsX, Data.CellsY, 16, 16);
            Collider = grid;
            foreach (Tile pair in Data.TileData)
            {
                grid[pair.X, pair.Y] = true;
                // Ids 3 and 4 span two cells: 3 also blocks the cell to the right and 4 the cell
                // below, matching the horizontal and vertical log decals added in Awake.
                switch (pair.Id)
                {
                    case 3:
                        grid[pair.X + 1, pair.Y] = true;
                        break;
                    case 4:
                        grid[pair.X, pair.Y + 1] = true;
                        break;
                }
            }
        }
        // Allocated for every layer; cells that PreSelectTextures does not fill stay null.
        TileTextures = new TilePosition[Data.CellsX, Data.CellsY];
        PreSelectTextures();
    }

    private void PreSelectTextures()
    {
        // The depth -1000 layer draws only top edges. For each solid tile (id 0), the cell above
        // gets a top cell unless it holds a solid tile itself. Out-of-range rows count as
        // occupied, so a tile in row 0 writes nothing.
        if (Depth == -1000)
        {
            foreach (Tile tile in Data.TileData)
            {
                if (tile.Id == 0)
                {
                    //Check if a top tile already exists
                    if (!HasTileAt(tile.X, tile.Y - 1, 0)) TileTextures[tile.X, tile.Y - 1] = GetRandomTile(SolidTilesTop);
                }
            }
            return;
        }
        if (Depth == 4999)
        {
            // Variation cells written here can be overwritten below by a listed tile in the same
            // cell.
            for (int x = 0; x < Data.CellsX; x++)
            {
                for (int y = 0; y < Data.CellsY; y++)
                {
                    if (Monocle.Calc.NextFloat(Monocle.Calc.Random) < VariationChance) TileTextures[x, y] = GetRandomTile(Variation);
                }
            }
        }
        if (Depth == 5100)
        {
            // The depth 5100 layer is first filled completely with dirt, so cells missing from the
            // tile list still draw.
            for (int x = 0; x < Data.CellsX; x++)
            {
                for (int y = 0; y < Data.CellsY; y++)
                {
                    TileTextures[x, y] = GetRandomTile(DirtTiles);
                }
            }
        }
        
        
        // Listed tiles override those fills: id 0 autotiles as solid, id 1 as grass background,
        // and id 2 uses one fixed cell. Other ids leave the cell as it was.
        foreach (Tile tile in Data.TileData)
        {
            switch (tile.Id)
            {
                case 0:
                    TileTextures[tile.X, tile.Y] = SelectSolidTile(tile.X, tile.Y);
                    break;
                case 1:
                    TileTextures[tile.X, tile.Y] = SelectGrassBgTile(tile.X, tile.Y);
                    break;
                case 2:
                    TileTextures[tile.X, tile.Y] = new TilePosition(3, 0);
                    break;
            }
        }
    }

    public override void Awake(Scene scene)
    {
        base.Awake(scene);
        foreach (var tile in Data.TileData)
        {
            Vector2 pos = new Vector2(tile.X * 16, tile.Y * 16);
            // Tile positions are room-local, so decals are offset by the current room's origin.
            // Outside an RpgGameScene, no decals are added.
            if (scene is not RpgGameScene gameScene) continue;
            RoomData data = gameScene.Map.Rooms[gameScene.Map.CurrentRoom];
            Vector2 roomPos = new Vector2(data.X, data.Y);
            switch (tile.Id)
            {
                case 3:
                    scene.Add(new RpgDecal(pos + roomPos, "decals/ssc2025/garrodex/logh", 100));
                    break;
                case 4:
                    scene.Add(new RpgDecal(pos + roomPos, "decals/ssc2025/garrodex/logv", 100, 16));
                    break;
                case 5:
                    // The tree decal goes one cell above its tile.
                    scene.Add(new RpgDecal(new Vector2(pos.X, pos.Y-16) + roomPos, "decals/ssc2025/garrodex/tree", 100, 16));
                    break;
            }
        }
    }

    
    /// <summary>
    /// Chooses an edge or corner set from the four orthogonal neighbours with id 1. When all four
    /// are present, it then chooses an inner-corner set from the diagonals. For example, grass to
    /// the left, right and below but none above gives a top edge, and all four present with
    /// bottom-right empty gives InnerTopLeft. Combinations not listed, such as an isolated cell,
    /// fall back to the centre set.
    /// </summary>
    private TilePosition SelectGrassBgTile(int x, int y)
    {
        bool up = HasTileAt(x, y - 1, 1);
        bool down = HasTileAt(x, y + 1, 1);
        bool left = HasTileAt(x - 1, y, 1);
        bool right = HasTileAt(x + 1, y, 1);

        if (!up && left && right && down) return GetRandomTile(GrassBgTilesTop);
        if (up && left && right && !down) return GetRandomTile(GrassBgTilesBottom);
        if (up && !left && right && down) return GetRandomTile(GrassBgTilesLeft);
        if (up && left && !right && down) return GetRandomTile(GrassBgTilesRight);
        if (!up && !left && right && down) return GetRandomTile(GrassBgTilesTopLeft);
        if (!up && left && !right && down) return GetRandomTile(GrassBgTilesTopRight);
        if (up && !left && right && !down) return GetRandomTile(GrassBgTilesBottomLeft);
        if (up && left && !right && !down) return GetRandomTile(GrassBgTilesBottomRight);

        // Inner corners and center
        bool topLeft = HasTileAt(x - 1, y - 1, 1);
        bool topRight = HasTileAt(x + 1, y - 1, 1);
        bool bottomLeft = HasTileAt(x - 1, y + 1, 1);
        bool bottomRight = HasTileAt(x + 1, y + 1, 1);
        
        // Diagonals are tested in this order, so when several are missing, a missing bottom-right
        // wins first.
        if (up && down && left && right && !bottomRight) return GetRandomTile(GrassBgTilesInnerTopLeft);
        if (up && down && left && right && !bottomLeft) return GetRandomTile(GrassBgTilesInnerTopRight);
        if (up && down && left && right && !topRight) return GetRandomTile(GrassBgTilesInnerBottomLeft);
        if (up && down && left && right && !topLeft) return GetRandomTile(GrassBgTilesInnerBottomRight);
        
        return GetRandomTile(GrassBgTilesCenter);
    }

    /// <summary>
    /// Solid autotiling has fewer cases. Top-left and top-right corners reuse the left and right
    /// sets, and a cell open only above falls through to the centre set. A fully enclosed cell
    /// missing its bottom-left or bottom-right diagonal also takes the left or right set.
    /// </summary>
    private TilePosition SelectSolidTile(int x, int y)
    {
        bool up = HasTileAt(x, y - 1, 0);
        bool down = HasTileAt(x, y + 1, 0);
        bool left = HasTileAt(x - 1, y, 0);
        bool right = HasTileAt(x + 1, y, 0);

        if (up && left && right && !down) return GetRandomTile(SolidTilesBottom);
        if (up && !left && right && down) return GetRandomTile(SolidTilesLeft);
        if (up && left && !right && down) return GetRandomTile(SolidTilesRight);
        if (!up && !left && right && down) return GetRandomTile(SolidTilesLeft);
        if (!up && left && !right && down) return GetRandomTile(SolidTilesRight);
        if (up && !left && right && !down) return GetRandomTile(SolidTilesBottomLeft);
        if (up && left && !right && !down) return GetRandomTile(SolidTilesBottomRight);

        bool bottomLeft = HasTileAt(x - 1, y + 1, 0);
        bool bottomRight = HasTileAt(x + 1, y + 1, 0);
        if (up && down && left && right && !bottomLeft) return GetRandomTile(SolidTilesLeft);
        if (up && down && left && right && !bottomRight) return GetRandomTile(SolidTilesRight);
        
        return GetRandomTile(SolidTilesCenter);
    }
    
    /// <summary>
    /// Cells outside the layer count as present, so edges carry on past the border instead of
    /// closing there. Each call scans the tile list linearly, so texture selection grows with the
    /// number of tiles times the neighbour checks.
    /// </summary>
    private bool HasTileAt(int x, int y, int tileType)
    {
        if (x < 0 || x >= Data.CellsX || y < 0 || y >= Data.CellsY) return true;
        return Data.TileData.Any(tile => tile.X == x && tile.Y == y && tile.Id == tileType);
    }
    
    public override void Update()
    {
        base.Update();
        
        // Chosen every frame, so a change of the scene's Autumn flag shows at once. The cast
        // requires the scene to be an RpgGameScene.
        TilesetToUse = ((RpgGameScene)Scene).Autumn ? AltTileset : Tileset;
    }

    public override void Render()
    {
        for (int x = 0; x < Data.CellsX; x++)
        {
            for (int y = 0; y < Data.CellsY; y++)
            {
                TilePosition? texture = TileTextures[x, y];
                if (texture != null)
                {
                    // Cells are in 16-pixel units; for example, (3, 0) draws the 16x16 source
                    // rectangle at (48, 0), placed at the tile's offset from the entity position.
                    GFX.Game[TilesetToUse].Draw(Position + new Vector2(x * 16, y * 16), Vector2.Zero, Color.White, 
                        Vector2.One, 0, new Rectangle(16*texture.X, 16*texture.Y, 16, 16));
                }
            }
        }
        base.Render();
    }

    /// <summary>
    /// Uniform pick. Next's upper bound is exclusive, so every index from 0 to Length-1 can come
    /// up, and repeated entries weigh more.
    /// </summary>
    private TilePosition GetRandomTile(TilePosition[] tiles)
    {
        var index = Calc.Random.Next(0, tiles.Length);
        return tiles[index];
    }
    
    /// <summary>
    /// A reference type, so TileTextures can hold null for an empty cell.
    /// </summary>
    private class TilePosition(int x, int y)
    {
        public readonly int X = x;
        public readonly int Y = y;
    }
}
