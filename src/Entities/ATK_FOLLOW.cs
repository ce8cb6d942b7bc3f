/*
 * Keeps the boss idle and invulnerable for 2.5 seconds while it drifts after the player, starting
 * a fresh TweenSpeed every frame.
 */
using Monocle;
using Microsoft.Xna.Framework;
using System.Collections;
using System.Collections.Generic;

namespace Celeste.Mod.SantasGifts25.Entities;

public class ATK_FOLLOW(TriggerBoss boss, Player self) : TriggerBoss.Attack(boss, self)
{
    public override void Added(Entity entity)
    {
        base.Added(entity);
    }

    public override IEnumerator Routine(TriggerBoss boss, Player self)
    {
        boss.sprite.Play("idle");
        var timer = 2.5f;
        boss.Vulnerable = false;
        while (timer > 0)
        {
            // FocalPoint is re-rolled on every read: a random point on the upper half of an
            // 80-pixel circle centred 40 pixels above the player's centre.
            var speed = Calc.AngleToVector(Calc.Angle(boss.Position, boss.FocalPoint), 150);
            speed.X *= 1.5f;
            // Horizontal speed is at most 225, and the jitter adds a vertical part from -250 to
            // 250.
            speed += new Vector2(0, (Calc.NextFloat(Calc.Random) - .5f) * 500);
            boss.TweenSpeed(speed, 100);
            timer -= Engine.DeltaTime;
            yield return 0f;
        }
    }
}
