/*
 * Abstract navigation node that a NavAgent travels between. Subclasses supply entry behaviour, a
 * steering coroutine, membership and collision tests, level state checks and ConnectionTo, which
 * builds an edge to another node or returns null. The default heuristic is straight-line distance
 * between HeuristicPos values.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Entities.LilacIsle.NavAgent;

public abstract class AgentNavNode
{
    public int Index;
    public Vector2 HeuristicPos = Vector2.Zero;
    public float TravelTime = 0;

    public abstract void OnEntry(NavAgent alex);
    public abstract System.Collections.IEnumerator TraverseWithin(NavAgent alex, Vector2 point_within, Predicate<NavAgent> within_start);
    
    public abstract void DebugRender(Camera camera);

    public abstract bool Within(NavAgent alex);

    public abstract float DistanceTo(Vector2 point);

    public abstract bool CollideCheck(Entity entity);

    public abstract bool CollideCheck(Rectangle rect);

    public abstract AgentNavEdge ConnectionTo(AgentNavNode next);

    public abstract bool ActiveCheck(Level level);

    public abstract bool Disabled(Level level);

    public abstract bool Unstable(Level level);

    public abstract bool FollowPlayerTo();

    protected static bool CheckEdge(float x, float y)
    {
        // Tests a 4 by 2 box centred on x and starting at y downward; for example, x=100 covers 98
        // to 101.
        return Engine.Scene.CollideCheck<Solid>(new Rectangle((int)x - 2, (int)y, 4, 2));
    }

    public virtual float HeuristicTo(AgentNavNode navNode)
        => (HeuristicPos - navNode.HeuristicPos).Length();
}
