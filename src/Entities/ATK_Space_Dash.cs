/*
 * Dash attack in which the boss hovers for 2.5 seconds, then lunges 80 units sideways toward the
 * player. It leaves glow marks at its start and end points and a short stream of bombs, then keeps
 * hovering while the marks fade. Routine and Render share state through fields: draw turns the
 * marks on, pos1 and pos2 fix where they appear, and alpha fades them.
 */
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;

using static Celeste.Celeste;

namespace Celeste.Mod.SantasGifts25.Entities;

public class ATK_Space_Dash : TriggerBoss.Attack
{
    private int dir;

    private bool draw;
    private MTexture tex = GFX.Game["util/bloomgradient"];
    private float alpha = 1f;
    private Vector2 pos1;
    private Vector2 pos2;

    public ATK_Space_Dash(TriggerBoss boss, Player player) : base(boss, player)
    {
    }

    public override IEnumerator Routine(TriggerBoss boss, Player self)
    {
        // dir is -1, 0 or 1. With the player straight above or below the boss it is 0, and the
        // lunge then has no horizontal length.
        dir = Math.Sign(self.Center.X - boss.Center.X);
        var t = 2.5f;
        while (t > 0f)
        {
            var tpos = Calc.AngleToVector(Calc.Angle(boss.Position, boss.FocalPoint), 150f);
            tpos.X *= 1.5f;
            tpos += new Vector2(0, (Calc.NextFloat(Calc.Random) - 0.5f) * 500f);
            boss.TweenSpeed(tpos, 100f);
            // The loop uses fixed 0.1 steps: 2.5 / 0.1 gives 25 iterations, each yielding 0.1.
            t -= 0.1f;
            yield return 0.1f;
        }

        Audio.Play("event:/new_content/game/general/10_farewell/glitch_short", boss.Center);
        Audio.Play("event:/char/badeline/disappear");
        draw = true;
        pos1 = boss.Center;
        pos2 = boss.Center + dir * 80 * Vector2.UnitX;
        // The boss is pushed toward the player twice over: by a position tween and by an extra 250
        // of horizontal speed.
        boss.TweenPosition(boss.Position + dir * 80 * Vector2.UnitX, 2500);
        boss.Speed.X += dir * 250;
        var k = 0f;
        var origPos = boss.Position;
        while (k < 7f)
        {
            // One PBomb is added per frame for seven frames. Dividing a random angle by 100 keeps
            // it under TAU/100 (about 0.063 radians), so each bomb starts nearly along +X before
            // it stops and homes in.
            var pbomb = new ATK_Space_Spiral.PBomb(boss, Calc.NextAngle(Calc.Random) / 100);
            boss.Scene.Add(pbomb);
            yield return null;
            k++;
            origPos.X += dir * 20;
        }

        // alpha starts at 1 and loses DeltaTime per frame, so the fade lasts about one second. It
        // is set only by the field initializer.
        while (alpha > 0f)
        {
            var tpos = Calc.AngleToVector(Calc.Angle(boss.Position, boss.FocalPoint), 150f);
            tpos.X *= 1.5f;
            tpos += new Vector2(0, (Calc.NextFloat(Calc.Random) - 0.5f) * 500f);
            boss.TweenSpeed(tpos, 100f);
            alpha -= Engine.DeltaTime;
            yield return null;
        }
    }

    public override void Render()
    {
        base.Render();
        if (draw)
        {
            tex.DrawCentered(pos1, Color.White * alpha, 0.5f);
            tex.DrawCentered(pos2, Color.White * alpha, 0.5f);
        }
    }
}
