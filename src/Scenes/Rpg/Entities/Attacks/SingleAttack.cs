/*
 * Fires one linear projectile straight at the player's position. It first plays the attack
 * animation on both enemy sprites and two sounds, then runs the base step.
 */
using System.Collections;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Projectiles;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Attacks;

public class SingleAttack : BasicAttack
{
    public SingleAttack() : base(0.25f, 0.25f)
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
        
        // The manapercent parameter is 0.25 here, against 0.4 for the burst.
        Audio.Play("event:/snowy_ssc4/sfx/magicattack", "manapercent", 0.25f);
        Audio.Play("event:/char/badeline/handhold");
        var target = Enemy.Player.Position - Enemy.Position;
        target.Normalize();
        
        // Spawns 6 units toward the player from Enemy.Position offset by (4, 4), the same origin
        // the burst attack uses.
        var position = Enemy.Position + Vector2.One * 4f + target * 6f;

        Enemy.Scene.Add(new LinearProjectile(position, target, 2.25f, 1, false, GetSprite, GetParticles, Calc.HexToColor("d83843")));

        yield return base.Execute(); // Wait until the CooldownTimer reaches 0
    }
}
