/*
 * Frost attack in which the boss throws pairs of icicles in opposite directions while drifting
 * around its focal point. Each icicle homes on the player for two seconds and then removes itself.
 * The attack routine spawns a pair, then spends 1.5 seconds of frames retargeting the boss's
 * speed, and does this twice. Each Icicle runs its own routine apart from the attack, so the last
 * pair can outlive the attack by about half a second.
 */
using Microsoft.Xna.Framework;
using Monocle;
using static Celeste.Celeste;
using System.Collections;

namespace Celeste.Mod.SantasGifts25.Entities;
public class ATK_Frost_Icicle(TriggerBoss boss, Player self) : TriggerBoss.Attack(boss, self)
{
    public override IEnumerator Routine(TriggerBoss boss, Player self)
    {
        // The counter takes the values 0 and 1, so two pairs are thrown 1.5 seconds apart.
        for (var _ = 0f; _ < 2; _++)
        {
            Audio.Play("event:/game/09_core/iceball_break", boss.Center);
            var a = Calc.NextAngle(Calc.Random);
            boss.Scene.Add(new Icicle(boss, a));
            // The second icicle takes the opposite heading (angle plus PI), so each pair flies
            // apart.
            boss.Scene.Add(new Icicle(boss, a + PI));
            var t = 1.5f;
            while (t > 0f)
            {
                // The hover target is a 75-unit vector from the boss position toward the focal
                // point, with X stretched by 1.5. A random vertical offset in [-175, 175) is
                // added; for example, NextFloat 0.8 gives +105.
                var tpos = Calc.AngleToVector(Calc.Angle(boss.Position, boss.FocalPoint), 75f);
                tpos.X *= 1.5f;
                tpos += new Vector2(0, (Calc.NextFloat(Calc.Random) - 0.5f) * 350f);
                boss.TweenSpeed(tpos, 100f);
                t -= Engine.DeltaTime;
                yield return 0f;
            }
        }
    }

    [TrackedAs(typeof(TriggerBoss.AttackObject))]
    public class Icicle : TriggerBoss.AttackObject
    {
        public float Angle;

        public Icicle(TriggerBoss boss, float angle) : base(boss.Center, 5f, 0f)
        {
            Speed = Calc.AngleToVector(angle, 100f);
            Angle = angle;
        }
        public MTexture tex = GFX.Game["objects/BumpBlock/center24"];

        public override Collider MakeCollider() => new Circle(4);

        public override void Update()
        {
            base.Update();
            // The sprite rotation follows the travel direction each frame, offset by a quarter
            // turn. This overwrites the angle stored by the constructor.
            Angle = Calc.Angle(Speed) + PI / 2;
        }

        public override void Render()
        {
            base.Render();
            tex.DrawCentered(Center, Color.White, 1f, Angle);
        }

        public override IEnumerator Routine()
        {
            float t = 2f;
            while (t > 0f)
            {
                // With no player, this routine leaves the speed alone and only runs down the
                // timer.
                if (Player == null)
                {
                    yield return null;
                    t -= Engine.DeltaTime;
                } else
                {
                    // The desired velocity points at the player with length 125 (1.25 × 100).
                    // Approach moves the current speed toward it by at most 500 × DeltaTime per
                    // frame, about 8.3 at 60 fps, so the icicle turns gradually.
                    TweenSpeed(
                        Calc.Approach(Speed, 1.25f*Calc.AngleToVector(Calc.Angle(Center, Player.Center), 100), 500f * Engine.DeltaTime),
                        500f
                    ); ;
                    yield return null;
                    t -= Engine.DeltaTime;
                }
            }
            // The icicle leaves the scene once its two seconds have run out.
            Scene.Remove(this);
        }
    }
}
