/*
 * WavyMovement's target is wherever the enemy already is. WavyAttack spins for three seconds and,
 * on each 0.1-second interval of the scene clock, plays sounds and throws three WaveProjectiles in
 * random directions. WavyAttacks pairs the two and sets the pattern thresholds to 0 and 0.5, just
 * below StupidAttack's 0.5 to 1.
 */
using System;
using System.Collections;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Attacks;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Movements;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Projectiles;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Enemies.Bosses.Attacks;

public class WavyMovement : BasicMovement
{
    public WavyMovement() : base(0f, 0f)
    {
    }

    protected override Vector2 ChooseTargetPosition()
    {
        return Enemy.Position;
    }
}

public class WavyAttack : BasicAttack
{
    public WavyAttack() : base(0f, 0f)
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

    public override IEnumerator Execute()
    {
        if (Enemy.Player == null)
            yield break;

        // spinenter and spinexit bracket the loop, and a Butterfly's Shadow mirrors the main
        // sprite.
        Enemy.Sprite.Play("spinenter");
        var butterfly = Enemy as Butterfly;
        butterfly?.Shadow.Play("spinenter");
        
        var duration = 3f;
        // About 30 intervals fall in three seconds, so a run spawns roughly 90 projectiles.
        for (var elapsed = 0f; elapsed < duration; elapsed += Engine.DeltaTime)
        {
            // Spawn new projectiles every 0.1 seconds
            if (Scene.OnInterval(0.1f))
            {
                // Sounds play once per interval, not once per projectile.
                Audio.Play("event:/snowy_ssc4/sfx/magicattack", "manapercent", 0.5f);
                Audio.Play("event:/char/badeline/handhold");
                var position = Enemy.Center - new Vector2(6f, 6f);
                SpawnProjectile(position);
                SpawnProjectile(position);
                SpawnProjectile(position);
            }
        
            yield return null;
        }
        
        Enemy.Sprite.Play("spinexit");
        butterfly?.Shadow.Play("spinexit");

        yield return base.Execute(); // Wait until the CooldownTimer reaches 0
    }
    
    
    /// <summary>
    ///     Fires a bullet in a random direction
    /// </summary>
    /// <param name="position">The position that the bullet will spawn</param>
    private void SpawnProjectile(Vector2 position)
    {
        // The guard is repeated for each shot, as in the aimed attacks, even though the direction
        // here does not use the player.
        if (Enemy.Player == null)
            return;

        // Calc.NextAngle picks a random angle, so the three shots of one interval usually fly
        // apart.
        var direction = Calc.AngleToVector(Calc.NextAngle(Calc.Random), 1f);
        Enemy.Scene.Add(new WaveProjectile(position, direction, 2f, 64f, 16f, 1, false, GetSprite, GetParticles, Calc.HexToColor("d83843")));
    }
}

public class WavyAttacks : AttackPattern
{
    public WavyAttacks() : base(PatternType.MoveAttack, new WavyMovement(), new WavyAttack(), 0.5f)
    {
        MaxHealthThreshold = 0.5f;
        MinHealthThreshold = 0f;
    }
}
