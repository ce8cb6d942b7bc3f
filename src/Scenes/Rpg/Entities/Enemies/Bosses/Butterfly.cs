/*
 * Defines the butterfly boss. It passes 640 to the Boss base and uses a 24 by 24 hitbox. It
 * carries a second Shadow sprite whose animation keys match the body sprite, so attacks can play
 * the same key on both. On spawn the body sprite descends into place, on death an explosion is
 * added, and the boss draws its attacks from five patterns.
 */
using System.Collections;
using System.Collections.Generic;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Attacks;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Enemies.Bosses.Attacks;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Movements;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Projectiles;
using FrostHelper;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Enemies.Bosses
{
    [Tracked(false), TrackedAs(typeof(Enemy))]
    public class Butterfly : Boss
    {
        /// <summary>
        /// Uses the same animation names as the body sprite. TripleBurstAttack, for example, plays
        /// "onefire" on both the body and the Shadow.
        /// </summary>
        public readonly Sprite Shadow;
        public Butterfly(Vector2 position) : base(position, 640)
        {
            Depth = 20;
            Shadow = new Sprite(GFX.Game, "rpg/characters/enemies/boss/");
            Shadow.AddLoop("idle", "shadow", 0.08f);
            Shadow.Add("spinenter", "shadowspinenter", 0.08f, "spin");
            Shadow.AddLoop("spin", "shadowspinloop", 0.08f);
            Shadow.Add("spinexit", "shadowspinexit", 0.08f, "idle");
            Shadow.Add("chargeenter", "shadowchargeenter", 0.08f, "charge");
            // The one-shot charge chain runs through onechargeenter, onecharge, chargeexit and
            // then the looping fire animation. "onefire" plays the fire frames once and then
            // returns to idle.
            Shadow.Add("onechargeenter", "shadowchargeenter", 0.08f, "onecharge");
            Shadow.AddLoop("charge", "shadowcharge", 0.08f);
            Shadow.Add("onecharge", "shadowcharge", 0.08f, "chargeexit");
            Shadow.Add("chargeexit", "shadowchargeexit", 0.08f, "fire");
            Shadow.AddLoop("fire", "shadowfire", 0.08f);
            Shadow.Add("onefire", "shadowfire", 0.08f, "idle");
            Shadow.Play("idle");
            Add(Shadow);


        }

        protected override IEnumerator OnSpawn()
        {
            // The sprite is moved 96 pixels up and then eased back down to its resting offset. The
            // entity itself does not move.
            Vector2 targetPos = Sprite.Position; // Where the sprite should end up
            Sprite.Position -= new Vector2(0f, 96f); // Starting position for the sprite
            Vector2 startPos = Sprite.Position;

            yield return 1f; // Start with a slight delay
            for (float f = 0; f < 2f; f += Engine.DeltaTime)
            {
                // f runs from 0 toward 2 seconds, so ease goes from 0 toward 1 and the descent is
                // linear. For example, at f = 1 the sprite is 48 pixels above its target.
                float ease = f / 2f;
                Sprite.Position = Vector2.Lerp(startPos, targetPos, ease);
                yield return null;
            }
        }

        protected override void Die()
        {
            // The explosion is added at the boss's center before base.Die runs.
            Scene.Add(new Explosion(Center, true));
            base.Die();
        }

        /// <summary>
        /// Matches the 24-pixel Width and Height that the attack classes use to keep the boss
        /// inside the room.
        /// </summary>
        protected override Collider CreateHitbox() => new Hitbox(24, 24);

        protected override Sprite CreateSprite()
        {
            Sprite = new Sprite(GFX.Game, "rpg/characters/enemies/boss/");
            Sprite.AddLoop("idle", "flap", 0.08f);
            Sprite.Add("spinenter", "spinenter", 0.08f, "spin");
            Sprite.AddLoop("spin", "spinloop", 0.08f);
            Sprite.Add("spinexit", "spinexit", 0.08f, "idle");
            Sprite.Add("chargeenter", "chargeenter", 0.08f, "charge");
            Sprite.Add("onechargeenter", "chargeenter", 0.08f, "onecharge");
            Sprite.AddLoop("charge", "charge", 0.08f);
            Sprite.Add("onecharge", "charge", 0.08f, "chargeexit");
            Sprite.Add("chargeexit", "chargeexit", 0.08f, "fire");
            Sprite.AddLoop("fire", "fire", 0.08f);
            Sprite.Add("onefire", "fire", 0.08f, "idle");
            Sprite.Play("idle");
            return Sprite;
        }

        /// <summary>
        /// The five patterns the boss can use, listed in this order.
        /// </summary>
        protected override List<AttackPattern> CreateAttacks() => new()
        {
            new GotoCornerAttack(),
            new SpinAttack(),
            new SideDashAttack(),
            new StupidAttack(),
            new WavyAttacks(),
        };
    }
}
