/*
 * Burst attack that shows a lime circle of radius 120 around the attached entity as a warning
 * while the boss hovers for two seconds. The boss then explodes, launching and damaging the player
 * if they are inside that radius, and a pale green glow fades over about a second. flag switches
 * Render from the warning circle to the glow, and alpha drives the fade.
 */
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Entities;

public class ATK_Wind_Burst(TriggerBoss boss, Player player) : TriggerBoss.Attack(boss, player)
{
    public bool flag;
    public MTexture tex = GFX.Game["util/bloomgradient"];
    public float alpha = 1f;
    public override void Render()
    {
        base.Render();
        if (flag)
        {
            tex.DrawCentered(Parent.Center, Color.PaleGreen * alpha);
        } else
        {
            Draw.Circle(Parent.Center, 120f, Color.LimeGreen, 64);
        }
    }

    /// <summary>
    /// Resets flag and alpha each time the attack is attached, so a reused instance starts again
    /// from the warning circle.
    /// </summary>
    public override void Added(Entity entity)
    {
        base.Added(entity);
        flag = false;
        alpha = 1f;
    }

    public override IEnumerator Routine(TriggerBoss boss, Player self)
    {
        var t = 2f;
        while (t > 0f)
        {
            var tpos = Calc.AngleToVector(Calc.Angle(boss.Position, boss.FocalPoint), 150f);
            tpos.X *= 1.5f;
            tpos += new Vector2(0, (Calc.NextFloat(Calc.Random) - 0.5f) * 500f);
            boss.TweenSpeed(tpos, 100f);
            t -= Engine.DeltaTime;
            yield return 0f;
        }
        Audio.Play("event:/new_content/game/10_farewell/puffer_splode", boss.Center);
        // Compares the squared distance with 120² = 14400. A player 100 away (10000) is hit; one
        // 130 away (16900) is not.
        if (Vector2.DistanceSquared(boss.Center, self.Center) <= 120f * 120f)
        {
            // Launches the player away from the boss center, doubles the resulting speed, and
            // takes 15 from session health.
            self.ExplodeLaunch(boss.Center, true, false);
            self.Speed *= 2f;
            SantasGifts25Module.Session.PlayerHealth -= 15f;
        }
        flag = true;
        while (alpha > 0f)
        {
            var tpos = Calc.AngleToVector(Calc.Angle(boss.Position, boss.FocalPoint), 150f);
            tpos.X *= 1.5f;
            tpos += new Vector2(0, (Calc.NextFloat(Calc.Random) - 0.5f) * 500f);
            boss.TweenSpeed(tpos, 100f);
            alpha -= Engine.DeltaTime;
            yield return 0f;
        }
    }
}
