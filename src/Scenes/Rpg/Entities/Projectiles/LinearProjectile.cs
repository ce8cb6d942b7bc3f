/*
 * Projectile that moves each frame by Direction * Speed, or by a step function the caller
 * supplies. It uses the base class's pixel accumulation and solid callbacks.
 */
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Enemies;
using Monocle;
using Microsoft.Xna.Framework;
using System;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Projectiles;

[Tracked]
[TrackedAs(typeof(Projectile))]
public class LinearProjectile : Projectile
{
    private readonly Func<LinearProjectile, Vector2> CustomMovement;

    public LinearProjectile(Vector2 position, Vector2 direction, float speed, int damage, bool fromPlayer, Func<Sprite?> getSprite, 
        Func<ParticleType?> getParticles, Color glowColor, Func<LinearProjectile, Vector2>? customMovement = null) 
        : base(position, direction, speed, 0f, damage, fromPlayer, getSprite, getParticles, glowColor)
    {
        // The step is in pixels per update, not per second, because the result is never scaled by
        // DeltaTime.
        CustomMovement = customMovement ?? DefaultMovement;
        CanCollide = true;
    }

    private Vector2 DefaultMovement(LinearProjectile projectile) => projectile.Direction * projectile.Speed;
    
    protected override void UpdateMovement()
    {
        // The step function is called once per axis, so it should return the same vector on both
        // calls within one frame.
        MoveH(CustomMovement(this).X, onCollideH);
        MoveV(CustomMovement(this).Y, onCollideV);
        // Velocity works as per-frame acceleration of Speed. The base constructor gets 0, so Speed
        // stays constant unless Velocity is set later.
        Speed += Velocity;
    }
}
