/*
 * A boss attack that moves the boss up and to the left of the player, then sweeps it to the right.
 * During the sweep it fires a three-way fan of falling fireballs every 0.3 seconds. The start
 * point and the sweep end are each taken from the player's position at that moment. The sweep ends
 * when the boss reaches the target X or collides during MoveH.
 */
using System;
using System.Collections;
using System.Linq;
using Celeste.Mod.SantasGifts25.Triggers;
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod.Utils;

namespace Celeste.Mod.SantasGifts25.Entities;


public class ATK_Fire_Rain : TriggerBoss.Attack {
    public ATK_Fire_Rain(TriggerBoss boss, Player player) : base(boss, player) { }


    public override IEnumerator Routine(TriggerBoss boss, Player self) {
        Vector2 target = self.Position - new Vector2(100,100);
        var tween = boss.TweenPosition(target, 2500);
        
        // Speed is zeroed every frame so that only the position tween moves the boss.
        while (boss.Contains(tween)) {
            boss.Speed = Vector2.Zero;
            yield return 0;
        }

        // The end point is 100 px right of and 100 px above the player as measured now, not at the
        // start of the attack.
        target = self.Position - new Vector2(-100,100);
        float t = 0; bool flag = true;
        while (boss.Position.X!=target.X && flag) {
            // Approach caps the step at 150·dt, giving a sweep at 150 px/s. Only the X part of the
            // step is applied, through MoveH.
            Vector2 speed = Calc.Approach(boss.Position, target, 150*Engine.DeltaTime);
            // The collision callback clears flag, which ends the sweep if the boss runs into
            // something solid.
            boss.MoveH(speed.X-boss.Position.X, new Collision(c => { flag = false; }));
            if (!flag) break;
            // t starts at 0, so the first fan fires on the first frame and then every 0.3 seconds.
            if (t <= 0) {
                Audio.Play("event:/game/09_core/bounceblock_reappear", boss.Center);
                boss.Scene.Add(new ATK_Fire_Rain.Rain(boss, -MathHelper.PiOver2));
                // The three shots go straight up and 0.45 radians to either side.
                boss.Scene.Add(new ATK_Fire_Rain.Rain(boss, -MathHelper.PiOver2+.45f));
                boss.Scene.Add(new ATK_Fire_Rain.Rain(boss, -MathHelper.PiOver2-.45f));
                t = .3f;
            }
            t -= Engine.DeltaTime;
            boss.Speed = Vector2.Zero;
            yield return 0;
        }
    }
    

    [TrackedAs(typeof(TriggerBoss.AttackObject))]
    public class Rain : TriggerBoss.AttackObject {
        
        public Rain(TriggerBoss boss, float angle) : base(boss.Center, 5f, .1f) {
            Speed = Calc.AngleToVector(angle, 100);
            // This 8x8 hitbox is the entity's Collider, while MakeCollider hands the base class a
            // separate 4-pixel circle.
            Collider = new Hitbox(8f, 8f, -4f, -4f);
        }

        public override void Update() {
            base.Update();
            // A gravity of 100 px/s² bends each shot back down. A straight-up shot at 100 px/s
            // peaks after one second.
            Speed.Y += 100*Engine.DeltaTime;
        }

        public override Collider MakeCollider() => new Circle(4f);

        Monocle.MTexture tex = GFX.Game["objects/fireball/fireball00"];
        Color c = new Color(1,.9f,.9f);

        public override Color PColor => new Color(1, .7f, .5f)*.7f;
        
        public override void Render() {
            tex.DrawCentered(Center, c, .5f);
            base.Render();
        }

        public override void OnCollide(CollisionData data) {
            base.OnCollide(data);
            Scene.Remove(this);
        }
    }
}
