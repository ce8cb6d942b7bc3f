/*
 * Marker entity that, when added to a scene, adds a Butterfly boss at its own position and has no
 * other behaviour.
 */
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Enemies.Bosses;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities;

public class BossSpawn : Entity
{
    public BossSpawn(Vector2 position) : base(position)
    {

    }

    public override void Added(Scene scene)
    {
        base.Added(scene);
        scene.Add(new Butterfly(Position));
    }
}
