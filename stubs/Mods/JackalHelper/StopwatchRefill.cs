// Stand-in for the JackalHelper mod's StopwatchRefill: a refill that gives the player back the dash on touch and returns after a while.
using Celeste;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.JackalHelper.Entities;

[CustomEntity("JackalHelper/StopwatchRefill")]
public class StopwatchRefill : Entity {
    public bool OneUse;
    public float RespawnTimer;

    public StopwatchRefill(EntityData data, Vector2 offset) : base(data.Position + offset) {
        OneUse = data.Bool("oneUse");
        Collider = new Hitbox(16f, 16f, -8f, -8f);
    }

    public override void Update() {
        base.Update();
        if (RespawnTimer > 0f && (RespawnTimer -= Engine.DeltaTime) <= 0f) Collidable = true;
        if (Collidable && CollideFirst<Player>() is Player player && player.RefillDash()) {
            Collidable = false;
            if (OneUse) RemoveSelf();
            else RespawnTimer = 2.5f;
        }
    }
}
