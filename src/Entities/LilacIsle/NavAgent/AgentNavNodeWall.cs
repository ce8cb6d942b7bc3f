/*
 * Wall node over a vertical ClimbSpan that the agent climbs while grabbing. Entering switches to
 * the climb state, faces the agent into the wall and steps it against the wall. The coroutine
 * holds grab and pushes vertical input toward the target point. Links go to floors at the wall's
 * top (climb up) or foot (overlap), and to grapple anchors on the open side that are reachable
 * from some point along the wall.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Collections;
using static Celeste.Mod.SantasGifts25.Entities.LilacIsle.NavAgent.NavAgent;

namespace Celeste.Mod.SantasGifts25.Entities.LilacIsle.NavAgent;

public class AgentNavNodeWall : AgentNavNode
{
    /// <summary>
    /// X is the wall line, Top is the smaller Y, and IntoWall is the side the solid is on.
    /// </summary>
    public ClimbSpan Span;

    public AgentNavNodeWall(int index, ClimbSpan span)
    {
        // Height divided by 45, made positive because Top is the smaller Y; for example, Top 100
        // and Bottom 190 give 2.
        TravelTime = (span.Top - span.Bottom) / -45f;
        HeuristicPos = new(span.X, (span.Top + span.Bottom) * 0.5f);
        Span = span;
        Index = index;
    }

    public override void OnEntry(NavAgent alex)
    {
        alex.StateMachine.State = StClimb;
        alex.Facing = Span.IntoWall;
        // Move up to 4 units toward the wall so the agent touches it, then clear horizontal speed.
        alex.MoveH((int)Span.IntoWall * 4);
        alex.Speed.X = 0f;
    }

    public override bool FollowPlayerTo()
    {
        return false;
    }

    public override IEnumerator TraverseWithin(NavAgent alex, Vector2 point_within, Predicate<NavAgent> within_start)
    {
        // Grab is held for the whole climb and stays set when the coroutine ends.
        alex.vInput.GrabCheck = true;

        while (true)
        {
            // dy is measured every frame, so Math.Sign gives -1 to climb up, 1 to climb down and 0
            // when level.
            var dy = point_within.Y - alex.Y;
            if (within_start(alex))
            {
                alex.vInput.JoyY = 0;
                yield break;
            }
            alex.vInput.JoyY = Math.Sign(dy);
            yield return null;
        }
    }

    public override float DistanceTo(Vector2 point)
    {
        // Distance to the nearest point on the wall line, with Y clamped into Top..Bottom.
        return (new Vector2(Span.X, Math.Clamp(point.Y, Span.Top, Span.Bottom)) - point).Length();
    }

    public override void DebugRender(Camera camera)
    {
        Draw.Line(new(Span.X, Span.Top), new(Span.X, Span.Bottom), Color.Lavender);
        float m = (Span.Top + Span.Bottom) / 2f;
        // Draws a 4 unit tick from the midpoint toward the solid side.
        Draw.Line(new(Span.X, m), new(Span.X + 4 * (int)Span.IntoWall, m), Color.Lavender);
    }

    public override bool Within(NavAgent alex)
    {
        // Membership needs three things: grab held, overlap with a 4 wide box around the wall line
        // from 1 below Top to 3 above Bottom, and solid one unit toward IntoWall.
        return alex.vInput.GrabCheck && 
            alex.Collider.Collide(new Rectangle((int)Span.X - 2, (int)Span.Top + 1, 4, (int)Span.Bottom - (int)Span.Top - 4)) &&
            alex.CollideCheck<Solid>(alex.Position + (int)Span.IntoWall * Vector2.UnitX);
    }

    public override bool CollideCheck(Entity entity)
    {
        return false;
    }

    public override bool CollideCheck(Rectangle rect)
    {
        return rect.Intersects(new Rectangle((int)Span.X - 2, (int)Span.Top + 1, 4, (int)Span.Bottom - (int)Span.Top - 4));
    }

    public override bool ActiveCheck(Level level)
    {
        // Walls are always active
        return true;
    }
    
    public override bool Disabled(Level level)
    {
        return false;
    }
    
    public override bool Unstable(Level level)
    {
        return false;
    }
    
    public override AgentNavEdge ConnectionTo(AgentNavNode next)
    {
        // Same 400 unit cutoff as the other node types.
        if (Vector2.DistanceSquared(next.HeuristicPos, HeuristicPos) > 400f * 400f)
            return null;
        switch (next)
        {
            case AgentNavNodeFloor floor:
                // With solid to the left, a top meeting the floor's right end gives a climb onto
                // it. A foot within 4 of the floor's left end gives an overlap edge at a point
                // just inside the wall line.
                if ((int)Span.IntoWall == -1)
                {
                    if (MathF.Abs(Span.X - floor.Span.Right) < 2 && MathF.Abs(Span.Top - floor.Span.Y) < 2f)
                        return new AgentNavEdgeClimbUp
                        {
                            From = this,
                            To = next,
                        };
                    if (MathF.Abs(Span.X - floor.Span.Left) < 4 && MathF.Abs(Span.Bottom - floor.Span.Y) < 4f)
                        return new AgentNavEdgeOverlap
                        {
                            From = this,
                            To = next,
                            Overlap = new Vector2(Span.X + 1, floor.Span.Y - 1),
                        };
                }
                // Mirror for solid to the right, with the floor ends swapped and the overlap point
                // 1 unit left of the wall line.
                if (Span.IntoWall == Facings.Right)
                {
                    if (MathF.Abs(Span.X - floor.Span.Left) < 2 && MathF.Abs(Span.Top - floor.Span.Y) < 2f)
                        return new AgentNavEdgeClimbUp
                        {
                            From = this,
                            To = next,
                        };
                    if (MathF.Abs(Span.X - floor.Span.Right) < 4 && MathF.Abs(Span.Bottom - floor.Span.Y) < 4f)
                        return new AgentNavEdgeOverlap
                        {
                            From = this,
                            To = next,
                            Overlap = new Vector2(Span.X - 1, floor.Span.Y - 1),
                        };
                }
                break;
            case AgentNavNodeGrapple grapple:
                // Anchors on the IntoWall side, behind the wall, are skipped; an anchor exactly on
                // the wall line is not.
                if ((int)Span.IntoWall == Math.Sign(grapple.Position.X - Span.X))
                    return null;
                Grid solids = (Engine.Scene as Level).SolidTiles.Grid;

                float GSpanStart = Span.Top;
                for (; GSpanStart <= Span.Bottom; GSpanStart += 16)
                {
                    // Sample one unit off the wall on the open side every 16 units from Top, until
                    // a point lies within 150 of the anchor with no solid tile between them.
                    var offWall = new Vector2(Span.X - (int)Span.IntoWall, GSpanStart);
                    if ((offWall - grapple.Position).Length() < 150 && !solids.Collide(offWall, grapple.Position))
                        break;
                }
                // Reject if no point was found or the first one lies within 6 of Bottom.
                if (GSpanStart > Span.Bottom - 6)
                    return null;

                // Scan up from Bottom the same way, no further than GSpanStart, then require 6
                // units between the two points.
                float GSpanEnd = Span.Bottom;
                for (; GSpanEnd >= GSpanStart; GSpanEnd -= 16)
                {
                    var offWall = new Vector2(Span.X - (int)Span.IntoWall, GSpanEnd);
                    if ((offWall - grapple.Position).Length() < 150 && !solids.Collide(offWall, grapple.Position))
                        break;
                }
                if (GSpanEnd < GSpanStart + 6)
                    return null;

                // The zone is a 2 wide strip straddling the wall line, trimmed by 2 at each end;
                // for example, start 100 and end 164 give y 102..162.
                return new AgentNavEdgeGrapple
                {
                    From = this,
                    To = grapple,
                    GrappleZone = new Rectangle((int)(Span.X - 1), (int)(GSpanStart) + 2, 2, (int)(GSpanEnd - GSpanStart) - 4),
                };
        }
        return null;
    }
}
