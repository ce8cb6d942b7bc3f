/*
 * Defines a blue wisp enemy. It passes 16 to EnemyBase and uses a 12 by 12 hitbox offset by (2,
 * 4). It has a shadow sprite and a body sprite, each with a one-shot attack animation that returns
 * to idle. Its only pattern chases the player while firing a SingleAttack.
 */
using System.Collections.Generic;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Attacks;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Movements;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Projectiles;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Enemies
{
    [Tracked(false), TrackedAs(typeof(Enemy))]
    public class SingleshotEnemy : EnemyBase
    {
        public SingleshotEnemy(Vector2 position) : base(position, 16)
        {
        }

        protected override Collider CreateHitbox() => new Hitbox(12, 12, 2, 4);

        protected override Sprite CreateSprite(){
            ShadowSprite = new Sprite(GFX.Game, "rpg/characters/enemies/wisp/");
            ShadowSprite.Add("attack", "shadowattack", 0.08f, "idle");
            ShadowSprite.AddLoop("idle", "shadowidle", 0.08f);
            ShadowSprite.Play("idle");
            Add(ShadowSprite);

            Sprite = new Sprite(GFX.Game, "rpg/characters/enemies/wisp/blue/");
            Sprite.Add("attack", "attack", 0.08f, "idle");
            Sprite.AddLoop("idle", "idle", 0.08f);
            Sprite.Play("idle");
            // Both sprites are raised by 8 pixels together, so the body and shadow stay lined up
            // above the hitbox.
            Sprite.Y -= 8f;
            ShadowSprite.Y -= 8f;
            return Sprite;
        }
        protected override List<AttackPattern> CreateAttacks() => new()
        {
            new AttackPattern(AttackPattern.PatternType.AttackWhile, new ChaseMovement(1f, 64f, leeway: 3), new SingleAttack(), 0.5f) {
                // Sets a 0.8-second interval on this AttackWhile pattern, which pairs
                // ChaseMovement with SingleAttack.
                AttackInterval = 0.8f,
            },
        };
    }
}
