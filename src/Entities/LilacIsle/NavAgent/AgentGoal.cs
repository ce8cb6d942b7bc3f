/*
 * Goals that a NavAgent pursues, each run as a coroutine built from Do. OverrideCurrentGoal
 * decides whether a new goal may replace the running one. TryPanic reports a panic condition, by
 * default whether the agent is dead. ResetGoal rebuilds the goal's coroutine into the agent's
 * GoalRoutine. OnCompleteFlag holds a flag name for each goal.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections;
using MonoMod.RuntimeDetour;
using System.Collections.Generic;
using System.Reflection.Emit;

namespace Celeste.Mod.SantasGifts25.Entities.LilacIsle.NavAgent;

public abstract class AgentGoal
{
    public string OnCompleteFlag = "";
    public abstract IEnumerator Do(NavAgent alex);
    public abstract bool OverrideCurrentGoal(AgentGoal current);
    
    public virtual bool TryPanic(NavAgent alex)
    {
        return alex?.Dead ?? false;
    }
    public abstract void ResetGoal(NavAgent alex);
}

public class AgentGoalGotoNode : AgentGoal
{
    public AgentNavNode Goto;
    public bool OverrideAction;
    public AgentGoalGotoNode(AgentNavNode to, string flagOnComplete, bool override_action)
    {
        OnCompleteFlag = flagOnComplete;
        Goto = to;
        OverrideAction = override_action;
    }
    public override IEnumerator Do(NavAgent alex)
    {
        // Keeps looping until the agent is inside the target node and that node's ActiveCheck
        // passes. Each pass polls every frame for the agent's current node, then calls its OnEntry
        // and navigates from it toward Goto.
        while (!Goto.Within(alex) || !Goto.ActiveCheck((alex.Scene as Level)!)) {
            AgentNavNode current = alex.GetCurrentNode();
            yield return null;
            while (current == null) {
                current = alex.GetCurrentNode();
                yield return null;
            }
            
            current.OnEntry(alex);
            yield return alex.NavigateTo(current, Goto);
            yield return null;
        }
    }
    public override bool OverrideCurrentGoal(AgentGoal current) {
        // A follow-player goal can always be replaced by a go-to goal; any other goal is replaced
        // only when OverrideAction is set.
        return current is AgentGoalFollowPlayer || OverrideAction;
    }
    public override bool TryPanic(NavAgent alex) {
        // A go-to goal never panics, even when the agent is dead.
        return false;
    }
    public override void ResetGoal(NavAgent alex) {
        alex.GoalRoutine = new Coroutine(Do(alex));
    }
}

public class AgentGoalFollowPlayer(Player madeline, string endFlag, bool overrideCurrent) : AgentGoal
{
    public Player Madeline = madeline;
    public string EndOnFlagSet = endFlag;
    public bool OverrideCurrent = overrideCurrent;

    public override IEnumerator Do(NavAgent alex)
    {
        yield return alex.FollowPlayer(Madeline);
    }
    public override bool TryPanic(NavAgent alex)
    {
        // Panics when the followed player is dead or is null.
        return Madeline?.Dead ?? true;
    }
    public override bool OverrideCurrentGoal(AgentGoal current) {
        // Never replaces another follow goal, so two follow goals cannot displace each other.
        return OverrideCurrent && current is not AgentGoalFollowPlayer;
    }
    public override void ResetGoal(NavAgent alex) {
        alex.GoalRoutine = new Coroutine(Do(alex));
    }
}
