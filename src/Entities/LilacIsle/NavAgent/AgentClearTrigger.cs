/*
 * When the player enters, this finds the first NavAgent in the scene and does nothing if there is
 * none. If the agent is off camera, it is removed quietly along with its leader's followers;
 * otherwise Die is called.
 */
using Monocle;
using System.Linq;
using Microsoft.Xna.Framework;
using Celeste.Mod.Entities;

namespace Celeste.Mod.SantasGifts25.Entities.LilacIsle.NavAgent;

[CustomEntity("SantasGifts25/AlexClearTrigger")]
public class AgentClearTrigger(EntityData data, Vector2 offset) : Trigger(data, offset) {
    public override void OnEnter(Player player) {
        base.OnEnter(player);

        if ((Scene.Entities.FirstOrDefault((Entity a) => a is NavAgent) as NavAgent) is not {} alex) { return; }
        
        // The test point sits 8 pixels above the agent's position, with an 8-pixel margin beyond
        // the camera edges.
        if (!SceneAs<Level>().IsInCamera(alex.Position + new Vector2(0f, -8f), 8)) {
            foreach (Follower follower in alex.Leader.Followers) {
                follower.Entity.RemoveSelf();
            }
            alex.RemoveSelf();
        } else {
            alex.Die();
        }
    }
}
