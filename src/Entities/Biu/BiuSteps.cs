using Microsoft.Xna.Framework;
using System;

namespace Celeste.Mod.SantasGifts25.Entities.Biu;

/// <summary>
/// A piece sliding from one cell to another. The position is a function of p (0 = from, 1 = to),
/// so the same step plays forward for a move and backward for its undo.
/// </summary>
public class MoveStep(SokobanObj obj, Vector2 from, Vector2 to) : IRunnableWrapper
{
    public readonly SokobanObj Obj = obj;
    public readonly Vector2 From = from;
    public readonly Vector2 To = to;

    /// <summary>Returns whether the step stands at its end for the direction it runs in.</summary>
    public bool Run(float p, bool reverse)
    {
        Obj.Position = Vector2.Lerp(From, To, p);
        return reverse ? p <= 0f : p >= 1f;
    }
}

/// <summary>
/// A piece appearing or going (a cleared tile, a blown-up bomb or wall). It takes its new state
/// when the move ends (p = 1) and has its old one before that, so an undo brings it back. The
/// effect, if any, plays once each time the step ends going forward.
/// </summary>
public class PresenceStep(SokobanObj obj, bool presentAfter, Action effect = null) : IRunnableWrapper
{
    public readonly SokobanObj Obj = obj;
    public readonly bool PresentAfter = presentAfter;
    private bool played;

    public bool Run(float p, bool reverse)
    {
        bool done = p >= 1f;
        Obj.Visible = Obj.Collidable = done ? PresentAfter : !PresentAfter;
        if (done && !reverse && !played)
            effect?.Invoke();
        played = done;
        return reverse ? p <= 0f : done;
    }
}
