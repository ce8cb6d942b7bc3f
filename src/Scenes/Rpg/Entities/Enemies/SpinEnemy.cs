/*
 * Defines a yellow wisp that carries a SmallSpinAttack component and chases the player slowly with
 * NoAttack. The component is added in the constructor but only started once the base spawn routine
 * has finished. When the wisp dies, it starts a Die coroutine on every projectile that the spin
 * attack holds.
 */
using System.Collections;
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
    public class SpinEnemy : EnemyBase
    {
        /// <summary>
        /// Created and added in the constructor, so its Projectiles list can be reached in Die.
        /// </summary>
        SmallSpinAttack SpinAttack;
        public SpinEnemy(Vector2 position) : base(position, 16)
        {
            SpinAttack = new SmallSpinAttack();
            Add(SpinAttack);
        }

        protected override Collider CreateHitbox() => new Hitbox(12, 12, 2, 4);

        protected override Sprite CreateSprite(){
            ShadowSprite = new Sprite(GFX.Game, "rpg/characters/enemies/wisp/");
            ShadowSprite.Add("attack", "shadowattack", 0.08f, "idle");
            ShadowSprite.AddLoop("idle", "shadowidle", 0.08f);
            ShadowSprite.Play("idle");
            Add(ShadowSprite);

            Sprite = new Sprite(GFX.Game, "rpg/characters/enemies/wisp/yellow/");
            Sprite.Add("attack", "attack", 0.08f, "idle");
            Sprite.AddLoop("idle", "idle", 0.08f);
            Sprite.Play("idle");
            Sprite.Y -= 8f;
            ShadowSprite.Y -= 8f;
            return Sprite;
        }

        protected override IEnumerator SpawnRoutine()
        {
            yield return base.SpawnRoutine();
            // Runs the spin attack's Execute as its own Coroutine on this entity, starting only
            // after the base spawn routine has completed.
            Add(new Coroutine(SpinAttack.Execute()));
        }

        protected override void Die()
        {
            // Each projectile gets its own Die coroutine, added to that projectile, before this
            // enemy's base.Die runs.
            foreach (RotateProjectile projectile in SpinAttack.Projectiles){
                projectile.Add(new Coroutine(projectile.Die()));
            }
            base.Die();
        }

        protected override List<AttackPattern> CreateAttacks() => new()
        {
            new AttackPattern(AttackPattern.PatternType.AttackWhile, new ChaseMovement(0.75f, 0, float.MaxValue, true), new NoAttack(), 0.5f) {
                IsConstant = true
            }
        };
    }
}
