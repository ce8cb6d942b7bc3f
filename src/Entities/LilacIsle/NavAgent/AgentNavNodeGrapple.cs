/*
 * Grapple anchor node: a point the agent hooks onto, falls from, or grapples between. Entering
 * starts a grapple unless one is already underway. The steering coroutine waits for the grapple to
 * finish before handing control back. Links go only to lower floors, by falling, and to other
 * anchors within 150 units with no solid tile between.
 */
using Celeste;
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Collections;
using static Celeste.Mod.SantasGifts25.Entities.LilacIsle.NavAgent.NavAgent;

namespace Celeste.Mod.SantasGifts25.Entities.LilacIsle.NavAgent;

public class AgentNavNodeGrapple : AgentNavNode
{
    public Vector2 Position;

    public AgentNavNodeGrapple(int index, Vector2 point)
    {
        Index = index;
        // The anchor point also serves as the heuristic position, and each anchor has a flat
        // travel time of 4.
        HeuristicPos = Position = point;
        TravelTime = 4f;
    }

    public override void OnEntry(NavAgent alex)
    {
        // Avoids restarting a grapple the agent is already flying or hanging on.
        if (alex.StateMachine.State != StGrappling && alex.StateMachine.State != StOnGrapple)
            alex.GrappleTo(Position);
    }

    public override bool FollowPlayerTo()
    {
        return true;
    }

    public override IEnumerator TraverseWithin(NavAgent alex, Vector2 point_within, Predicate<NavAgent> c)
    {
        // Wait while the hook travels, pause a quarter second if the agent is left hanging, then
        // wait until c accepts the agent.
        while (alex.StateMachine.State == StGrappling)
            yield return null;
        if (alex.StateMachine.State == StOnGrapple)
        {
            yield return 0.25f;
        }
        while (!c(alex))
        {
            yield return null;
        }
    }

    public override bool ActiveCheck(Level level)
    {
        return !level.CollideCheck<Solid>(Position);
    }
    
    public override bool Unstable(Level level)
    {
        return false;
    }
    
    public override float DistanceTo(Vector2 point)
    {
        return Vector2.Distance(point, Position);
    }

    public override void DebugRender(Camera camera)
    {
        Draw.Circle(Position, 8, Color.Lavender, 6);
        Draw.Circle(Position, 150, Color.Lavender, 7);
    }

    public override bool Within(NavAgent alex)
    {
        if (alex.StateMachine.State == StOnGrapple || alex.StateMachine.State == StGrappling)
        {
            // While grappling, membership means the hook point is within 4 units of this anchor.
            return Vector2.Distance(alex.GrapplePoint, Position) < 4;
        }
        // Otherwise the anchor counts when it lies straight above or below the agent, or on the
        // side it faces, within 150 units and with no solid in between.
        if (alex.StateMachine.State == StOnGrapple || (int)alex.Facing == Math.Sign(Position.X - alex.X) || Position.X == alex.X)
        {
            if (Vector2.Distance(alex.Center, Position) < 150f)
            {
                return !alex.Scene.CollideCheck<Solid>(alex.Center, Position);
            }
        }
        return false;
    }

    public override bool CollideCheck(Entity entity)
    {
        return false;
    }

    public override bool Disabled(Level level)
    {
        // An anchor inside a solid is disabled, and ActiveCheck also reports it inactive.
        return level.CollideCheck<Solid>(Position);
    }

    public override bool CollideCheck(Rectangle rect)
    {
        // Point-in-rectangle test with inclusive edges.
        return rect.Left <= Position.X && rect.Right >= Position.X &&
            rect.Top <= Position.Y && rect.Bottom >= Position.Y;
    }

    public override AgentNavEdge ConnectionTo(AgentNavNode next)
    {
        // Same 400 unit cutoff as the other node types.
        if (Vector2.DistanceSquared(next.HeuristicPos, Position) > 400f * 400f)
            return null;
        switch (next)
        {
            case AgentNavNodeFloor floor:
                if (floor.Span.Y > Position.Y)
                {
                    // Only a null range is rejected; Valid is not checked here.
                    var sSpan = NavAgent.GetFallRange(Position, floor.Span, false);
                    if (!sSpan.HasValue)
                        return null;

                    // The fall starts anywhere within 4 units either side of the anchor at its
                    // height, with margin 10.
                    return new AgentNavEdgeFall
                    {
                        From = this,
                        To = floor,
                        StartPoints = new()
                        {
                            Left = Position.X - 4,
                            Right = Position.X + 4,
                            Y = Position.Y,
                        },
                        Target = floor.Span,
                        TimeCost = 1f,
                        Margin = 10f,
                    };
                }
                break;
            case AgentNavNodeGrapple grapple:
                // Anchors within 150 units with no solid tile on the line link by grapple from an
                // 8 by 8 box centred on this anchor.
                if ((grapple.Position - Position).Length() < 150 && !(Engine.Scene as Level).SolidTiles.Grid.Collide(Position, grapple.Position))
                {
                    return new AgentNavEdgeGrapple
                    {
                        From = this,
                        To = grapple,
                        GrappleZone = new Rectangle((int)Position.X - 4, (int)Position.Y - 4, 8, 8),
                    };
                }
                break;
        }
        return null;
    }
}
