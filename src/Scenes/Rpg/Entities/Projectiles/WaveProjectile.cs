/*
 * Projectile that travels along Direction while swaying sideways on a sine wave. Both parts move
 * through the base class's per-axis solid handling.
 */
using Monocle;
using Microsoft.Xna.Framework;
using System;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Projectiles;

[Tracked]
[TrackedAs(typeof(Projectile))]
public class WaveProjectile : Projectile
{
    private float waveAmplitude;
    private float waveFrequency;
    private float time;
    private Vector2 perpendicular;

    public WaveProjectile(Vector2 position, Vector2 direction, float speed, float amplitude, float frequency, 
        int damage, bool fromPlayer, Func<Sprite> getSprite, Func<ParticleType?> getParticles, Color glowColor) 
        : base(position, direction, speed, 0f, damage, fromPlayer, getSprite, getParticles, glowColor)
    {
        waveAmplitude = amplitude;
        waveFrequency = frequency;
        // Direction rotated by 90 degrees, fixed at construction. A bounce flips Direction but not
        // this axis.
        perpendicular = new Vector2(-direction.Y, direction.X);
        CanCollide = true;
    }

    protected override void UpdateMovement()
    {
        time += Engine.DeltaTime;
        float currentOffset = (float)Math.Sin(time * waveFrequency) * waveAmplitude;
        Vector2 baseMove = Direction * Speed;
        MoveH(baseMove.X, onCollideH);
        MoveV(baseMove.Y, onCollideV);
        // Forward motion is Speed pixels per frame, but the sideways offset is scaled by
        // DeltaTime, so amplitude is a lateral speed in pixels per second.
        Vector2 waveMovement = perpendicular * currentOffset * Engine.DeltaTime;
        MoveH(waveMovement.X, onCollideH);
        MoveV(waveMovement.Y, onCollideV);
    }
}
