// Stand-in for Monocle's colliders (Hitbox, Circle, Grid, ColliderList) and Collide: real overlap tests.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Monocle;

public abstract class Collider {
    public Entity Entity { get; private set; }
    public Vector2 Position;

    internal virtual void Added(Entity entity) => Entity = entity;
    internal virtual void Removed() => Entity = null;

    public abstract float Width { get; set; }
    public abstract float Height { get; set; }
    public abstract float Left { get; set; }
    public abstract float Top { get; set; }
    public virtual float Right { get => Left + Width; set => Left = value - Width; }
    public virtual float Bottom { get => Top + Height; set => Top = value - Height; }
    public float CenterX { get => Left + Width / 2f; set => Left = value - Width / 2f; }
    public float CenterY { get => Top + Height / 2f; set => Top = value - Height / 2f; }
    public Vector2 Size => new(Width, Height);
    public Vector2 HalfSize => Size / 2f;
    public Vector2 TopLeft { get => new(Left, Top); set { Left = value.X; Top = value.Y; } }
    public Vector2 TopCenter => new(CenterX, Top);
    public Vector2 TopRight => new(Right, Top);
    public Vector2 CenterLeft => new(Left, CenterY);
    public Vector2 Center { get => new(CenterX, CenterY); set { CenterX = value.X; CenterY = value.Y; } }
    public Vector2 CenterRight => new(Right, CenterY);
    public Vector2 BottomLeft => new(Left, Bottom);
    public Vector2 BottomCenter => new(CenterX, Bottom);
    public Vector2 BottomRight => new(Right, Bottom);

    public Vector2 AbsolutePosition => (Entity?.Position ?? Vector2.Zero) + Position;
    public float AbsoluteX => (Entity?.Position.X ?? 0f) + Position.X;
    public float AbsoluteY => (Entity?.Position.Y ?? 0f) + Position.Y;
    public float AbsoluteLeft => (Entity?.Position.X ?? 0f) + Left;
    public float AbsoluteTop => (Entity?.Position.Y ?? 0f) + Top;
    public float AbsoluteRight => AbsoluteLeft + Width;
    public float AbsoluteBottom => AbsoluteTop + Height;
    public Rectangle Bounds => new((int)AbsoluteLeft, (int)AbsoluteTop, (int)Width, (int)Height);

    public abstract Collider Clone();
    public abstract bool Collide(Vector2 point);
    public abstract bool Collide(Rectangle rect);
    public abstract bool Collide(Vector2 from, Vector2 to);
    public abstract bool Collide(Hitbox hitbox);
    public abstract bool Collide(Grid grid);
    public abstract bool Collide(Circle circle);
    public abstract bool Collide(ColliderList list);

    public bool Collide(Entity entity) => entity.Collider != null && Collide(entity.Collider);

    /// <summary>
    /// An unknown collider type throws NotSupportedException in this stub, while Monocle throws a
    /// plain Exception, so a catch written for one type may not match the other.
    /// </summary>
    public bool Collide(Collider collider) => collider switch {
        Hitbox h => Collide(h),
        Grid g => Collide(g),
        Circle c => Collide(c),
        ColliderList l => Collide(l),
        _ => throw new NotSupportedException("Collisions against " + collider.GetType().Name + " are not implemented"),
    };

    /// <summary>
    /// This stub draws nothing for any collider. Monocle's colliders draw their outline here: a
    /// hitbox as a hollow rectangle, a circle as a circle, and a grid as its solid cells.
    /// </summary>
    public virtual void Render(Camera camera, Color color) { }
}

public class Hitbox : Collider {
    private float width, height;

    public Hitbox(float width, float height, float x = 0f, float y = 0f) {
        this.width = width;
        this.height = height;
        Position = new Vector2(x, y);
    }

    public override float Width { get => width; set => width = value; }
    public override float Height { get => height; set => height = value; }
    public override float Left { get => Position.X; set => Position.X = value; }
    public override float Top { get => Position.Y; set => Position.Y = value; }

    public void SetFromRectangle(Rectangle rect) {
        Position = new Vector2(rect.X, rect.Y);
        Width = rect.Width;
        Height = rect.Height;
    }

    public void Set(float x, float y, float w, float h) {
        Position = new Vector2(x, y);
        Width = w;
        Height = h;
    }

    public bool Intersects(Hitbox hitbox) => Intersects(hitbox.AbsoluteLeft, hitbox.AbsoluteTop, hitbox.Width, hitbox.Height);
    public bool Intersects(float x, float y, float w, float h) =>
        AbsoluteRight > x && AbsoluteBottom > y && AbsoluteLeft < x + w && AbsoluteTop < y + h;

