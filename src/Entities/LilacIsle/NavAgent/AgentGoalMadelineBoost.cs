/*
 * Drives the agent through a boost with the player. It waits for a current nav node and a live
 * player, picks a destination node, walks there, grapples to just above the player, then eases
 * into a fixed pose. The destination is the first node touching the player. Failing that, it is
 * the nearest follow-capable, enabled node within 200 units, and the search is retried every frame
 * until one exists. Completed flips once the pose is reached. The goal then waits for the player's
 * launch animation to end and throws the agent from the player's position. ResetGoal restarts the
 * whole sequence from the top.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Entities.LilacIsle.NavAgent;

public class AgentGoalMadelineBoost : AgentGoal
{
    public MadelineBoost boost;
    public Vector2 alexTo;
    public Facings facing;
    public Player Madeline;
    public bool Completed = false;
    public IEnumerator swapTo;

    public AgentGoalMadelineBoost(Player madeline, Vector2 endLerpPos, Facings facing, MadelineBoost boost)
    {
        this.Madeline = madeline;
        this.alexTo = endLerpPos;
        this.facing = facing;
        this.boost = boost;
    }

    public override IEnumerator Do(NavAgent alex)
    {
        // Blocks until the agent reports a node it stands on, since the path search below needs a
        // start node.
        AgentNavNode current = null;
        while ((current = alex.GetCurrentNode()) == null)
            yield return null;

        current.OnEntry(alex);

        alex.vInput.JoyX = 0;

        AgentNavNode dest = null;
        // Cap for the nearest-node search: a follow node 200 or more units from the player's
        // center is never picked.
        float bestDist = 200;

        while (Madeline == null || Madeline.Dead)
            yield return 1000f;

        // A node overlapping the player wins outright and ends the scan; otherwise the closest
        // qualifying node seen so far is kept.
        foreach (var node in NavData.Data.NavNodes)
        {
            if (node.CollideCheck(Madeline))
            {
                dest = node;
                break;
            }
            if (node.FollowPlayerTo())
            {
                float dist = node.DistanceTo(Madeline.Center);
                if (dist < bestDist && !node.Disabled(Madeline.level))
                {
                    bestDist = dist;
                    dest = node;
                }
            }
        }

        // bestDist is not reset here, but it is still 200 whenever dest is null, so each retry
        // applies the same cap; the current node is also re-read in case the agent moved.
        while (dest == null)
        {
            yield return null;
            while ((current = alex.GetCurrentNode()) == null)
                yield return null;
            foreach (var node in NavData.Data.NavNodes)
            {
                if (node.CollideCheck(Madeline))
                {
                    dest = node;
                    break;
                }
                if (node.FollowPlayerTo())
                {
                    float dist = node.DistanceTo(Madeline.Center);
                    if (dist < bestDist && !node.Disabled(Madeline.level))
                    {
                        bestDist = dist;
                        dest = node;
                    }
                }
            }
        }

        // The path coroutine is stepped by hand so DashBlocks directly to the agent's right can be
        // broken on each frame of the walk; when dest is already the current node no walking
        // happens.
        var traversal = new Coroutine(alex.NavigateTo(current, dest));
        if (dest != current)
            while (traversal.Active)
            {
                traversal.Update();
                if (alex.CollideFirst<DashBlock>(alex.Position + Vector2.UnitX) is { } db)
                {
                    db.Break(alex.Center, Vector2.UnitX);
                }
                yield return null;
            }

        yield return 0.05f;

        alex.GrappleTo(Madeline.Position - new Vector2(0, 16));
        while (alex.StateMachine.State != NavAgent.StOnGrapple)
            yield return null;

        alex.Sprite.Play("climb");
        alex.Sprite.Active = false;

        // Starts 3 units above the pose point and the loop below slides it down to alexTo; with
        // animDuration 0.2 and a 1/60 s frame, time gains about 0.083 per frame, so the slide
        // takes about 12 frames.
        alex.Position = alexTo - (Vector2.UnitY * 3);
        Vector2 from = alex.Position;

        alex.Facing = facing;

        if (boost.nodeIndex < boost.nodes.Length)
        {
            Audio.Play("event:/char/badeline/booster_begin", boost.Position);
        }
        else
        {
            Audio.Play("event:/char/badeline/booster_final", boost.Position);
        }

        const float animDuration = 0.2f;

        float time = 0;
        while (time < 1)
        {
            var to = Vector2.Lerp(from, alexTo, time);
            if (alex.Scene != null)
            {
                alex.MoveToX(to.X);
            }
            if (alex.Scene != null)
            {
                alex.MoveToY(to.Y);
            }

            yield return null;
            time += Engine.DeltaTime / animDuration;
        }

        Completed = true;

        yield return 1f;

        while (Madeline.Sprite.CurrentAnimationID == "alex_launch")
        {
            yield return null;
        }

        alex.Position = Madeline.Position;
        alex.Visible = true;
        alex.StateMachine.State = NavAgent.StNormal;

        // Facing is -1 or 1, so the throw becomes (±250, -150): sideways plus a fixed upward part.
        Vector2 vector = new Vector2((float)Madeline.Facing, 0f);
        if (vector.X != 0f && vector.Y == 0f)
        {
            vector.Y = -0.6f;
        }

        alex.Speed = vector * 250;
        if (alex.Speed != Vector2.Zero)
        {
            alex.Sprite.Play("jump");
            alex.Sprite.Scale = new Vector2(0.6f, 1.4f);
        }

        if (swapTo != null)
            yield return new SwapImmediately(swapTo);
    }

    public override bool TryPanic(NavAgent alex)
    {
        // Panics when the player is gone (null) or dead.
        return Madeline?.Dead ?? true;
    }

    public override bool OverrideCurrentGoal(AgentGoal current)
    {
        return true;
    }

    public override void ResetGoal(NavAgent alex)
    {
        alex.GoalRoutine = new Coroutine(Do(alex));
    }
}
