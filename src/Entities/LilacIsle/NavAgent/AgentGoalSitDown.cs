/*
 * Walks the agent to a fixed X and seats it there, then makes it talkable. Collision and holding
 * are switched off first. After the walk the agent snaps to X, plays the sit animation with a
 * squash and dust, and enters the sitting state. It then gains a talk zone that starts the end
 * cutscene.
 */
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.Entities;

namespace Celeste.Mod.SantasGifts25.Entities.LilacIsle.NavAgent;

public class AgentGoalSitDown : AgentGoal
{
    public float X;

    public AgentGoalSitDown(float x)
    {
        X = x;
    }

    public override IEnumerator Do(NavAgent alex)
    {
        alex.Collidable = false;
        alex.Hold.Active = false;
        yield return 0.3f;
        alex.StateMachine.State = NavAgent.StNormal;
        // Stops within 2 units: from X - 10 it walks right until past X - 2, the second loop is
        // then skipped, and the snap below closes the gap.
        while (alex.X < X - 2)
        {
            alex.vInput.JoyX = 1;
            yield return null;
        }
        while (alex.X > X + 2)
        {
            alex.vInput.JoyX = -1;
            yield return null;
        }
        alex.X = X;
        alex.vInput.JoyX = 0;
        alex.Depth = -11000;
        yield return 0.1f;
        alex.Facing = Facings.Right;
        alex.Sprite.Play("sit");
        alex.Sprite.Scale = new Vector2(1.5f, 0.7f);
        Dust.BurstFG(alex.Position, (float)System.Math.PI / 2f, 4, 4);
        alex.StateMachine.State = NavAgent.StSitting;
        alex.Add(new TalkComponent(new Rectangle(-16, -8, 32, 8), new Vector2(0, -16), delegate (Player p)
        {
            p.level.Add(new AlexEndCutscene(p, alex));
        }));
        yield return 1f;
    }

    public override void ResetGoal(NavAgent alex)
    {
        alex.GoalRoutine = new Coroutine(Do(alex));
    }

    public override bool OverrideCurrentGoal(AgentGoal current)
    {
        return true;
    }
}