    public override Collider Clone() => new Hitbox(width, height, Position.X, Position.Y);
    public override bool Collide(Vector2 point) =>
        point.X >= AbsoluteLeft && point.Y >= AbsoluteTop && point.X < AbsoluteRight && point.Y < AbsoluteBottom;
    public override bool Collide(Rectangle rect) => Intersects(rect.X, rect.Y, rect.Width, rect.Height);
    public override bool Collide(Vector2 from, Vector2 to) =>
        Collide(from) || Collide(to) || Geometry.SegmentHitsRect(from, to, AbsoluteLeft, AbsoluteTop, Width, Height);
    public override bool Collide(Hitbox hitbox) => Intersects(hitbox);
    public override bool Collide(Grid grid) => grid.Collide(this);
    public override bool Collide(Circle circle) =>
        Geometry.CircleHitsRect(circle.AbsolutePosition, circle.Radius, AbsoluteLeft, AbsoluteTop, Width, Height);
    public override bool Collide(ColliderList list) => list.Collide(this);
}

public class Circle : Collider {
    public float Radius;

    public Circle(float radius, float x = 0f, float y = 0f) {
        Radius = radius;
        Position = new Vector2(x, y);
    }

    public override float Width { get => Radius * 2f; set => Radius = value / 2f; }
    public override float Height { get => Radius * 2f; set => Radius = value / 2f; }
    public override float Left { get => Position.X - Radius; set => Position.X = value + Radius; }
    public override float Top { get => Position.Y - Radius; set => Position.Y = value + Radius; }

    public override Collider Clone() => new Circle(Radius, Position.X, Position.Y);
    public override bool Collide(Vector2 point) => Vector2.DistanceSquared(AbsolutePosition, point) < Radius * Radius;
    public override bool Collide(Rectangle rect) => Geometry.CircleHitsRect(AbsolutePosition, Radius, rect.X, rect.Y, rect.Width, rect.Height);
    public override bool Collide(Vector2 from, Vector2 to) => Geometry.DistanceToSegment(AbsolutePosition, from, to) < Radius;
    public override bool Collide(Hitbox hitbox) => hitbox.Collide(this);
    public override bool Collide(Grid grid) => grid.Collide(this);
    public override bool Collide(Circle circle) =>
        Vector2.DistanceSquared(AbsolutePosition, circle.AbsolutePosition) < (Radius + circle.Radius) * (Radius + circle.Radius);
    public override bool Collide(ColliderList list) => list.Collide(this);
}

/// <summary>A grid of solid cells; a shape collides with it when it overlaps a solid cell.</summary>
public class Grid : Collider {
    public VirtualMap<bool> Data;
    public float CellWidth { get; }
    public float CellHeight { get; }

    public Grid(int cellsX, int cellsY, float cellWidth, float cellHeight) {
        Data = new VirtualMap<bool>(cellsX, cellsY, false);
        CellWidth = cellWidth;
        CellHeight = cellHeight;
    }

    public Grid(float cellWidth, float cellHeight, bool[,] solids) : this(solids.GetLength(0), solids.GetLength(1), cellWidth, cellHeight) {
        for (int x = 0; x < CellsX; x++)
            for (int y = 0; y < CellsY; y++)
                Data[x, y] = solids[x, y];
    }

    public Grid(float cellWidth, float cellHeight, VirtualMap<bool> solids) {
        Data = solids;
        CellWidth = cellWidth;
        CellHeight = cellHeight;
    }

    public int CellsX => Data.Columns;
    public int CellsY => Data.Rows;
    public bool this[int x, int y] {
        get => x >= 0 && y >= 0 && x < CellsX && y < CellsY && Data[x, y];
        set => Data[x, y] = value;
    }

    public override float Width { get => CellWidth * CellsX; set => throw new NotSupportedException(); }
    public override float Height { get => CellHeight * CellsY; set => throw new NotSupportedException(); }
    public override float Left { get => Position.X; set => Position.X = value; }
    public override float Top { get => Position.Y; set => Position.Y = value; }

    public override Collider Clone() {
        var grid = new Grid(CellsX, CellsY, CellWidth, CellHeight) { Position = Position };
        for (int x = 0; x < CellsX; x++)
            for (int y = 0; y < CellsY; y++)
                grid.Data[x, y] = Data[x, y];
        return grid;
    }

