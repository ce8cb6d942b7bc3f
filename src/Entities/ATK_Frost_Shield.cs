/*
 * A boss attack that releases any iceballs left from earlier casts, adds two new ones on opposite
 * sides of the boss, and jitters the boss for 2.5 seconds. While flag is true, an Iceball has no
 * collider and is pulled toward a point 32 px from the boss centre on a rotating angle. Once flag
 * is cleared, it takes a 16x16 hitbox and chases the player. Iceballs remove any
 * SP_Fireball.Fireball they touch, and stomping one restores player health.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Celeste.Mod.SantasGifts25.Triggers;
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod.Utils;

namespace Celeste.Mod.SantasGifts25.Entities;

public class ATK_Frost_Shield : TriggerBoss.Attack {
    public ATK_Frost_Shield(TriggerBoss boss, Player player) : base(boss, player) { }

    public override IEnumerator Routine(TriggerBoss boss, Player self) {
        Audio.Play("event:/game/09_core/iceblock_reappear", boss.Center);
        // Clearing flag launches the older iceballs at the player. The new pair is added
        // afterward, so it stays in orbit.
        foreach (Entity e in boss.Scene.Tracker.GetEntities<ATK_Frost_Shield.Iceball>()) (e as ATK_Frost_Shield.Iceball).flag = false;
        // f takes the values 0 and 1, which places the two iceballs π radians apart.
        for (float f = 0; f < 2; f++) {
            boss.Scene.Add(new ATK_Frost_Shield.Iceball(boss, f * MathHelper.Pi));
        }

        float t = 2.5f;
        while (t > 0) {
            Vector2 v = Calc.AngleToVector(Calc.Angle(boss.Position, boss.FocalPoint), 150f);
            v.X *= 1.5f;
            v += new Vector2(0f, (Calc.NextFloat(Calc.Random) - .5f) * 500f);
            boss.TweenSpeed(v, 100f);
            t -= Engine.DeltaTime;
            yield return 0f;
        }
    }
    
    [Tracked(false), TrackedAs(typeof(TriggerBoss.AttackObject))]
    public class Iceball : TriggerBoss.AttackObject {
        private float angle;
        private Monocle.MTexture tex = GFX.Game["objects/fireball/fireball15"];
        private TriggerBoss Boss;
        public bool flag = true;
        private Collider hit = new Hitbox(16f, 16f, -8f, -8f);

        public Iceball(TriggerBoss boss, float a) : base(boss.Center, 25f, .0f) {
            angle = a;
            Boss = boss;
            Collider = new Circle(8f);
        }

        public override Collider MakeCollider() => new Circle(8f);

        public override void Update() {
            base.Update();
            if (flag) {
                Collider = null;
                // The speed target is five times the offset to the orbit point, so the ball closes
                // the gap quickly. The angle advances 2 rad/s, one orbit about every 3.1 seconds.
                TweenSpeed((Boss.Center + Calc.AngleToVector(angle, 32f) - Center) * 5f, 750f);
            }
            else {
                Collider = hit;
                // The speed is pulled toward 6250 px/s aimed at the player, changing by at most
                // 5000·dt per frame.
                TweenSpeed(Calc.Approach(Speed, 1.25f * Calc.AngleToVector(Calc.Angle(Center, Player.Center), 5000f), 5000f * Engine.DeltaTime), 50000f);
            }
            angle += Engine.DeltaTime*2; var sp = CollideFirst<SP_Fireball.Fireball>(); if (sp != null) Scene.Remove(sp);
        }

        public override void Render() {
            tex.DrawCentered(Center);
            base.Render();
        }

        public override void OnHit() {
            // A player whose centre is above the midpoint between the ball's centre and its bottom
            // counts as stomping it, gaining 25 health and a bounce.
            if (Player.Center.Y < (Center.Y+Bottom)/2) { SantasGifts25Module.Session.PlayerHealth += 25f; Player.Bounce(Center.Y); }
            Audio.Play("event:/game/09_core/iceball_break", Center);
            base.OnHit();
        }

        public override void OnCollide(CollisionData data) {
            base.OnCollide(data);
            Scene.Remove(this);
        }
    }
}
