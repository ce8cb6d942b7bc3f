/*
 * Floor node over a horizontal FallSpan that the agent walks along, plus the rules for linking it
 * to other nodes. ConnectionTo drops any candidate whose HeuristicPos is more than 400 units away,
 * then branches on the target type. Lower floors get a fall edge off either end, or a jump edge if
 * no fall works. Higher floors within 28 units get a jump edge from a computed takeoff span. Walls
 * get a jump from their foot, and grapple anchors get a grapple zone sampled along the floor. The
 * span, CheckSolid and DisableFlag set in the constructor drive the level state checks.
 */
using Celeste;
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Collections;
using System.Linq;
using static Celeste.Mod.SantasGifts25.Entities.LilacIsle.NavAgent.NavAgent;

namespace Celeste.Mod.SantasGifts25.Entities.LilacIsle.NavAgent;

public class AgentNavNodeFloor : AgentNavNode
{
    /// <summary>
    /// Span.Left and Span.Right bound the walkable x range and Span.Y is the floor height; all
    /// geometry in this class derives from it.
    /// </summary>
    public FallSpan Span;

    /// <summary>
    /// When set, the node is active only while solid lies under the span with a clear band above
    /// it, and the node reports itself as unstable.
    /// </summary>
    public bool CheckSolid;

    /// <summary>
    /// Session flag that disables the node; the empty string means no flag.
    /// </summary>
    public string DisableFlag = "";

    public AgentNavNodeFloor(int index, FallSpan span, bool checkSolid, string disableFlag = "")
    {
        // Travel time is the span width divided by 110; for example, a 220 wide span gives 2.
        TravelTime = (span.Right - span.Left) / 110f;
        HeuristicPos = span.Center;
        Index = index;
        Span = span;
        CheckSolid = checkSolid;
        DisableFlag = disableFlag;
    }

    public override void OnEntry(NavAgent alex)
    {
        // Entering a floor returns the agent to its normal movement state.
        alex.StateMachine.State = StNormal;
    }

    public override IEnumerator TraverseWithin(NavAgent alex, Vector2 point_within, Predicate<NavAgent> within_start)
    {
        // Each frame, set horizontal input toward point_within until within_start accepts the
        // agent; an x equal to the target counts as moving right.
        while (!within_start(alex))
        {
            alex.vInput.JoyX = point_within.X < alex.X ? -1 : 1;
            yield return null;
        }
        // Releases the stick so the agent stops walking once in position.
        alex.vInput.JoyX = 0;
    }

    public override bool FollowPlayerTo()
    {
        return true;
    }

    public override float DistanceTo(Vector2 point)
    {
        // Distance to the nearest point on the span line: clamp x into the span and keep Span.Y.
        // For example, span 0..100 at y 50 and point (130,50) gives 30.
        return (new Vector2(Math.Clamp(point.X, Span.Left, Span.Right), Span.Y) - point).Length();
    }

    public override void DebugRender(Camera camera)
    {
        // Disabled floors are drawn at 60 percent opacity.
        Draw.Line(new(Span.Left, Span.Y), new(Span.Right, Span.Y), Color.Lavender * (Disabled(Engine.Scene as Level) ? 0.6f : 1));
    }

    public override bool Within(NavAgent alex)
    {
        // The agent is on this floor when grounded, within 3 of the span height, and overlapping
        // the span horizontally.
        return alex.OnGround(1) && (MathF.Abs(alex.Y - Span.Y) <= 3) && alex.Right >= Span.Left && alex.Left <= Span.Right;
    }

    public override bool CollideCheck(Entity entity)
    {
        // Both collision tests use a 2 high strip running from one unit above Span.Y to one unit
        // below it.
        return entity.Collider.Collide(new Rectangle((int)Span.Left, (int)Span.Y - 1, (int)(Span.Right - Span.Left), 2));
    }

    public override bool CollideCheck(Rectangle rect)
    {
        return rect.Intersects(new Rectangle((int)Span.Left, (int)Span.Y - 1, (int)(Span.Right - Span.Left), 2));
    }