    /// <summary>True when any cell overlapping the area is solid.</summary>
    public bool CheckRect(float x, float y, float w, float h) {
        int x0 = (int)Math.Floor((x - AbsoluteLeft) / CellWidth), y0 = (int)Math.Floor((y - AbsoluteTop) / CellHeight);
        int x1 = (int)Math.Ceiling((x + w - AbsoluteLeft) / CellWidth) - 1, y1 = (int)Math.Ceiling((y + h - AbsoluteTop) / CellHeight) - 1;
        for (int cx = Math.Max(x0, 0); cx <= Math.Min(x1, CellsX - 1); cx++)
            for (int cy = Math.Max(y0, 0); cy <= Math.Min(y1, CellsY - 1); cy++)
                if (Data[cx, cy]) return true;
        return false;
    }

    private IEnumerable<(int, int)> SolidCells() {
        for (int x = 0; x < CellsX; x++)
            for (int y = 0; y < CellsY; y++)
                if (Data[x, y]) yield return (x, y);
    }

    private float CellLeft(int x) => AbsoluteLeft + x * CellWidth;
    private float CellTop(int y) => AbsoluteTop + y * CellHeight;

    public override bool Collide(Vector2 point) =>
        this[(int)Math.Floor((point.X - AbsoluteLeft) / CellWidth), (int)Math.Floor((point.Y - AbsoluteTop) / CellHeight)];
    public override bool Collide(Rectangle rect) => CheckRect(rect.X, rect.Y, rect.Width, rect.Height);
    public override bool Collide(Vector2 from, Vector2 to) =>
        SolidCells().Any(c => Geometry.SegmentHitsRect(from, to, CellLeft(c.Item1), CellTop(c.Item2), CellWidth, CellHeight)
            || (from.X >= CellLeft(c.Item1) && from.X < CellLeft(c.Item1) + CellWidth && from.Y >= CellTop(c.Item2) && from.Y < CellTop(c.Item2) + CellHeight));
    public override bool Collide(Hitbox hitbox) => CheckRect(hitbox.AbsoluteLeft, hitbox.AbsoluteTop, hitbox.Width, hitbox.Height);
    public override bool Collide(Grid grid) =>
        SolidCells().Any(c => grid.CheckRect(CellLeft(c.Item1), CellTop(c.Item2), CellWidth, CellHeight));
    public override bool Collide(Circle circle) =>
        SolidCells().Any(c => Geometry.CircleHitsRect(circle.AbsolutePosition, circle.Radius, CellLeft(c.Item1), CellTop(c.Item2), CellWidth, CellHeight));
    public override bool Collide(ColliderList list) => list.Collide(this);
}

public class ColliderList : Collider {
    public Collider[] colliders;

    public ColliderList(params Collider[] colliders) => this.colliders = colliders;

    public void Add(params Collider[] toAdd) {
        colliders = colliders.Concat(toAdd).ToArray();
        if (Entity != null) foreach (Collider c in toAdd) c.Added(Entity);
    }

    public void Remove(params Collider[] toRemove) {
        colliders = colliders.Except(toRemove).ToArray();
        foreach (Collider c in toRemove) c.Removed();
    }

    internal override void Added(Entity entity) {
        base.Added(entity);
        foreach (Collider c in colliders) c.Added(entity);
    }

    internal override void Removed() {
        base.Removed();
        foreach (Collider c in colliders) c.Removed();
    }

    public override float Left { get => colliders.Min(c => c.Left); set { float d = value - Left; foreach (Collider c in colliders) c.Position.X += d; } }
    public override float Top { get => colliders.Min(c => c.Top); set { float d = value - Top; foreach (Collider c in colliders) c.Position.Y += d; } }
    public override float Right { get => colliders.Max(c => c.Right); set => Left += value - Right; }
    public override float Bottom { get => colliders.Max(c => c.Bottom); set => Top += value - Bottom; }
    public override float Width { get => Right - Left; set => throw new NotSupportedException(); }
    public override float Height { get => Bottom - Top; set => throw new NotSupportedException(); }

    public override Collider Clone() => new ColliderList(colliders.Select(c => c.Clone()).ToArray());
    public override bool Collide(Vector2 point) => colliders.Any(c => c.Collide(point));
    public override bool Collide(Rectangle rect) => colliders.Any(c => c.Collide(rect));
    public override bool Collide(Vector2 from, Vector2 to) => colliders.Any(c => c.Collide(from, to));
    public override bool Collide(Hitbox hitbox) => colliders.Any(c => c.Collide(hitbox));
    public override bool Collide(Grid grid) => colliders.Any(c => c.Collide(grid));
    public override bool Collide(Circle circle) => colliders.Any(c => c.Collide(circle));
    public override bool Collide(ColliderList list) => colliders.Any(c => c.Collide(list));
}

internal static class Geometry {
    public static bool CircleHitsRect(Vector2 center, float radius, float x, float y, float w, float h) {
        float cx = MathHelper.Clamp(center.X, x, x + w), cy = MathHelper.Clamp(center.Y, y, y + h);
        return Vector2.DistanceSquared(center, new Vector2(cx, cy)) < radius * radius;
    }

