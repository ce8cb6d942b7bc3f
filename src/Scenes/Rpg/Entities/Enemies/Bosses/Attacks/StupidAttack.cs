/*
 * InfiniteProjectileAttack fires three 0.75-second bursts of aimed shots, one shot on each
 * 0.1-second interval of the scene clock, with a 0.25-second idle pause between bursts.
 * StupidAttack pairs it with CenterMovement and sets the pattern's thresholds to 0.5 and 1.
 */
using System.Collections;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Attacks;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Projectiles;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Enemies.Bosses.Attacks;

public class InfiniteProjectileAttack : BasicAttack
{
    public InfiniteProjectileAttack() : base(0f, 0f)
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
        
        var butterfly = Enemy as Butterfly;
        
        for (var i = 0; i < 3; i++)
        {
            Enemy.Sprite.Play("fire");
            butterfly?.Shadow.Play("fire");
            
            var duration = 0.75f;
            // Scene.OnInterval is true on frames where scene time crosses a 0.1-second boundary,
            // so a 0.75-second burst fires about seven or eight shots.
            for (var elapsed = 0f; elapsed < duration; elapsed += Engine.DeltaTime)
            {
                // Spawn a new projectile every 0.1 seconds
                if (Scene.OnInterval(0.1f))
                {
                    var position = Enemy.Center - new Vector2(6f, 6f);
                    SpawnProjectile(position);
                }
            
                yield return null;
            }
        
            // Only the first two bursts get the pause; after the third, the enemy goes idle once
            // below and the base step follows.
            if (i < 2)
            {
                Enemy.Sprite.Play("idle");
                butterfly?.Shadow.Play("idle");
                // This float yield makes the coroutine wait 0.25 seconds.
                yield return 0.25f;
            }
        }

        Enemy.Sprite.Play("idle");
        butterfly?.Shadow.Play("idle");

        yield return base.Execute(); // Wait until the CooldownTimer reaches 0
    }

    /// <summary>
    ///     Fires a bullet towards the player
    /// </summary>
    /// <param name="position">The position that the bullet will spawn</param>
    private void SpawnProjectile(Vector2 position)
    {
        // Checked for each shot because the player can disappear partway through a burst.
        if (Enemy.Player == null)
            return;

        // The aim is taken fresh for each shot, so the stream tracks the player; it is measured
        // from Enemy.Position, although shots start at the centre offset.
        var target = Enemy.Player.Position - Enemy.Position;
        target.Normalize();

        Audio.Play("event:/snowy_ssc4/sfx/magicattack", "manapercent", 0.5f);
        Audio.Play("event:/char/badeline/handhold");
        Enemy.Scene.Add(new LinearProjectile(position, target, 2.5f, 1, false, GetSprite, GetParticles, Calc.HexToColor("d83843")));
    }
}

public class StupidAttack : AttackPattern
{
    public StupidAttack() : base(PatternType.MoveAttack, new CenterMovement(), new InfiniteProjectileAttack(), 0.5f)
    {
        MaxHealthThreshold = 1f;
        MinHealthThreshold = 0.5f;
    }
}
