/*
 * Edges of the agent's navigation graph, with one subclass per way of moving between two nodes.
 * Connect fills an n-by-n matrix by asking every ordered pair of distinct nodes for a connection,
 * leaving the diagonal empty. Each edge supplies a start point the agent walks to and a test for
 * being close enough to begin. It also supplies a coroutine that drives the agent until it is
 * inside the target node, and a time cost that defaults to 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Entities.LilacIsle.NavAgent;

public abstract class AgentNavEdge
{
    public static AgentNavEdge[,] Connect(List<AgentNavNode> nodes)
    {
        AgentNavEdge[,] result = new AgentNavEdge[nodes.Count, nodes.Count];
        for (int n = 0; n < nodes.Count; n++)
        {
            // Starting o at n + 1 visits each pair once, computing both directions inside.
            for (int o = n + 1; o < nodes.Count; o++)
            {
                result[n, o] = nodes[n].ConnectionTo(nodes[o]);
                result[o, n] = nodes[o].ConnectionTo(nodes[n]);
            }
        }
        return result;
    }

    public abstract IEnumerator TraverseThrough(NavAgent alex);
    public abstract void DebugRender(Camera camera);
    public abstract Vector2 StartPoint(NavAgent alex);
    public abstract bool WithinStartPoint(NavAgent alex);
    /// <summary>
    /// Zero unless a subclass constructor sets it: grapple 3, climb-up 1.2, overlap 0.5.
    /// </summary>
    public float TimeCost { get; set; } = 0f;
    public AgentNavNode From;
    public AgentNavNode To;
    /// <summary>
    /// Horizontal tolerance for the span-based WithinStartPoint checks; with start X 100 and Margin
    /// 3, X 102.5 counts and X 103 does not.
    /// </summary>
    public float Margin = 3;
}

public class AgentNavEdgeFall : AgentNavEdge
{
    public NavAgent.FallSpan Target;
    public NavAgent.FallSpan StartPoints;

    public override IEnumerator TraverseThrough(NavAgent alex)
    {
        alex.StateMachine.State = NavAgent.StNormal;
        // Grab is held only when the destination is a wall node.
        alex.vInput.GrabCheck = To is AgentNavNodeWall;
        while (!To.Within(alex))
        {
            // Steers only while the agent's box sticks out past the target span; once fully
            // inside, horizontal input is released and it just falls.
            if (alex.Left < Target.Left)
                alex.vInput.JoyX = 1;
            else if (alex.Right > Target.Right)
                alex.vInput.JoyX = -1;
            else
                alex.vInput.JoyX = 0;
            yield return null;
        }
    }

    public override Vector2 StartPoint(NavAgent alex)
    {
        float distLeft = MathF.Abs(StartPoints.Left - alex.X),
            distRight = MathF.Abs(StartPoints.Right - alex.X);
        // Nearer end of the start span; a tie picks the right end.
        if (distLeft < distRight)
            return new Vector2(StartPoints.Left, StartPoints.Y);
        else
            return new Vector2(StartPoints.Right, StartPoints.Y);
    }

    public override void DebugRender(Camera camera)
    {
        Draw.Line(StartPoints.Center, Target.Center, Color.Blue);
    }

    public override bool WithinStartPoint(NavAgent alex)
    {
        return MathF.Abs(StartPoint(alex).X - alex.X) < Margin;
    }
}

public class AgentNavEdgeJump : AgentNavEdge
{
    public NavAgent.FallSpan Target;
    public NavAgent.FallSpan StartPoints;

    public override IEnumerator TraverseThrough(NavAgent alex)
    {
        alex.vInput.GrabCheck = To is AgentNavNodeWall;
        alex.vInput.PressJump();
        while (!To.Within(alex))
        {
            // While jump is held and still rising, the position is projected one full X step and a
            // tenth of the Y step ahead; if that point can fall onto the floor span, releasing
            // jump cuts the rise short.
            if (alex.vInput.JumpCheck && alex.varJumpTimer > 0 && alex.Speed.Y < 0)
            {
                if (To is AgentNavNodeFloor fl)
                {
                    if (NavAgent.GetFallRange(new Vector2(alex.X + alex.Speed.X, alex.Y + alex.Speed.Y * 0.1f), fl.Span,
                            false).HasValue)
                    {
                        alex.vInput.JumpCheck = false;
                    }
                }
            }

            if (alex.Left < Target.Left)
                alex.vInput.JoyX = 1;
            else if (alex.Right > Target.Right)
                alex.vInput.JoyX = -1;
            else
                alex.vInput.JoyX = 0;
            yield return null;
        }
    }

    public override Vector2 StartPoint(NavAgent alex)
    {
        float distLeft = MathF.Abs(StartPoints.Left - alex.X),
            distRight = MathF.Abs(StartPoints.Right - alex.X);
        if (distLeft < distRight)
            return new Vector2(StartPoints.Left, StartPoints.Y);
        else
            return new Vector2(StartPoints.Right, StartPoints.Y);
    }

    public override void DebugRender(Camera camera)
    {
        Draw.Line(StartPoints.Center, Target.Center, Color.Blue);
    }

    public override bool WithinStartPoint(NavAgent alex)
    {
        return MathF.Abs(StartPoint(alex).X - alex.X) < Margin;
    }
}

public class AgentNavEdgeGrapple : AgentNavEdge
{
    public Rectangle GrappleZone;

    public AgentNavEdgeGrapple()
    {
        TimeCost = 3;
    }

    public override IEnumerator TraverseThrough(NavAgent alex)
    {
        // Chaining from one grapple point to another waits until no solid lies on the line between
        // the two nodes.
        while ((From is AgentNavNodeGrapple && alex.Scene.CollideCheck<Solid>(From.HeuristicPos, To.HeuristicPos)))
        {
            yield return null;
        }
        alex.GrappleTo((To as AgentNavNodeGrapple).Position);
        // One frame passes before polling, then the edge lasts as long as the agent stays in the
        // grappling state.
        yield return null;
        while (alex.StateMachine.State == NavAgent.StGrappling)
        {
            yield return null;
        }
    }

    public override void DebugRender(Camera camera)
    {
        AgentNavNodeGrapple To = this.To as AgentNavNodeGrapple;

        Draw.Line(To.Position, new Vector2(GrappleZone.Left, GrappleZone.Top), Color.Blue * 0.2f);
        Draw.Line(To.Position, new Vector2(GrappleZone.Right, GrappleZone.Top), Color.Blue * 0.2f);
        Draw.Line(To.Position, new Vector2(GrappleZone.Left, GrappleZone.Bottom), Color.Blue * 0.2f);
        Draw.Line(To.Position, new Vector2(GrappleZone.Right, GrappleZone.Bottom), Color.Blue * 0.2f);
        Draw.Rect(GrappleZone, Color.Blue);
    }

    public override Vector2 StartPoint(NavAgent alex)
    {
        return alex.Position.Clamp(GrappleZone.Left, GrappleZone.Top, GrappleZone.Right, GrappleZone.Bottom);
    }

    public override bool WithinStartPoint(NavAgent alex)
    {
        // Starting from a grapple node needs no positioning; otherwise the agent's collider must
        // overlap the zone.
        return From is AgentNavNodeGrapple || alex.Collider.Collide(GrappleZone);
    }
}

public class AgentNavEdgeOverlap : AgentNavEdge
{
    public Vector2 Overlap;

    public AgentNavEdgeOverlap()
    {
        Margin = 2;
        TimeCost = .5f;
    }

    public override Vector2 StartPoint(NavAgent alex)
    {
        return Overlap;
    }

    /// <summary>
    /// Only sets grab for a wall destination and yields once; the node switch happens without any
    /// movement.
    /// </summary>
    public override IEnumerator TraverseThrough(NavAgent alex)
    {
        alex.vInput.GrabCheck = To is AgentNavNodeWall;
        yield return null;
    }

    public override void DebugRender(Camera camera)
    {
        Draw.Point(Overlap,Color.Blue);
    }

    public override bool WithinStartPoint(NavAgent alex)
    {
        // Box test around the overlap point: up to 5 units off horizontally and 11 vertically,
        // both inclusive.
        if (MathF.Abs(alex.X - Overlap.X) > 5)
            return false;
        if (MathF.Abs(alex.Y - Overlap.Y) > 11)
            return false;
        return true;
    }
}

public class AgentNavEdgeClimbUp : AgentNavEdge
{
    public AgentNavEdgeClimbUp()
    {
        Margin = 2;
        TimeCost = 1.2f;
    }

    public override Vector2 StartPoint(NavAgent alex)
    {
        AgentNavNodeWall wall = From as AgentNavNodeWall;
        return new Vector2(wall.Span.X, wall.Span.Top + 1);
    }

    public override bool WithinStartPoint(NavAgent alex)
    {
        AgentNavNodeWall wall = From as AgentNavNodeWall;
        // Ready once the agent's Y has reached the wall top or above.
        return alex.Y - wall.Span.Top <= 0;
    }

    public override IEnumerator TraverseThrough(NavAgent alex)
    {
        alex.vInput.GrabCheck = true;
        alex.StateMachine.State = NavAgent.StDummy;
        var wall = From as AgentNavNodeWall;
        var floor = To as AgentNavNodeFloor;
        // In the dummy state the agent moves only through the MoveH/MoveV calls below, rising at
        // 45 and pushing 20 into the wall.
        alex.Speed.Y = -45;
        alex.Speed.X = (int)wall.Span.IntoWall * 20;
        alex.vInput.JoyX = (int)wall.Span.IntoWall;
        // Climbs while a solid is still one unit into the wall and the agent hasn't cleared the
        // floor's near edge (for a right-side wall, its left edge still left of the floor's Left);
        // clearing the edge or losing the wall ends the climb.
        while ((alex.CollideCheck<Solid>(alex.Position + ((int)wall.Span.IntoWall * Vector2.UnitX))))
        {
            if ((wall.Span.IntoWall == Facings.Right) ? (alex.Left < floor.Span.Left) : (alex.Right > floor.Span.Right))
            {
                alex.Speed.X = (int)wall.Span.IntoWall * 20;
                alex.MoveH(alex.Speed.X * Engine.DeltaTime);
                alex.MoveV(alex.Speed.Y * Engine.DeltaTime);
                yield return null;
                continue;
            }
            break;
        }

        alex.Sprite.Play("jump");
        alex.StateMachine.State = NavAgent.StNormal;
        alex.vInput.GrabCheck = false;
        // Airborne, the agent steers until it lands. For IntoWall -1 on a floor spanning 0 to 100,
        // it moves right until its right edge reaches 84 and left if its left edge passes 96; on a
        // 0 to 10 floor the right target becomes 4, since Max picks the larger bound.
        while (!alex.OnGround())
        {
            if ((int)wall.Span.IntoWall == -1)
            {
                if (alex.Right < MathF.Max(floor.Span.Right - 16, floor.Span.Left + 4))
                {
                    alex.vInput.JoyX = 1;
                }
                else if (alex.Left + 4 > floor.Span.Right)
                {
                    alex.vInput.JoyX = -1;
                }
                else
                {
                    alex.vInput.JoyX = 0;
                }
            }
            else
            {
                // Mirror of the branch above: on a 0 to 100 floor it moves left until its left
                // edge reaches 16 and right while its right edge is under 4.
                if (alex.Left > MathF.Min(floor.Span.Left + 16, floor.Span.Right - 4))
                {
                    alex.vInput.JoyX = -1;
                }
                else if (alex.Right - 4 < floor.Span.Left)
                {
                    alex.vInput.JoyX = 1;
                }
                else
                {
                    alex.vInput.JoyX = 0;
                }
            }
            yield return null;
        }
    }

    public override void DebugRender(Camera camera)
    {
        AgentNavNodeWall node = From as AgentNavNodeWall;
        Draw.Circle(new Vector2(node.Span.X, node.Span.Top), 4, Color.Lavender, 5);
    }
}
