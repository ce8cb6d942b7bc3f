/*
 * Uses the same aim and spawn point as the single attack but fires one WaveProjectile instead,
 * with a manapercent of 0.3.
 */
using System.Collections;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Projectiles;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Attacks;

public class WigglySingleAttack : BasicAttack
{
    public WigglySingleAttack() : base(0.25f, 0.25f)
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

        Enemy.ShadowSprite.Play("attack");
        Enemy.Sprite.Play("attack");

        Audio.Play("event:/snowy_ssc4/sfx/magicattack", "manapercent", 0.3f);
        Audio.Play("event:/char/badeline/handhold");
        var target = Enemy.Player.Position - Enemy.Position;
        // The direction to the player is made unit length, so the spawn offset below is exactly 6
        // units.
        target.Normalize();
        
        var position = Enemy.Position + Vector2.One * 4f + target * 6f;

        // The 64 and 16 values go to WaveProjectile as given; the 2.25, 1 and false arguments
        // follow in the same order as in SingleAttack.
        Enemy.Scene.Add(new WaveProjectile(position, target, 2.25f, 64, 16f, 1, false, GetSprite, GetParticles, Calc.HexToColor("d83843")));

        yield return base.Execute(); // Wait until the CooldownTimer reaches 0
    }
}
