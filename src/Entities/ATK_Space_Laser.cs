/*
 * Aimed laser attack. The attack spawns a Laser object that follows the boss and tracks a
 * predicted player position for 2.5 seconds. It then fires a fading beam that damages the player
 * on contact. The attack routine only keeps the boss hovering for 3.5 seconds; damage, knockback
 * and death are handled in Laser's own routine using the mod session's PlayerHealth.
 */
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;
using static Celeste.Celeste;

namespace Celeste.Mod.SantasGifts25.Entities;

public class ATK_Space_Laser(TriggerBoss boss, Player self) : TriggerBoss.Attack(boss, self)
{
    public override IEnumerator Routine(TriggerBoss boss, Player self)
    {
        
        var laser = new Laser(boss, self);
        boss.Scene.Add(laser);

        boss.sprite.Play("idle", false);

        float t = 3.5f;
        while (t > 0)
        {
            // This is the same hover as the other attacks: a 150-unit vector toward the focal
            // point, X × 1.5, with vertical jitter in [-250, 250).
            Vector2 tpos = Calc.AngleToVector(Calc.Angle(boss.Position, boss.FocalPoint), 150f);
            tpos.X *= 1.5f;
            tpos += new Vector2(0, (Calc.NextFloat(Calc.Random) - 0.5f) * 500f);
            boss.TweenSpeed(tpos, 100f);
            t -= Engine.DeltaTime;
            yield return 0.1;
        }
    }

    public class Laser : TriggerBoss.AttackObject
    {
        private Player Target;

        private TriggerBoss Boss;

        private float dir;

        private bool fired = false;
        private float t1 = 1f;

        public Laser(TriggerBoss boss, Player target) : base(boss.Center, 10f, 1f)
        {
            Boss = boss;
            Target = target;
            // Depth 9000 draws the laser behind entities with lower depth.
            Depth = 9000;
        }

        public override Collider MakeCollider() => null;

        public override void Render()
        {
            base.Render();
            // The thin magenta aim line is drawn in both phases. After firing, a thick white beam
            // is added that fades with t1.
            Draw.LineAngle(Center, dir, 1000f, Color.Magenta);
            if (fired)
            {
                Draw.LineAngle(Center, dir, 1000f, Color.White * t1, 9f);
            }
        }

        public override void Update()
        {
            base.Update();
            // The origin is pinned to the boss center every frame because the boss keeps moving
            // during the attack.
            Position = Boss.Center;
        }

        public override IEnumerator Routine()
        {
            
            var t = 2.5f;
            var fire = false;
            while (t > 0f)
            {
                // The charge sound plays one second into the 2.5-second aim, when t reaches 1.5;
                // fire stops it from replaying.
                if (t <= 1.5f && !fire)
                {
                    Audio.Play("event:/char/badeline/boss_laser_charge");
                    fire = true;
                }
                // The laser aims where the target will be 0.2 seconds ahead at its current speed.
                // For example, a target at (100, 0) moving at (50, 0) gives an aim point of (110,
                // 0).
                dir = Calc.Angle(Center, Target.Center + Target.Speed * 0.2f);
                t -= Engine.DeltaTime;
                yield return null;
            }
            fired = true;
            Audio.Play("event:/char/badeline/boss_laser_fire");
            // t1 drops by 2 × DeltaTime per frame, so the beam stays live for about half a second.
            while (t1 > 0f)
            {
                // The hit test is a 1000-unit segment from the laser origin along dir. dir stops
                // updating once the laser has fired.
                if (Collide.CheckLine(Target, Center, Center + Calc.AngleToVector(dir, 1000f)))
                {
                    SantasGifts25Module.Session.PlayerHealth -= Damage;
                    Target.Speed += Mass * Speed;
                    
                    // The test is strictly below zero, so health that lands exactly on 0 does not
                    // kill.
                    if (SantasGifts25Module.Session.PlayerHealth < 0)
                    {
                        Target.Die(
                            this.Speed,
                            false,
                            true
                        );
                        
                    }
                    else
                    {
                        OnHit();
                    }
                        // The laser removes itself after its first hit, whether or not the player
                        // died.
                        RemoveSelf();
                    
                }
                t1 -= Engine.DeltaTime * 2f;
                yield return null;
            }
            RemoveSelf();
            yield break;
        }
    }
}
