/*
 * A trigger that hands the level's first NavAgent a new goal when the player enters. Map data
 * supplies the goal type, an optional session flag gate, a flag for the goal to set on completion
 * and how often the trigger may fire. On entry it checks the flag, finds the agent, builds the
 * goal and offers it. Only when the agent accepts does the reusability rule remove the trigger.
 */
using Celeste.Mod.Entities;
using System.Linq;
using Monocle;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.SantasGifts25.Entities.LilacIsle.NavAgent;

[CustomEntity("SantasGifts25/AlexGoalTrigger")]
public class AgentGoalTrigger : Trigger
{
    /// <summary>
    /// Only Goto and Follow produce a goal in BuildGoal; the others yield null, so entering does
    /// nothing for them.
    /// </summary>
    public enum Goal
    {
        Sentry, //Do nothing
        Goto, //Go to a given node
        Overlap,
        Hook,
        Warp,
        Follow, //Follow the player
    }

    public enum Reusable
    {
        OncePerSession,
        OncePerRoom,
        Always,
    }

    public Goal SetGoal;
    public string FlagRequired = "";
    public bool FlagValue = true;
    public string FlagOnComplete = "";
    public Reusable Retrigger;
    public string NodeEasyKey = "";
    public EntityID ID;
    public Level Level;
    public bool OverrideGoal;

    public AgentGoalTrigger(EntityData data, Vector2 offset, EntityID id) : base(data, offset)
    {
        ID = id;
        NodeEasyKey = data.Attr("nodeEasyKey", "");

        FlagRequired = data.Attr("flagRequired", "");
        // A leading '!' inverts the check: "!gate" means the flag "gate" must be false.
        if (FlagRequired.StartsWith("!"))
        {
            FlagRequired = FlagRequired.Substring(1);
            FlagValue = false;
        }
        FlagOnComplete = data.Attr("flagOnComplete", "");
        Retrigger = data.Enum<Reusable>("reusability", Reusable.Always);
        OverrideGoal = data.Bool("overrideActiveGoal", false);
        SetGoal = data.Enum<Goal>("goal", Goal.Goto);
    }


    public override void Added(Scene scene)
    {
        base.Added(scene);
        Level = scene as Level;
    }

    public override void OnEnter(Player player)
    {
        base.OnEnter(player);

        if (FlagRequired != "" && Level.Session.GetFlag(FlagRequired) != FlagValue)
            return;

        NavAgent agent = (NavAgent)Level?.Entities?.FirstOrDefault(t=>t is NavAgent);
        if (agent == null)
            return;

        AgentGoal goal = BuildGoal();
        if (goal == null)
            return;
        if (!agent.TrySetGoal(goal))
            return;

        switch (Retrigger)
        {
            case Reusable.OncePerSession:
                // DoNotLoad keeps this trigger out of later loads in the session, on top of
                // removing it now.
                Level.Session.DoNotLoad.Add(ID);
                RemoveSelf();
                break;
            case Reusable.OncePerRoom:
                RemoveSelf();
                break;
        }
    }

    public override void OnStay(Player player)
    {
        base.OnStay(player);
    }

    public AgentGoal BuildGoal()
    {
        switch (SetGoal)
        {
            case Goal.Goto:
                // Nav data is built from this level on first use when it is still null.
                if (NavData.Data == null)
                    NavData.Create(Scene as Level);

                // An unknown easy key or an empty slot gives no goal.
                if (!NavData.Data.EasyKeys.TryGetValue(NodeEasyKey, out var index)) 
                    return null;
                AgentNavNode node = NavData.Data.NavNodes[index];
                if (node == null)
                    return null;
                return new AgentGoalGotoNode(node, FlagOnComplete, OverrideGoal);
            case Goal.Follow:
                var entity = Engine.Scene?.Tracker?.GetEntity<Player>();
                if (entity != null)
                    return new AgentGoalFollowPlayer(entity, FlagOnComplete, OverrideGoal);
                break;
        }
        return null;
    }
}
