/*
 * A boss attack that stops the boss, lifts it slightly, then drives it down until it lands and
 * sends two shockwaves out along the ground. A ContactDamage object follows the boss for the whole
 * slam and is removed once the shockwaves are spawned. Each Shockwave starts at the boss's bottom
 * centre and speeds up toward its own side.
 */
using System.Collections;
using System.Data.SqlTypes;
using Celeste.Mod.SantasGifts25.Triggers;
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod.Utils;

namespace Celeste.Mod.SantasGifts25.Entities;


public class ATK_Fire_Slam : TriggerBoss.Attack {
    public ATK_Fire_Slam(TriggerBoss boss, Player player) : base(boss, player) { }

    public override IEnumerator Routine(TriggerBoss boss, Player self) {
        var collider = new ContactDamage(boss);
        boss.Scene.Add(collider);
        
        boss.TweenSpeed(Vector2.Zero, 250f);
        while (boss.Speed != Vector2.Zero) yield return 0;
        
        // A small upward speed of 20 gives a wind-up before the drop. The loop waits until the
        // tween reaches that value exactly.
        boss.TweenSpeed(-20f * Vector2.UnitY, 50);
        while (boss.Speed != -20f * Vector2.UnitY) yield return 0;

        boss.TweenSpeed(1000f * Vector2.UnitY, 700);
        bool flag = true;
        // Each frame a one-pixel MoveV checks for landing. Its collision callback clears flag and
        // ends the loop.
        while (flag) {
            yield return 0;
            boss.MoveV(1,  new Collision(t => { flag = false; }));
        }
        
        Audio.Play("event:/game/09_core/hotpinball_activate", boss.Center);
        // Dir values of -5 and 5 send the two waves in opposite directions.
        boss.Scene.Add(new ATK_Fire_Slam.Shockwave(boss, -5));
        boss.Scene.Add(new ATK_Fire_Slam.Shockwave(boss, 5));
        boss.Scene.Remove(collider);
    }

    public class ContactDamage : TriggerBoss.AttackObject {
        private TriggerBoss Boss;
        public ContactDamage(TriggerBoss boss) : base(boss.Position, 15f, .0f) {
            Boss = boss;
        }

        /// <summary>
        /// Cloning the boss's collider makes the damage area match the boss's shape.
        /// </summary>
        public override Collider MakeCollider() => Boss.Collider.Clone();
        public override void Update() {
            base.Update();
            // Copying the boss's position every frame keeps the damage area on the boss.
            Position = Boss.Position;
        }
    }
    
    
    [TrackedAs(typeof(TriggerBoss.AttackObject))]
    public class Shockwave : TriggerBoss.AttackObject {
        private int Dir;

        public Shockwave(TriggerBoss boss, int dir) : base(boss.BottomCenter, 10f, 1f) {
            Dir = dir;
        }


        public override Collider MakeCollider() => new Circle(16f);

        public override Color PColor => new Color(1, .7f, .5f)*.7f;

        private Monocle.MTexture tex = GFX.Game["objects/eyebomb/eye"];

        public override void Render() {
            base.Render();
            tex.DrawCentered(Center, Color.MediumVioletRed, 2.5f);
        }

        public override void Update() {
            base.Update();
            // Speed.X changes by Dir every frame without time scaling, so at 60 fps a wave gains
            // 300 px/s each second.
            Speed.X += Dir;
        }
    }
}
