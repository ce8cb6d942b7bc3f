/*
 * Gives the boss a 2.5-second vulnerable window. It plays "tired" and drifts after the player at
 * half the follow attack's speed. For that time it adds a zero-damage Hurtbox to the scene that
 * tracks the boss, and removes it when the timer runs out.
 */
using Monocle;

using Microsoft.Xna.Framework;
using System.Collections;
using System.Collections.Generic;

namespace Celeste.Mod.SantasGifts25.Entities;
public class ATK_TIRED(TriggerBoss boss, Player self) : TriggerBoss.Attack(boss, self)
{
    public override void Added(Entity entity)
    {
        base.Added(entity);
    }
    public override IEnumerator Routine(TriggerBoss boss, Player self)
    {
        boss.sprite.Play("tired");
        var timer = 2.5f;
        boss.Vulnerable = true;
        Hurtbox box;
        boss.Scene.Add(box = new(boss));
        while (timer > 0)
        {
            var speed = Calc.AngleToVector(Calc.Angle(boss.Position, boss.FocalPoint), 150);
            speed.X *= 1.5f;
            speed += new Vector2(0, (Calc.NextFloat(Calc.Random) - .5f) * 500);
            // Halving everything, e.g. a 225 horizontal speed becomes 112.5.
            speed *= .5f;
            boss.TweenSpeed(speed, 100);
            timer -= Engine.DeltaTime;
            yield return 0f;
        }
        boss.Scene.Remove(box);
    }
    [Tracked(false)]
    public class Hurtbox : TriggerBoss.AttackObject
    {
        public TriggerBoss Boss;

        public Hurtbox(TriggerBoss boss) : base(boss.Center, 0, 0)
        {
            // Relative to the boss Position, covering x from -12 to 12 and y from 8 to 32.
            Collider = new Hitbox(24, 24, -12, 8);
            Boss = boss;
        }
        public override void Update()
        {
            base.Update();
            // Set after base.Update, so the box follows the boss and ignores its own Speed.
            Position = Boss.Position;
        }
        /// <summary>
        /// With a null collider, the out-of-bounds removal in AttackObject.Update never applies to
        /// this box.
        /// </summary>
        public override Collider MakeCollider() => null;
    }
}
