using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Entities.Biu;

/// <summary>
/// A burst of confetti at a point of the Biu board when the puzzle is won: pieces fly up and out,
/// fall and fade, and the entity removes itself when the last one is gone. BiuManager draws it
/// into its buffer through Draw.
/// </summary>
public class ConfettiRenderer : Entity
{
    public const int Count = 24;
    public const float Gravity = 160f;
    public const float Life = 1.5f;

    private static readonly Color[] colors = [Calc.HexToColor("fe2074"), Calc.HexToColor("205efe"), Calc.HexToColor("cefe20"), Calc.HexToColor("fedd20")];

    private struct Piece
    {
        public Vector2 Position;
        public Vector2 Speed;
        public Color Color;
        public float Life;
    }

    private readonly Piece[] pieces = new Piece[Count];

    public ConfettiRenderer(Vector2 position) : base(position)
    {
        for (int i = 0; i < Count; i++)
        {
            pieces[i] = new Piece
            {
                Position = position,
                // Upward, within 60° either side of straight up.
                Speed = Calc.AngleToVector(-MathHelper.PiOver2 + Calc.Range(Calc.Random, -1f, 1f) * MathHelper.Pi / 3f, Calc.Range(Calc.Random, 40f, 120f)),
                Color = colors[i % colors.Length],
                Life = Life * Calc.Range(Calc.Random, 0.6f, 1f)
            };
        }
    }

    public override void Update()
    {
        base.Update();
        bool any = false;
        for (int i = 0; i < Count; i++)
        {
            ref Piece piece = ref pieces[i];
            if (piece.Life <= 0f)
                continue;
            piece.Life -= Engine.DeltaTime;
            piece.Speed.Y += Gravity * Engine.DeltaTime;
            piece.Position += piece.Speed * Engine.DeltaTime;
            any |= piece.Life > 0f;
        }
        if (!any)
            RemoveSelf();
    }

    public void Draw()
    {
        foreach (Piece piece in pieces)
        {
            if (piece.Life > 0f)
                Monocle.Draw.Rect(piece.Position, 2f, 2f, piece.Color * MathHelper.Clamp(piece.Life / Life * 2f, 0f, 1f));
        }
    }
}
