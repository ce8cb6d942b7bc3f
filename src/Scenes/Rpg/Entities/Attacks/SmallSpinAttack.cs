/*
 * Surrounds the enemy with 16 rotating projectiles. Execute lays them out in a plus shape around
 * the enemy and slides them over one second to points on their circles. It then starts their
 * rotation and holds the coroutine. Update keeps each stored projectile's RotationCenter on the
 * enemy, so the ring follows it as it moves.
 */
using System.Collections;
using System.Collections.Generic;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Projectiles;
using Microsoft.Xna.Framework;
using Monocle;
using Math = System.Math;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Attacks;

public class SmallSpinAttack : BasicAttack
{
    /// <summary>
    /// Holds every projectile spawned by each Execute call; Update walks it every frame.
    /// </summary>
    public List<RotateProjectile> Projectiles = new();
    
    public SmallSpinAttack() : base( 0.25f, 1.5f)
    {
    }

    public Sprite GetSprite()
    {
        Sprite sprite = new(GFX.Game, "rpg/projectiles/orb/unsafe/");
        sprite.AddLoop("idle", "orb", 0.32f);
        sprite.Play("idle");

        return sprite;
    }

    private ParticleType GetParticles()
    {
        return new ParticleType();
    }

    public override void Update()
    {
        foreach (var projectile in Projectiles)
        {
            // The (4, 4) offset matches the spawn offset in Execute, so the centre and the spawn
            // point agree.
            projectile.RotationCenter = Enemy.Position + new Vector2(4f, 4f);
        }
        
        base.Update();
    }

    public override IEnumerator Execute()
    {
        if (Enemy.Player == null)
            yield break;
        
        var spawnPosition = Enemy.Position + new Vector2(4f, 4f);
        
        Enemy.ShadowSprite.Play("attack");
        Enemy.Sprite.Play("attack");

        Audio.Play("event:/snowy_ssc4/sfx/magicattack", "manapercent", 0.25f);
        Audio.Play("event:/char/badeline/handhold");
        
        // Create a pattern that keeps the center free
        // This creates a cross pattern with projectiles starting at the spawn position
        for (var i = 0; i < 4; i++)
        {
            // Distances are 10, 20, 30 and 40 units along each of the four arms, giving 16
            // projectiles, all given spawnPosition as their centre.
            Projectiles.Add(SpawnProjectile(spawnPosition + new Vector2(0, -(i + 1) * 10), spawnPosition));
            Projectiles.Add(SpawnProjectile(spawnPosition + new Vector2(0, (i + 1) * 10), spawnPosition));
            Projectiles.Add(SpawnProjectile(spawnPosition + new Vector2(-(i + 1) * 10, 0), spawnPosition));
            Projectiles.Add(SpawnProjectile(spawnPosition + new Vector2((i + 1) * 10, 0), spawnPosition));
        }
        
        // Animate projectiles spreading out to their circular positions
        var spreadDuration = 1f;
        for (var spreadTimer = 0f; spreadTimer < spreadDuration; spreadTimer += Engine.DeltaTime)
        {
            // Progress runs from 0 toward 1 over about one second and the loop exits just short of
            // 1, after which StartRotating takes over. The start point stays the fixed
            // spawnPosition, while targets use RotationCenter, which Update moves with the enemy.
            var progress = spreadTimer / spreadDuration;
                    
            // Update each projectile's position to move it outward
            foreach (var projectile in Projectiles)
            {
                if (projectile == null) continue;
                        
                // Calculate the target circular position
                var targetPos = projectile.RotationCenter + new Vector2(
                    (float)Math.Cos(projectile.Angle) * projectile.Radius,
                    (float)Math.Sin(projectile.Angle) * projectile.Radius
                );
                        
                // Move from spawn position to target position
                projectile.Position = Vector2.Lerp(spawnPosition, targetPos, progress);
            }

            yield return null; // Wait for next frame
        }
        
        foreach (var projectile in Projectiles)
        {
            projectile?.StartRotating();
        }
        
        // Waits 50000 seconds of summed frame time before the base step, the same figure passed as
        // the last argument to each projectile.
        for (var cooldown = 0f; cooldown < 50000f; cooldown += Engine.DeltaTime)
        {
            yield return null;
        }

        yield return base.Execute(); // Wait until the CooldownTimer reaches 0
    }

    private RotateProjectile SpawnProjectile(Vector2 position, Vector2 center)
    {
        // Each projectile is added to the enemy's scene at once and also returned, so Execute can
        // keep it in the list.
        var rotateProjectile = new RotateProjectile(position, center, 2f, 1, false, GetSprite, GetParticles,
            Calc.HexToColor("d83843"), 50000f);
        Enemy.Scene.Add(rotateProjectile);
        
        return rotateProjectile;
    }
}
