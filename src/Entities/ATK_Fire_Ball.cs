/*
 * A boss attack that brings the boss to rest and then opens a 1.5-second window in which it can be
 * struck. If nothing strikes it in time, the attack fires five fireballs aimed at the player.
 * Routine adds the Hurtbox to the scene, waits for the speed tween to reach zero, and sets trigger
 * so Render starts drawing the hurtbox. If an activator collider touches the hurtbox inside the
 * window, the boss loses one health and the attack ends at once. Otherwise the hurtbox is removed
 * and the fireballs follow 0.2 seconds apart.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
using Celeste.Mod.SantasGifts25.Triggers;
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod.Utils;

namespace Celeste.Mod.SantasGifts25.Entities;

public class ATK_Fire_Ball : TriggerBoss.Attack {
    private bool trigger;
    private TriggerBoss Boss;
    private ATK_TIRED.Hurtbox Hurtbox;

    public override void Render() {
        base.Render();
        // trigger stays false until the boss has stopped, so the hurtbox is not drawn while the
        // boss is still moving.
        if (!trigger) return;
        Draw.Rect(Hurtbox.Collider,new Color(39, 91, 80)*.5f);
        Draw.HollowRect(Hurtbox.Collider,new Color(47, 114, 100)*.5f);
    }

    public ATK_Fire_Ball(TriggerBoss boss, Player player) : base(boss, player) {
        Boss = boss; Hurtbox = new ATK_TIRED.Hurtbox(boss);
    }

    public override IEnumerator Routine(TriggerBoss boss, Player self) {
        boss.Scene.Add(Hurtbox);
        
        // Speed tweens to zero, and the next loop polls every frame until it is exactly zero, so
        // the hit window never opens mid-motion.
        boss.TweenSpeed(Vector2.Zero, 100f);
        while (boss.Speed != Vector2.Zero) yield return 0;
        trigger = true;
        float t1 = 1.5f;
        while (t1>0) {
            // The Scene check keeps the collision test from running on a hurtbox that is no longer
            // in a scene.
            if (Hurtbox.Scene != null && Hurtbox.CollideCheck<SP_Activate.ActivatorCollider>()) {
                Engine.FreezeTimer = .1f;
                Audio.Play("event:/game/06_reflection/fall_spike_smash");
                Audio.Play("event:/game/06_reflection/fall_spike_smash");
                Audio.Play("event:/game/06_reflection/fall_spike_smash");
                for (int i = 0; i < 25; i++) {
                    Vector2 vector = Calc.Range(Calc.Random, boss.TopLeft, boss.BottomRight);
                    boss.SceneAs<Level>().ParticlesFG.Emit(TriggerBoss.P_Attack, vector);
                    boss.SceneAs<Level>().ParticlesFG.Emit(TriggerBoss.P_AtkBloom, vector);
                }
                // A hit costs exactly one health, and yield break skips the fireball volley
                // entirely.
                boss.health--;
                yield break;
            }
            t1 -= Engine.DeltaTime;
            yield return 0;
        }
        boss.Scene.Remove(Hurtbox);
        
        // Five shots with 0.2-second waits spread the volley over about one second.
        int t = 0;
        while (t < 5) {
            Audio.Play("event:/game/09_core/bounceblock_break", boss.Center);
            boss.Scene.Add(new ATK_Fire_Ball.Fireball(boss, self));
            yield return .2f;
            t++;
        }
    }
            
    [TrackedAs(typeof(TriggerBoss.AttackObject))]
    public class Fireball : TriggerBoss.AttackObject {
        public Fireball(TriggerBoss boss, Player player) : base(boss.Center, 10f, 1f) {
            // The heading is fixed at spawn toward the player's centre at 100 px/s, so the
            // fireball does not follow the player afterwards.
            Speed = Calc.AngleToVector(Calc.Angle(boss.Center, player.Center), 100);
        }

        /// <summary>
        /// The 16x16 hitbox centred on the position becomes the entity's Collider, while an 8-pixel
        /// circle is returned to the base class.
        /// </summary>
        public override Collider MakeCollider() { Collider = new Hitbox(16, 16, -8, -8); return new Circle(8f); }

        public override void OnCollide(CollisionData data) {
            base.OnCollide(data);
            Scene.Remove(this);
        }

        public override Color PColor => new Color(1, .7f, .5f)*.7f;

        private Monocle.MTexture tex = GFX.Game["objects/BumpBlock/Center09"];

        public override void Render() {
            tex.DrawCentered(Center, Color.White);
        }

        public override void Update() {
            base.Update();
            // Speed is multiplied by (1 + 5·dt) every frame. At 60 fps that is about 8% per frame,
            // roughly a 120-fold increase over one second.
            Speed *= 1 + Engine.DeltaTime * 5;
        }
    }
}
