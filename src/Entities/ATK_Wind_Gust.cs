/*
 * Gust attack that lays a line of 21 gusts across the line from the boss to the player, 128 units
 * behind the boss. Each gust first sends a faint, harmless telegraph toward the player. A second
 * later the real feather projectile follows from the same start point. Meanwhile the boss hovers
 * for 2.5 seconds.
 */
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;
using static Celeste.Celeste;

namespace Celeste.Mod.SantasGifts25.Entities;

public class ATK_Wind_Gust(TriggerBoss boss, Player self) : TriggerBoss.Attack(boss, self)
{
    private float dir;

    public override IEnumerator Routine(TriggerBoss boss, Player self)
    {
        // The aim point is the player's center plus five frames of its current speed. dir is that
        // aim angle plus a quarter turn, so it runs along the line of gusts.
        dir = PI / 2 + Calc.Angle(Parent.Center, Player.Center + Engine.DeltaTime * Player.Speed * 5f);
        Audio.Play("event:/new_content/game/10_farewell/bird_startle", boss.Center);
        for (var i = -10; i <= 10; i++)
        {
            boss.Scene.Add(
                new WindGust(
                    boss.Center - 24f * Vector2.UnitY + Calc.AngleToVector(dir, i * 32) +
                    Calc.AngleToVector(dir + PI / 2, 128),
                    dir - PI / 2
                )
            );
        }

        var t = 2.5f;
        // Vulnerable is cleared before the hover starts.
        boss.Vulnerable = false;
        while (t > 0f)
        {
            var tpos = Calc.AngleToVector(Calc.Angle(boss.Position, boss.FocalPoint), 150f);
            tpos.X *= 1.5f;
            tpos += new Vector2(0, (Calc.NextFloat(Calc.Random) - 0.5f) * 500f);
            boss.TweenSpeed(tpos, 100f);
            t -= Engine.DeltaTime;
            yield return 0f;
        }
    }

    public class WindGust : TriggerBoss.AttackObject
    {
        private MTexture tex;
        private Vector2 origPos;
        private float Dir;

        public WindGust(Vector2 pos, float dir) : this(pos, dir, false) { }

        /// <summary>
        /// With flag false this builds the telegraph: not collidable, speed 600, a tiny dim bloom
        /// and transparent particles. With flag true it builds the real gust: collidable, speed
        /// 450, with the feather texture.
        /// </summary>
        public WindGust(Vector2 pos, float dir, bool flag) : base(pos, 10f, 1f)
        {
            // origPos is read after the base constructor sets Position, so the follow-up gust
            // starts exactly where the telegraph did.
            origPos = Position;
            Dir = dir;
            Speed = Calc.AngleToVector(dir, flag ? 450 : 600);
            Collidable = flag;
            tex = flag ? GFX.Game["particles/feather"] : GFX.Game["util/bloomgradient"];
            Particle.Color = flag ? Particle.Color : Color.Transparent;
        }

        public override void Render()
        {
            // Alpha and scale both depend on Collidable: 1 and 2 for the real gust, 0.1 and 0.1
            // for the telegraph.
            tex.DrawCentered(Center, Color.Lime * (Collidable ? 1f : 0.1f), Collidable ? 2f : 0.1f, Calc.Angle(Speed) - PI / 2);
            base.Render();
        }

        public override Collider MakeCollider() => new Circle(4f);

        public override IEnumerator Routine()
        {
            yield return 1f;
            // Only the telegraph spawns a follow-up. The real gust is collidable, so it does not
            // chain.
            if (!Collidable) Scene.Add(new WindGust(origPos, Dir, true));
        }
    }
}
