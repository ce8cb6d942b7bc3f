/*
 * Spin attack that, when attached, spawns orbiters spaced a third of a turn apart around the boss;
 * its routine keeps the boss hovering for six seconds. Each Oribiter chases a slot 32 units from
 * the boss center that rotates at 2 radians per second. It fires four cross-shaped rounds of darts
 * one second apart, then a final ring, and removes itself.
 */
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;
using static Celeste.Celeste;

namespace Celeste.Mod.SantasGifts25.Entities;

public class ATK_Wind_Spin(TriggerBoss boss, Player player) : TriggerBoss.Attack(boss, player)
{
    public override void Added(Entity entity)
    {
        base.Added(entity);
        // The orbiters are spawned in Added rather than in Routine, so they exist from the moment
        // the attack is attached.
        for (var j = 0f; j < Calc.TAU; j += Calc.TAU / 3)
        {
            Parent.Scene.Add(new Oribiter(Parent, j));
        }
    }

    public override IEnumerator Routine(TriggerBoss boss, Player self)
    {
        var t = 6f;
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

    public class Oribiter(TriggerBoss boss, float a) : TriggerBoss.AttackObject(boss.Center, 10f, 2f)
    {
        private MTexture tex = GFX.Game["objects/BumpBlock/Center19"];
        private float angle = a;
        private TriggerBoss Boss = boss;

        public override void Update()
        {
            base.Update();
            // The speed target is ten times the gap to the orbit slot. An orbiter 5 units off asks
            // for speed 50, so the pull shrinks as it closes in.
            TweenSpeed((Boss.Center + Calc.AngleToVector(angle, 32f) - Center) * 10f, 500f);
            // The angle advances 2 radians per second, giving a full orbit in about 3.14 seconds.
            angle += Engine.DeltaTime * 2f;
        }

        public override void Render()
        {
            // The sprite spins five times faster than the orbit.
            tex.DrawCentered(Center, Color.LawnGreen, 1f, angle * 5f);
            base.Render();
        }
        
        public override Collider MakeCollider() => null;

        public override IEnumerator Routine()
        {
            for (var _ = 0f; _ < 4; _++)
            {
                // Each round fires darts along the four axes at speed 150.
                for (var j = 0f; j < TAU; j += TAU / 4)
                {
                    Scene.Add(new ATK_Space_Portal.Dart(Center, Calc.AngleToVector(j, 150)));
                }

                Audio.Play("event:/new_content/game/10_farewell/quake_rockbreak", Center);
                yield return 1f;
            }

            // The final ring fires darts at every eighth of a turn and plays the sound twice per
            // dart.
            for (var i = 0f; i < Calc.TAU; i += Calc.TAU / 8)
            {
                Audio.Play("event:/new_content/game/10_farewell/quake_rockbreak", Center);
                Audio.Play("event:/new_content/game/10_farewell/quake_rockbreak", Center);
                Scene.Add(new ATK_Space_Portal.Dart(Center, Calc.AngleToVector(i, 150f)));
            }

            Scene.Remove(this);
            yield break;
        }
    }
}