    public override bool ActiveCheck(Level level)
    {
        if (!CheckSolid)
            return true;
        // First require solid in the 3 high band starting at the floor height.
        var rect = new Rectangle((int)Span.Left, (int)Span.Y, (int)(Span.Right - Span.Left), 3);
        if (!level.CollideCheck<Solid>(rect))
            return false;
        // Then move the band up to just above the floor; solid there means the floor is covered,
        // so the node is inactive.
        rect.Y -= 3;
        return !level.CollideCheck<Solid>(rect);
    }

    public override bool Disabled(Level level)
    {
        // An empty flag disables nothing; otherwise the session flag decides.
        return DisableFlag != "" && level.Session.GetFlag(DisableFlag);
    }
    
    public override bool Unstable(Level level)
    {
        // Only floors that need solids present to exist count as unstable.
        return CheckSolid;
    }

    public override AgentNavEdge ConnectionTo(AgentNavNode next)
    {
        // Nodes more than 400 units apart never connect; comparing squared distances avoids a
        // square root.
        if (Vector2.DistanceSquared(next.HeuristicPos, HeuristicPos) > 400f * 400f)
            return null;
        Grid solids = (Engine.Scene as Level).SolidTiles.Grid;
        switch (next)
        {
            case AgentNavNodeFloor floor:

                // Larger Y is further down, so the target is lower and the code first tries
                // falling off either end.
                if (floor.Span.Y > Span.Y)
                {
                    // Takeoff points sit 4 units past each end of the span, at floor height.
                    Vector2 KLeft = new(Span.Left - 4, Span.Y), KRight = new(Span.Right + 4, Span.Y);
                    // A solid tile 2 units above the floor just past an end blocks stepping off
                    // that side, so no fall is tried there.
                    bool leftSolid = solids.Collide(new Vector2(Span.Left - 4, Span.Y - 2)), rightSolid = solids.Collide(new Vector2(Span.Right + 4, Span.Y - 2));
                    
                    // Fall range toward the target from each end, or null when that side is
                    // blocked.
                    FallSpan? sLeft = leftSolid ? null : NavAgent.GetFallRange(KLeft, floor.Span, false),
                        sRight = rightSolid ? null : NavAgent.GetFallRange(KRight, floor.Span, false);

                    // If exactly one side gives a valid range, the fall starts from that side's
                    // takeoff point (this branch and the next). If both are valid, the start span
                    // is the whole floor widened by 4 on each side.
                    if ((!sLeft.HasValue || !sLeft.Value.Valid()) && sRight.HasValue && sRight.Value.Valid())
                        return new AgentNavEdgeFall
                        {
                            From = this,
                            To = next,
                            StartPoints = FallSpan.From(KRight),
                            Target = floor.Span,
                            TimeCost = 1f,
                            Margin = 0.5f,
                        };
                    else if ((!sRight.HasValue || !sRight.Value.Valid()) && sLeft.HasValue && sLeft.Value.Valid())
                        return new AgentNavEdgeFall
                        {
                            From = this,
                            To = next,
                            StartPoints = FallSpan.From(KLeft),
                            Target = floor.Span,
                            TimeCost = 1f,
                            Margin = 0.5f,
                        };
                    else if ((sLeft.HasValue && sLeft.Value.Valid()) || (sRight.HasValue && sRight.Value.Valid()))
                        return new AgentNavEdgeFall
                        {
                            From = this,
                            To = next,
                            StartPoints = new()
                            {
                                Left = Span.Left - 4,
                                Right = Span.Right + 4,
                                Y = Span.Y,
                            },
                            Target = floor.Span,
                            TimeCost = 1f,
                            Margin = 0.5f,
                        };
                    else
                    {
                        // No fall works, so try a jump from the near edge when the target lies
                        // wholly to the right; any non-null range is accepted here without a Valid
                        // check.
                        if (floor.Span.Left >= Span.Right)
                        {
                            // Zero-width start span at the right edge.
                            FallSpan from = new FallSpan
                            {
                                Left = Span.Right,
                                Right = Span.Right,
                                Y = Span.Y,
                            };
                            // A non-null range gives a jump edge whose Margin is 6 instead of 3
                            // when a solid tile blocks just past that edge.
                            if (NavAgent.GetFallRange(new(Span.Right, Span.Y), floor.Span, true) != null)
                                return new AgentNavEdgeJump()
                                {
                                    From = this,
                                    To = next,
                                    StartPoints = from,

                                    Target = floor.Span,
                                    TimeCost = 1f,
                                    Margin = rightSolid ? 6f : 3f,
                                };
                        }
                        else if (floor.Span.Right <= Span.Left)
                        {
                            // Mirror of the case above for a target wholly to the left, jumping
                            // from the left edge.
                            FallSpan from = new FallSpan
                            {
                                Left = Span.Left,
                                Right = Span.Left,
                                Y = Span.Y,
                            };
                            if (NavAgent.GetFallRange(new(Span.Left, Span.Y), floor.Span, true) != null)
                                return new AgentNavEdgeJump()
                                {
                                    From = this,
                                    To = next,
                                    StartPoints = from,

                                    Target = floor.Span,
                                    TimeCost = 1f,
                                    Margin = leftSolid ? 6f : 3f,
                                };
                        }
                        // A lower target that overlaps horizontally and cannot be reached by
                        // falling gets no edge.
                        return null;
                    }
                }
                else
                {
                    // This branch also covers targets at equal height; anything more than 28 units
                    // above is out of jump reach.
                    if (floor.Span.Y < Span.Y - 28f)
                        return null;

                    // A higher floor that extends past this one on both sides overhangs it, so no
                    // edge is made.
                    if (floor.Span.Left < Span.Left && floor.Span.Right > Span.Right && floor.Span.Y < Span.Y)
                        return null;
                    // KLeft is 10 past the target's right end but not left of this span. KRight is
                    // 10 before the target's left end but not right of this span. For example,
                    // span 0..200 and target 150..300 give KRight.X = min(200, 140) = 140.
                    Vector2 KLeft = new(MathF.Max(Span.Left, floor.Span.Right + 10), Span.Y), KRight = new(MathF.Min(Span.Right, floor.Span.Left - 10), Span.Y);
                    // When CheckEdge finds solid at a takeoff point, move that point 4 units away
                    // from the target's side.
                    if (CheckEdge(KLeft.X, KLeft.Y))
                        KLeft.X += 4;
                    if (CheckEdge(KRight.X, KRight.Y))
                        KRight.X -= 4;

                    // Both ranges are computed up front; only the one on the target's side is used
                    // below.
                    FallSpan? sLeft = NavAgent.GetFallRange(KLeft, floor.Span, true);
                    FallSpan? sRight = NavAgent.GetFallRange(KRight, floor.Span, true);

                    // Target wholly to the left: jump from KLeft only if its range is valid.
                    // Margin is 8 rather than 5 when CheckEdge still finds solid there.
                    if (floor.Span.Right <= Span.Left)
                    {
                        if (!sLeft.HasValue || !sLeft.Value.Valid())
                            return null;

                        return new AgentNavEdgeJump()
                        {
                            From = this,
                            To = next,
                            StartPoints = FallSpan.From(KLeft),
                            Target = floor.Span,
                            Margin = CheckEdge(KLeft.X, KLeft.Y) ? 8 : 5f,
                            TimeCost = 1f,
                        };
                    }
                    else if (floor.Span.Left >= Span.Right)
                    {
                        // Mirror for a target wholly to the right, gated on the KRight range.
                        if (!sRight.HasValue || !sRight.Value.Valid())
                            return null;

                        return new AgentNavEdgeJump()
                        {
                            From = this,
                            To = next,
                            StartPoints = FallSpan.From(KRight),
                            Target = floor.Span,
                            Margin = CheckEdge(KRight.X, KRight.Y) ? 8 : 5f,
                            TimeCost = 1f,
                        };
                    }
                    else
                    {
                        // For an overlapping target, the start span runs from KRight to KLeft,
                        // with margin 10 and no range check. For example, span 0..200 under target
                        // 50..150 gives 40..160 before any CheckEdge shift.
                        return new AgentNavEdgeJump()
                        {
                            From = this,
                            To = next,
                            StartPoints = new()
                            {
                                Left = KRight.X,
                                Right = KLeft.X,
                                Y = Span.Y,
                            },
                            Target = floor.Span,
                            Margin = 10f,
                            TimeCost = 1f,
                        };
                    }
                }
            case AgentNavNodeWall wall:
                // Wall whose solid lies to the left of its line (IntoWall -1).
                if ((int)wall.Span.IntoWall == -1)
                {
                    // A wall hanging down from this floor's own right end is the same block's
                    // side, so no edge is made.
                    if (MathF.Abs(wall.Span.X - Span.Right) < 2 && MathF.Abs(wall.Span.Top - Span.Y) < 2f)
                        return null;

                    // A wall foot within 2 units of this floor's left end gives a jump from 4
                    // units right of the wall at its foot, aimed at the span GetBottomFall
                    // returns.
                    if (MathF.Abs(wall.Span.X - Span.Left) < 2 && MathF.Abs(wall.Span.Bottom - Span.Y) < 2f)
                        return new AgentNavEdgeJump
                        {
                            From = this,
                            To = next,
                            StartPoints = new()
                            {
                                Left = wall.Span.X + 4,
                                Right = wall.Span.X + 4,
                                Y = wall.Span.Bottom,
                            },
                            Target = wall.Span.GetBottomFall(),
                            TimeCost = 1f,
                        };

                    if (Span.Right < wall.Span.X)
                        return null;

                    if (wall.Span.Bottom < Span.Y - 24)
                        return null;
                }
                // Mirror for a wall with solid to the right. A wall at the left end gets no edge;
                // a foot at the right end gives a jump from 4 units left of the wall.
                if (wall.Span.IntoWall == Facings.Right)
                {
                    if (MathF.Abs(wall.Span.X - Span.Left) < 2 && MathF.Abs(wall.Span.Top - Span.Y) < 2f)
                        return null;

                    if (MathF.Abs(wall.Span.X - Span.Right) < 2 && MathF.Abs(wall.Span.Bottom - Span.Y) < 2f)
                        return new AgentNavEdgeJump
                        {
                            From = this,
                            To = next,
                            StartPoints = new()
                            {
                                Left = wall.Span.X - 4,
                                Right = wall.Span.X - 4,
                                Y = wall.Span.Bottom,
                            },
                            Target = wall.Span.GetBottomFall(),
                            TimeCost = 1f,
                        };
                }
                // Any other wall layout yields no edge.
                break;
            case AgentNavNodeGrapple grapple:
                // Scan from the left in 16 unit steps for the first point, one unit above the
                // floor, that is within 150 of the anchor with no solid tile on the line between
                // them.
                float GSpanStart = Span.Left;
                for (; GSpanStart <= Span.Right; GSpanStart += 16)
                    if (Vector2.Distance(grapple.Position, new(GSpanStart, Span.Y - 1)) <= (150f) && !solids.Collide(new(GSpanStart, Span.Y - 1), grapple.Position))
                        break;

                // Give up if no point was found (the loop then ends past Span.Right) or the first
                // one lies within 8 of the right end.
                if (GSpanStart >= Span.Right - 8)
                    return null;

                // Scan back from the right end the same way, stopping no earlier than GSpanStart.
                float GSpanEnd = Span.Right;
                for (; GSpanEnd >= GSpanStart; GSpanEnd -= 16)
                    if (Vector2.Distance(grapple.Position, new(GSpanEnd, Span.Y - 1)) <= (150f) && !solids.Collide(new(GSpanEnd, Span.Y - 1), grapple.Position))
                        break;

                // Require at least 8 units between the two points.
                if (GSpanEnd < GSpanStart + 8)
                    return null;

                // The zone is the found range trimmed by 2 at each end, as a 2 high strip around
                // the floor line. For example, start 16 and end 96 give x 18..94.
                return new AgentNavEdgeGrapple
                {
                    From = this,
                    To = grapple,
                    GrappleZone = new Rectangle((int)GSpanStart + 2, (int)(Span.Y) - 1, (int)(GSpanEnd - GSpanStart) - 4, 2),
                };
        }
        // Node types not handled above never connect.
        return null;
    }
}
