/*
 * Defines a red wisp. It passes 16 to EnemyBase and uses the same 12 by 12 hitbox and shadow setup
 * as the other wisps. It has one AttackWhile pattern: a chase that keeps 64 as its distance
 * argument, paired with a BurstAttack built from 3, 0.5 and 0.75.
 */
using System.Collections.Generic;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Attacks;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Movements;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Enemies
{
    [Tracked(false), TrackedAs(typeof(Enemy))]
    public class TripleshotEnemy : EnemyBase
    {
        public TripleshotEnemy(Vector2 position) : base(position, 16)
        {
        }

        protected override Collider CreateHitbox() => new Hitbox(12, 12, 2, 4);

        protected override Sprite CreateSprite(){
            ShadowSprite = new Sprite(GFX.Game, "rpg/characters/enemies/wisp/");
            ShadowSprite.Add("attack", "shadowattack", 0.08f, "idle");
            ShadowSprite.AddLoop("idle", "shadowidle", 0.08f);
            ShadowSprite.Play("idle");
            Add(ShadowSprite);
            
            Sprite = new Sprite(GFX.Game, "rpg/characters/enemies/wisp/red/");
            Sprite.Add("attack", "attack", 0.08f, "idle");
            Sprite.AddLoop("idle", "idle", 0.08f);
            Sprite.Play("idle");
            // The body and shadow are raised by 8 pixels together, keeping them aligned.
            Sprite.Y -= 8f;
            ShadowSprite.Y -= 8f;
            return Sprite;
        }

        protected override List<AttackPattern> CreateAttacks() => new()
        {
            new AttackPattern(AttackPattern.PatternType.AttackWhile, new ChaseMovement(1f, 64f, leeway: 3), new BurstAttack(3, 0.5f, 0.75f), 0.5f) {
                // Sets a 0.75-second interval on the pattern, shorter than the 0.8 used by the
                // single-shot wisps.
                AttackInterval = 0.75f,
            },
        };
    }
}
