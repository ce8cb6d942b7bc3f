/*
 * Portal attack in which the boss brakes to a stop and opens two portals 32 units to either side.
 * Each portal fires three aimed volleys of three darts. The attack routine returns after 1.35,
 * which equals a portal's three 0.45 waits. The portals and darts run on their own routines.
 */
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.Entities;

using static Celeste.Celeste;

namespace Celeste.Mod.SantasGifts25.Entities;
public class ATK_Space_Portal(TriggerBoss boss, Player player) : TriggerBoss.Attack(boss, player)
{
    public override IEnumerator Routine(TriggerBoss boss, Player self)
    {
        // Gives a small upward kick before braking. The loop below then waits until the speed is
        // exactly zero.
        boss.Speed.Y -= 25f;
        boss.TweenSpeed(Vector2.Zero, 100f);
        while (boss.Speed != Vector2.Zero) yield return null;
        boss.Scene.Add(new Portal(boss.Center - 32 * Vector2.UnitX));
        boss.Scene.Add(new Portal(boss.Center + 32 * Vector2.UnitX));
        yield return 1.35f;
        yield break;
    }

    private class Portal : TriggerBoss.AttackObject
    {
        public Portal(Vector2 pos) : base(pos, 0f, 0f)
        {
        }

        public override Collider MakeCollider() => null;
        public override IEnumerator Routine()
        {
            for (var i = 0; i < 3; i++)
            {
                yield return 0.45f;
                // The aim is taken after each wait, so every volley targets the player's current
                // center.
                float angle = Calc.Angle(Center, Player.Center);
                Audio.Play("event:/char/badeline/grab");
                Scene.Add(new Dart(Center, Calc.AngleToVector(angle, 100f)));
                // The side darts spread ±0.35 radians (about 20 degrees) from the aim line, and
                // all three move at speed 100.
                Scene.Add(new Dart(Center, Calc.AngleToVector(angle - 0.35f, 100f)));
                Scene.Add(new Dart(Center, Calc.AngleToVector(angle + 0.35f, 100f)));
            }
            RemoveSelf();
            yield break;
        }

        private MTexture tex = GFX.Game["objects/BumpBlock/center20"];

        public override void Render()
        {
            tex.DrawCentered(Center, new Color(0.2f, 0.2f, 0.1f));
            base.Render();
        }
    }

    public class Dart : TriggerBoss.AttackObject
    {
        public Dart(Vector2 pos, Vector2 speed) : base(pos, 5f, 1f)
        {
            Speed = speed;
            // The constructor assigns a 2×2 hitbox directly.
            Collider = new Hitbox(2f, 2f);
        }

        private MTexture tex = GFX.Game["particles/cloud"];



        public override void OnCollide(CollisionData data)
        {
            base.OnCollide(data);
            // A dart disappears after its first collision, once the base handling has run.
            RemoveSelf();
        }

        public override Collider MakeCollider() => new Circle(2f);

        public override void Render()
        {
            // Rotates the cloud texture so it faces the dart's velocity.
            tex.DrawCentered(Center, PColor, 1f, Calc.Angle(Speed) + PI / 2);
            base.Render();
        }
    }


}
