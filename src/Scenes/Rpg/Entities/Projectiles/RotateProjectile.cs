/*
 * Projectile that orbits a centre point. The constructor derives the radius and starting angle
 * from the spawn offset; once StartRotating has been called, each frame advances the angle and
 * moves the shot to the new point on the circle.
 */
using Monocle;
using Microsoft.Xna.Framework;
using System;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Projectiles;

[Tracked]
[TrackedAs(typeof(Projectile))]
public class RotateProjectile : Projectile
{
    public Vector2 RotationCenter;
    public readonly float Radius;
    public float Angle;
    private bool IsRotating;

    public RotateProjectile(Vector2 position, Vector2 center, float speed, int damage, bool fromPlayer, Func<Sprite> getSprite, 
        Func<ParticleType?> getParticles, Color glowColor, float lifetime = 4f) 
        : base(position, Vector2.Zero, speed, 0f, damage, fromPlayer, getSprite, getParticles, glowColor)
    {
        Lifetime = lifetime;
        RotationCenter = center;
        // For example, spawning at (10, 0) around (0, 0) gives Radius 10 and Angle 0.
        Vector2 offset = position - center;
        Radius = offset.Length();
        Angle = (float)Math.Atan2(offset.Y, offset.X);
        // ShouldCollide is never latched, and the empty overrides below also drop solid hits, so
        // orbiting shots pass through walls.
        CanCollide = false;
    }

    public void StartRotating() => IsRotating = true;

    protected override void UpdateMovement()
    {
        if (!IsRotating) return;
        
        // Here Speed is an angular speed in radians per second.
        Angle += Speed * Engine.DeltaTime;
        float x = (float)Math.Cos(Angle) * Radius + RotationCenter.X;
        float y = (float)Math.Sin(Angle) * Radius + RotationCenter.Y;

        float deltaX = x - Position.X;
        float deltaY = y - Position.Y;

        MoveH(deltaX, onCollideH);
        MoveV(deltaY, onCollideV);
    }
    
    protected override void OnCollideH(CollisionData data) { }

    protected override void OnCollideV(CollisionData data) { }
}
