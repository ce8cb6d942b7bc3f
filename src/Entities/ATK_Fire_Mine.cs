/*
 * A boss attack that plays one sound cue and spawns three mines at the boss centre, then ends
 * after a single frame. Each Mine launches upward at a random angle, curves toward a steady fall
 * of 150 px/s, and removes itself after ten seconds.
 */
using System.Collections;
using Celeste.Mod.SantasGifts25.Triggers;
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod.Utils;

namespace Celeste.Mod.SantasGifts25.Entities;

public class ATK_Fire_Mine : TriggerBoss.Attack {

    public ATK_Fire_Mine(TriggerBoss boss, Player player) : base(boss, player) { }
    public override IEnumerator Routine(TriggerBoss boss, Player self) {
        Audio.Play("event:/game/09_core/bounceblock_touch", boss.Center);
        for (int i = 0; i < 3; i++) {
            boss.Scene.Add(new ATK_Fire_Mine.Mine(boss));
        }

        yield return 0;
    }
            
    [TrackedAs(typeof(TriggerBoss.AttackObject))]
    public class Mine : TriggerBoss.AttackObject {
        public Mine(TriggerBoss boss) : base(boss.Center, 10f, 1f) {
            // NextAngle gives 0..2π, so halving it and subtracting π gives -π..0. Since negative Y
            // is up on screen, every launch points somewhere in the upper half-circle.
            Speed = Calc.AngleToVector(Calc.NextAngle(Calc.Random) / 2 - MathHelper.Pi, 150f);
        }


        public override Collider MakeCollider() {
            Collider c = new Hitbox(24f, 24f, -12f, -12f);
            Collider = c;
            return c;
        }

        public override void Update() {
            base.Update();
            // Speed moves toward (0,150) by at most 150·dt per frame. A straight-up launch at 150
            // therefore takes about two seconds to become a full 150 downward.
            Speed = Calc.Approach(Speed, 150f * Vector2.UnitY, 150f * Engine.DeltaTime);
        }

        public override Color PColor => new Color(1, .7f, .5f)*.7f;

        private Monocle.MTexture tex = GFX.Game["objects/BumpBlock/Fire07"];

        public override void Render() {
            tex.DrawCentered(Center, Color.Red, .4f);
            base.Render();
        }

        public override IEnumerator Routine() {
            // A mine that is never removed by anything else disappears after ten seconds.
            yield return 10f;
            Scene.Remove(this);
        }
    }
}
