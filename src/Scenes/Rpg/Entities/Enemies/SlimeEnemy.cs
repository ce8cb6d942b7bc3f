/*
 * Defines a slime that passes 8 to EnemyBase and damages the player by contact, not by attacking.
 * Each Update checks for overlap with the player before the base update runs. When it dies, it
 * splits into two SmallSlimeEnemy entities. Its only pattern is a constant chase paired with
 * NoAttack.
 */
using System;
using System.Collections.Generic;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Attacks;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Movements;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Enemies
{
    [Tracked(false), TrackedAs(typeof(Enemy))]
    public class SlimeEnemy : EnemyBase
    {
        public SlimeEnemy(Vector2 position) : base(position, 8)
        {
            // EnemyMassMultiplier is set to 5 in place of the base value.
            EnemyMassMultiplier = 5f;
        }

        protected override Collider CreateHitbox() => new Hitbox(12, 8, 2, 8);

        protected override Sprite CreateSprite(){
            ShadowSprite = new Sprite(GFX.Game, "rpg/characters/enemies/");
            ShadowSprite.Add("attack", "shadow", 0.08f, "idle");
            ShadowSprite.AddLoop("idle", "shadow", 0.08f);
            ShadowSprite.Play("idle");
            Add(ShadowSprite);
            
            Sprite = new Sprite(GFX.Game, "rpg/characters/enemies/slime/");
            Sprite.AddLoop("idle", "idle", 0.16f);
            Sprite.Play("idle");
            return Sprite;
        }

        public override void Update(){
            // On overlap, the player takes 1 damage, with a direction pointing from the slime's
            // center toward the player's and a final argument of 420.
            if (CollideCheck<RpgPlayer>()){
                Vector2 direction = Player.Center - Center;
                // If both centers coincide the direction is left at zero.
                direction = direction.SafeNormalize();
                Player.TakeDamage(1, direction, 420);
            }
            base.Update();
        }

        protected override void Die()
        {
            // Both small slimes are added at this slime's center, before base.Die runs.
            for (int i = 0; i < 2; i++){
                Scene.Add(new SmallSlimeEnemy(Center));
            }
            base.Die();
        }

        protected override List<AttackPattern> CreateAttacks() => new()
        {
            new AttackPattern(AttackPattern.PatternType.AttackWhile, new ChaseMovement(1.5f, 0, float.MaxValue, true), new NoAttack(), 0.5f) {
                IsConstant = true
            }
        };
    }
}
