/*
 * Fires a fan of projectileCount linear projectiles around the direction from the enemy to the
 * player, with attack animations and two sounds, then finishes with the base step.
 */
using System;
using System.Collections;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Projectiles;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Attacks;

public class BurstAttack : BasicAttack
{
    private int projectileCount;

    public BurstAttack(int projectileCount = 3, float initialCooldown = 0.5f, float nextCooldown = 0.75f) : base(initialCooldown, nextCooldown)
    {
        this.projectileCount = projectileCount;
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

        Enemy.ShadowSprite.Play("attack");
        Enemy.Sprite.Play("attack");

        Audio.Play("event:/snowy_ssc4/sfx/magicattack", "manapercent", 0.4f);
        Audio.Play("event:/char/badeline/handhold");
        var target = Enemy.Player.Position - Enemy.Position;
        target.Normalize();
        
        const float spread = MathF.PI / 6f; // 30 degrees in total
        
        for (var i = 0; i < projectileCount; i++)
        {
            // The offset is (i - count/2) times spread/count; for the default 3 this is (i - 1.5)
            // × 10°, giving -15°, -5° and +5° from the aim.
            var spreadDirection = Calc.AngleToVector(Calc.Angle(target) + (i - projectileCount / 2f) * spread / projectileCount, 1f);
            // Each shot starts 6 units out along its own direction from Enemy.Position plus (4,
            // 4).
            var position = Enemy.Position + Vector2.One * 4f + spreadDirection * 6f;

            // GetSprite and GetParticles are passed as delegates, not as built objects.
            Enemy.Scene.Add(new LinearProjectile(position, spreadDirection, 2.25f, 1, false, GetSprite, GetParticles, Calc.HexToColor("d83843")));
        }

        yield return base.Execute(); // Wait until the CooldownTimer reaches 0
    }
}