    public static float DistanceToSegment(Vector2 p, Vector2 a, Vector2 b) {
        Vector2 ab = b - a;
        float t = ab == Vector2.Zero ? 0f : MathHelper.Clamp(Vector2.Dot(p - a, ab) / ab.LengthSquared(), 0f, 1f);
        return Vector2.Distance(p, a + ab * t);
    }

    private static bool SegmentsCross(Vector2 a, Vector2 b, Vector2 c, Vector2 d) {
        float Cross(Vector2 u, Vector2 v) => u.X * v.Y - u.Y * v.X;
        float den = Cross(b - a, d - c);
        if (den == 0f) return false;
        float t = Cross(c - a, d - c) / den, u = Cross(c - a, b - a) / den;
        return t >= 0f && t <= 1f && u >= 0f && u <= 1f;
    }

    public static bool SegmentHitsRect(Vector2 from, Vector2 to, float x, float y, float w, float h) {
        Vector2 tl = new(x, y), tr = new(x + w, y), bl = new(x, y + h), br = new(x + w, y + h);
        return SegmentsCross(from, to, tl, tr) || SegmentsCross(from, to, tr, br) || SegmentsCross(from, to, br, bl) || SegmentsCross(from, to, bl, tl);
    }
}

public static class Collide {
    public static bool Check(Entity a, Entity b) =>
        a != b && b.Collidable && a.Collider != null && b.Collider != null && a.Collider.Collide(b.Collider);

    public static bool Check(Entity a, Entity b, Vector2 at) {
        Vector2 old = a.Position;
        a.Position = at;
        try { return Check(a, b); } finally { a.Position = old; }
    }

    public static bool Check(Entity a, IEnumerable<Entity> b) => b.Any(e => Check(a, e));
    public static bool Check(Entity a, IEnumerable<Entity> b, Vector2 at) => b.ToList().Any(e => Check(a, e, at));
    public static Entity First(Entity a, IEnumerable<Entity> b) => b.FirstOrDefault(e => Check(a, e));
    public static Entity First(Entity a, IEnumerable<Entity> b, Vector2 at) => b.ToList().FirstOrDefault(e => Check(a, e, at));
    public static List<Entity> All(Entity a, IEnumerable<Entity> b) => b.Where(e => Check(a, e)).ToList();
    public static List<Entity> All(Entity a, IEnumerable<Entity> b, Vector2 at) => b.ToList().Where(e => Check(a, e, at)).ToList();
    public static bool CheckPoint(Entity a, Vector2 point) => a.Collider != null && a.Collider.Collide(point);
    public static bool CheckRect(Entity a, Rectangle rect) => a.Collider != null && a.Collider.Collide(rect);
    public static bool CheckLine(Entity a, Vector2 from, Vector2 to) => a.Collider != null && a.Collider.Collide(from, to);
    public static bool RectToCircle(Rectangle rect, Vector2 center, float radius) =>
        Geometry.CircleHitsRect(center, radius, rect.X, rect.Y, rect.Width, rect.Height);
    public static bool CircleToPoint(Vector2 center, float radius, Vector2 point) => Vector2.DistanceSquared(center, point) < radius * radius;
    public static bool RectToPoint(Rectangle rect, Vector2 point) => rect.Contains(point);
    public static bool LineCheck(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2) {
        float Cross(Vector2 u, Vector2 v) => u.X * v.Y - u.Y * v.X;
        float den = Cross(a2 - a1, b2 - b1);
        if (den == 0f) return false;
        float t = Cross(b1 - a1, b2 - b1) / den, u = Cross(b1 - a1, a2 - a1) / den;
        return t >= 0f && t <= 1f && u >= 0f && u <= 1f;
    }
}

/// <summary>A 2D array of cells with a default value.</summary>
public class VirtualMap<T> {
    private readonly T[,] cells;
    public int Columns { get; }
    public int Rows { get; }
    public T EmptyValue;

    public VirtualMap(int columns, int rows, T emptyValue = default) {
        Columns = columns;
        Rows = rows;
        EmptyValue = emptyValue;
        cells = new T[columns, rows];
        for (int x = 0; x < columns; x++)
            for (int y = 0; y < rows; y++)
                cells[x, y] = emptyValue;
    }

    public T this[int x, int y] {
        get => x >= 0 && y >= 0 && x < Columns && y < Rows ? cells[x, y] : EmptyValue;
        set { if (x >= 0 && y >= 0 && x < Columns && y < Rows) cells[x, y] = value; }
    }

    public T[,] ToArray() => (T[,])cells.Clone();
}
