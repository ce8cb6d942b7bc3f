using Microsoft.Xna.Framework;
using Monocle;
using System.Linq;

namespace Celeste.Mod.SantasGifts25.Entities.Biu;

/// <summary>
/// A piece of the Biu puzzle: one 8 px cell, placed in world space at the manager's node offset
/// and drawn into the manager's buffer by Draw (the level itself draws nothing of it). A piece
/// that is gone (blown up, cleared) is neither Visible nor Collidable; undo brings it back.
/// </summary>
public abstract class SokobanObj : Entity
{
    public const int CellSize = 8;
    public const string TexturePath = "objects/SSC2025/calsanor/sokoban/";

    public BiuManager Parent { get; set; }
    public MTexture Texture;

    /// <summary>Whether the piece fills its cell, so nothing else can move into it.</summary>
    public virtual bool Blocks => true;

    protected SokobanObj(Vector2 position, string texture) : base(position)
    {
        Collider = new Hitbox(CellSize, CellSize);
        Texture = GFX.Game[texture];
    }

    public virtual void Draw()
    {
        Texture.Draw(Position);
    }

    /// <summary>
    /// Whether a cell is on the puzzle board. levelBounds holds the board's origin in pixels and
    /// its size in cells (the source room's tile bounds).
    /// </summary>
    public bool OnBoard(Vector2 cell)
    {
        Rectangle b = Parent.levelBounds;
        int col = (int)System.MathF.Round((cell.X - b.X) / CellSize);
        int row = (int)System.MathF.Round((cell.Y - b.Y) / CellSize);
        return col >= 0 && row >= 0 && col < b.Width && row < b.Height;
    }

    /// <summary>The piece still present at a cell that fills it, if any.</summary>
    public SokobanObj BlockerAt(Vector2 cell) =>
        Parent.objects.FirstOrDefault(o => o.Collidable && o.Blocks && Vector2.DistanceSquared(o.Position, cell) < 1f);

    /// <summary>Any present piece of type T at a cell.</summary>
    public T PieceAt<T>(Vector2 cell) where T : SokobanObj =>
        Parent.objects.OfType<T>().FirstOrDefault(o => o.Collidable && Vector2.DistanceSquared(o.Position, cell) < 1f);
}

/// <summary>A fixed wall. Bombs blow it up.</summary>
public class Wall : SokobanObj
{
    public Wall(Vector2 position, string texture) : base(position, texture)
    {
        Depth = 5;
    }
}

/// <summary>A wall only a golden bomb can blow up.</summary>
public class WallSuper : SokobanObj
{
    public WallSuper(Vector2 position) : base(position, TexturePath + "wallSuper")
    {
        Depth = 5;
    }
}

/// <summary>A goal cell: the puzzle is won when each slot holds a piece other than You.</summary>
public class Slot : SokobanObj
{
    public override bool Blocks => false;

    public Slot(Vector2 position) : base(position, TexturePath + "slot")
    {
        Depth = 10;
    }
}

/// <summary>A floor mark You clears by stepping on it; the puzzle also needs every one cleared.</summary>
public class Tile : SokobanObj
{
    public override bool Blocks => false;

    public Tile(Vector2 position) : base(position, TexturePath + "tile")
    {
        Depth = 10;
    }
}

/// <summary>A piece that moves on the board. PlayerMover, if a piece has one, is an entity for
/// the real player that the manager switches on only while the terminal is fully open.</summary>
[Tracked(true)]
public abstract class Movable : SokobanObj
{
    public Entity PlayerMover { get; set; }

    /// <summary>Whether You pushes it one cell ahead when walking into it.</summary>
    public virtual bool Pushable => true;

    protected Movable(Vector2 position, string texture) : base(position, texture)
    {
        Depth = 0;
    }

    /// <summary>Queues a slide of this piece to a cell, as one undoable step.</summary>
    public void MoveTo(Vector2 cell)
    {
        Parent.ToRun.Add(new MoveStep(this, Position, cell));
    }
}

/// <summary>A plain box to push.</summary>
public class Rock : Movable
{
    public Rock(Vector2 position) : base(position, TexturePath + "rock") { }
}

/// <summary>A gem to push; it goes into slots like a rock.</summary>
public class Gem : Movable
{
    public Gem(Vector2 position) : base(position, TexturePath + "gem") { }
}

/// <summary>A piece You trades places with instead of pushing it.</summary>
public class Swap : Movable
{
    public override bool Pushable => false;

    public Swap(Vector2 position) : base(position, TexturePath + "swap") { }
}

/// <summary>
/// A box to push that, pushed into a wall, blows up with it. A golden bomb (the session's
/// biu_golden_bomb_upgrade) also breaks a WallSuper.
/// </summary>
public class Bomb : Movable
{
    public readonly bool Golden;

    public Bomb(Vector2 position, bool goldenUpgrade) : base(position, TexturePath + (goldenUpgrade ? "bombGolden" : "bomb"))
    {
        Golden = goldenUpgrade;
    }

    public bool CanBreak(SokobanObj obj) => obj is Wall || (Golden && obj is WallSuper);

    /// <summary>Queues the blast: the bomb and the wall are gone, with a burst of smoke.</summary>
    public void Explode(SokobanObj wall)
    {
        Parent.ToRun.Add(new PresenceStep(this, false, () =>
            Parent.ParticlesFG.Emit(BiuManager.Boom, 12, Center, Vector2.One * 4f)));
        Parent.ToRun.Add(new PresenceStep(wall, false));
    }
}

/// <summary>
/// The player's piece, moved by the aim input while the terminal is open.
/// </summary>
public class You : Movable
{
    public You(Vector2 position) : base(position, TexturePath + "you")
    {
        Depth = -1;
    }

    /// <summary>The direction pressed this frame (left, right, up, down first), or zero.</summary>
    public Vector2 QueryInput()
    {
        if (Parent.LeftPressed) return -Vector2.UnitX;
        if (Parent.RightPressed) return Vector2.UnitX;
        if (Parent.UpPressed) return -Vector2.UnitY;
        if (Parent.DownPressed) return Vector2.UnitY;
        return Vector2.Zero;
    }

    /// <summary>
    /// Tries one move and queues its steps on Parent.ToRun. You walks into a free cell (clearing
    /// a tile there), trades places with a Swap, pushes a pushable piece one cell if the cell
    /// beyond is free, or makes a bomb blow up the wall beyond it (You stays). It cannot leave the
    /// board or walk into walls. Returns whether anything happened.
    /// </summary>
    public bool TryMove(Vector2 dir)
    {
        if (dir == Vector2.Zero)
            return false;
        Vector2 to = Position + dir * CellSize;
        if (!OnBoard(to))
            return false;

        SokobanObj target = BlockerAt(to);
        if (target is Swap swap)
        {
            swap.MoveTo(Position);
        }
        else if (target is Movable pushed && pushed.Pushable)
        {
            Vector2 beyond = to + dir * CellSize;
            if (!OnBoard(beyond))
                return false;
            SokobanObj next = BlockerAt(beyond);
            if (next != null)
            {
                if (pushed is Bomb bomb && bomb.CanBreak(next))
                {
                    bomb.Explode(next);
                    return true;
                }
                return false;
            }
            pushed.MoveTo(beyond);
        }
        else if (target != null)
        {
            return false;
        }

        MoveTo(to);
        if (PieceAt<Tile>(to) is { } tile)
            Parent.ToRun.Add(new PresenceStep(tile, false));
        return true;
    }
}
