/*
 * Trigger that, when the player enters it while the agent is elsewhere, moves the agent to the
 * nearest listed navigation node, unless the agent already stands in one of them. It removes
 * itself on its first Update.
 */
using System;
using System.Linq;
using Celeste.Mod.Entities;
using Celeste.Mod.SantasGifts25.Entities.LilacIsle.NavAgent;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Entities.LilacIsle.NavAgent;

[CustomEntity("SantasGifts25/AlexTeleportTrigger")]
public class AgentTeleportTrigger : Trigger
{
    public string[] nodeTeleports;

    public AgentTeleportTrigger(EntityData data, Vector2 offset) : base(data, offset)
    {
        // navNodes is a comma-separated list of keys looked up in NavData.Data.EasyKeys; unknown
        // keys are skipped.
        nodeTeleports = data.Attr("navNodes").Split(",".ToCharArray());
    }

    public override void OnEnter(Player player)
    {
        base.OnEnter(player);
        var agent = player.level.Entities.FirstOrDefault(e => e is NavAgent, null) as NavAgent;
        
        // Does nothing when there is no agent or the agent overlaps the trigger.
        if (agent?.CollideCheck(this) ?? true)
            return;

        AgentNavNode m_safeNode = null;
        float m_safeDistance = float.MaxValue;
        foreach (var nNode in nodeTeleports)
        {
            if (NavData.Data.EasyKeys.TryGetValue(nNode, out int nIndex))
            {
                var node = NavData.Data.NavNodes[nIndex];
                if (node.Within(agent))
                    return;
                var dist = Vector2.Distance(agent.Center, node.HeuristicPos);
                if (dist < m_safeDistance)
                {
                    m_safeNode = node;
                    m_safeDistance = dist;
                }
            }
        }
        if (m_safeNode == null)
            return;
        // Hide the hook, restore collision and pushing, and drop the current goal routine. Then
        // place the agent at the node and let TrySquishWiggle shift it up to 8 units in each axis.
        agent.Hook.Visible = false;
        agent.Collidable = agent.AllowPushing = true;
        agent.GoalRoutine = null;
        agent.Position = m_safeNode.HeuristicPos;
        agent.TrySquishWiggle(new CollisionData() { TargetPosition = agent.Position, Pusher = new Solid(Vector2.Zero, 0, 0, true) }, 8, 8);
    }
    
    public override void Update()
    {
        base.Update();
        RemoveSelf();
    }
}
