/*
 * Spiral attack in which the boss moves to 40 units above its focal point, stops, and sprays pairs
 * of PBombs in opposite directions. The angle steps by a twelfth of a turn between pairs. Each
 * PBomb flies out, slows to a halt, then turns once toward the player at high speed.
 * ATK_Space_Dash reuses PBomb for its trail.
 */
using System.Collections;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

using static Celeste.Celeste;

namespace Celeste.Mod.SantasGifts25.Entities;

public class ATK_Space_Spiral(TriggerBoss boss, Player player) : TriggerBoss.Attack(boss, player)
{
    public override IEnumerator Routine(TriggerBoss boss, Player self)
    {
        var center = boss.FocalPoint;
        boss.TweenSpeed(Vector2.Zero, 100f);
        boss.TweenPosition(center - 40f * Vector2.UnitY, 100f);
        while (boss.Speed != Vector2.Zero) yield return null;

        // Each step adds two bombs half a turn apart and then waits 0.05.
        for (float i = 0f; i < TAU; i += TAU / 12)
        {
            Audio.Play("event:/char/badeline/climb_ledge");
            boss.Scene.Add(new PBomb(boss, i));
            boss.Scene.Add(new PBomb(boss, i + PI));
            yield return 0.05f;
        }
    }

    public class PBomb : TriggerBoss.AttackObject
    {
        public PBomb(TriggerBoss boss, float angle) : base(boss.Center, 5f, 0f)
        {
            Speed = Calc.AngleToVector(angle, 100f);
            // Starts at speed 100 along the angle, then tweens to zero at a rate drawn by
            // Calc.Range with bounds 25 and 30.
            TweenSpeed(Vector2.Zero, Calc.Range(Calc.Random, 25, 30));
            Collider = new Hitbox(4f, 4f);
        }

        private MTexture tex = GFX.Game["objects/dreamorb/00"];
        private float t = 2f;

        public override void Update()
        {
            base.Update();
            // The launch triggers when Speed.X is exactly zero, which happens once the slow-down
            // tween finishes. state makes it trigger only once.
            if (Speed.X == 0f && !state)
            {
                state = true;
                // The PlayerTarget result, scaled by 1000, becomes the homing velocity.
                TweenSpeed(TriggerBoss.PlayerTarget(this, Player) * 1000f, 1000f);
            }
        }

        public override void Render()
        {
            tex.DrawCentered(Center, Color.Magenta, 0.5f);
            base.Render();
        }

        private float Angle;

        private bool state;
        public override Collider MakeCollider()
        {
            return null;
        }

        public override void OnCollide(CollisionData data)
        {
            base.OnCollide(data);
            // The bomb leaves the scene after its first collision, once the base handling has run.
            RemoveSelf();
        }
    }
}
