/*
 * Defines the small slime spawned when a SlimeEnemy dies. It passes 1 to EnemyBase and uses a 6 by
 * 5 hitbox offset by (1, 3). Like the large slime, it damages the player by contact each Update,
 * passing 240 as the last argument, and it chases constantly with NoAttack.
 */
using System;
using System.Collections.Generic;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Attacks;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Movements;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Projectiles;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Enemies
{
    [Tracked(false), TrackedAs(typeof(Enemy))]
    public class SmallSlimeEnemy : EnemyBase
    {
        public SmallSlimeEnemy(Vector2 position) : base(position, 1)
        {
            EnemyMassMultiplier = 5f;
            // AttackTimer starts at 0 instead of keeping the value from the EnemyBase constructor.
            AttackTimer = 0;
        }

        protected override Collider CreateHitbox() => new Hitbox(6, 5, 1, 3);

        protected override Sprite CreateSprite(){
            ShadowSprite = new Sprite(GFX.Game, "rpg/characters/enemies/");
            ShadowSprite.Add("attack", "smallshadow", 0.08f, "idle");
            // Idle is added with Add rather than AddLoop, unlike the large slime's shadow.
            ShadowSprite.Add("idle", "smallshadow", 0.08f);
            ShadowSprite.Play("idle");
            Add(ShadowSprite);

            Sprite = new Sprite(GFX.Game, "rpg/characters/enemies/slime/");
            Sprite.AddLoop("idle", "tiny", 0.16f);
            Sprite.Play("idle");
            return Sprite;
        }

        public override void Update()
        {
            // Overlap gives 1 damage directed from this slime toward the player, with 240 in place
            // of the large slime's 420.
            if (CollideCheck<RpgPlayer>())
            {
                Vector2 direction = Player.Center - Center;
                // A zero offset between centers leaves the direction at zero.
                direction = direction.SafeNormalize();
                Player.TakeDamage(1, direction, 240);
            }
            base.Update();
        }

        protected override List<AttackPattern> CreateAttacks() => new()
        {
            new AttackPattern(AttackPattern.PatternType.AttackWhile, new ChaseMovement(1.5f, 0, float.MaxValue, true), new NoAttack(), 0.5f) {
                IsConstant = true
            }
        };
    }
}
