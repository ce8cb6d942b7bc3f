/*
 * A boss that can be damaged only while frozen and that runs a fixed queue of space attacks
 * separated by follow and tired phases. Pattern builds that queue anew each time GetRoutine is
 * called. Alongside the attacks, UnderRoutine adjusts vertical speed from the gap to the player.
 * Render draws a faint elliptical disc below the boss before the base sprite. The particle
 * overrides recolour the inherited aura, hover and attack particles in purple tones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod.Utils;

namespace Celeste.Mod.SantasGifts25.Entities;

[TrackedAs(typeof(TriggerBoss)), CustomEntity(
    "SantasGifts25/TriggerBoss/Space"
)]
public class SpaceBoss : TriggerBoss {
    /// <summary>
    /// Damage is accepted only while Frozen is above zero.
    /// </summary>
    public override bool CanDamage => Frozen > 0;
    public override string SpritePath => "SWMG_space";

    public SpaceBoss(EntityData data, Vector2 offset) : base(data, offset) {
        
    }
    
    public override AttackRoutine GetRoutine() { return new Pattern(this, Player); }

    public override void Render() {
        // Steps of 0.05 radians give 126 spokes of an ellipse, 16 px across and 8 px tall in
        // radius, centred 24 px below Position. Dots at radii 4, 8 and 16 form three rings.
        for (float f=0;f<2*MathF.PI;f+=.05f) {
            Draw.Line(Position + 24f*Vector2.UnitY,Position + 24f*Vector2.UnitY + new Vector2(16f*MathF.Cos(f),8f*MathF.Sin(f)), Color.BlueViolet*.3f);
            Draw.Point(Position + 24f*Vector2.UnitY + new Vector2(4f*MathF.Cos(f),2f*MathF.Sin(f)),Color.White*.3f);
            Draw.Point(Position + 24f*Vector2.UnitY + new Vector2(8f*MathF.Cos(f),4f*MathF.Sin(f)),Color.White*.3f);
            Draw.Point(Position + 24f*Vector2.UnitY + new Vector2(16f*MathF.Cos(f),8f*MathF.Sin(f)),Color.White*.3f);
        }
        base.Render();
    }

    public override IEnumerator UnderRoutine() {
        while (true) {
            // Only when no tween is running, Speed.Y shrinks by the inverse of the vertical gap to
            // the player. A smaller gap gives a larger step, and the step's sign flips when the
            // player is above; a gap of zero leaves it as it is.
            if (Tweens.Count == 0 && Player.Position.Y != Position.Y) Speed.Y -= 1f / (Player.Position.Y-Position.Y);
            yield return 0;
        }
    }

    public override ParticleType MakeAura() {
        ParticleType p = base.MakeAura();
        // Only the colour of the base aura particle is changed, to a half-alpha pink.
        p.Color = new Color(1,.5f,1) * .5f;
        return p;
    }

    public override ParticleType MakeHover() {
        ParticleType p = base.MakeHover();
        p.Color = new Color(1,.7f,1) * .7f;
        // Hover particles draw at twice the inherited size, with a lighter tint.
        p.Size *= 2;
        return p;
    }

    public override (ParticleType, ParticleType) MakePAttack() {
        return base.MakePAttack(new Color(1,.5f,1), new Color(1,.7f,1));
    }

    private class Pattern : AttackRoutine {
        public Pattern(TriggerBoss boss, Player player) : base(boss, player) { }

        /// <summary>
        /// Each call returns a new queue of 19 attacks, with an ATK_FOLLOW between most of them and
        /// an ATK_TIRED after each laser.
        /// </summary>
        public override Queue<Attack> ConstructRoutine() {
            return new Queue<Attack>(new Attack[] {
                new ATK_FOLLOW(Parent,Player), 
                new ATK_Space_Spiral(Parent,Player), new ATK_FOLLOW(Parent,Player), 
                new ATK_Space_Dash(Parent,Player), new ATK_FOLLOW(Parent,Player),
                new ATK_Space_Laser(Parent,Player), new ATK_TIRED(Parent,Player),new ATK_FOLLOW(Parent,Player),
                new ATK_Space_Portal(Parent,Player), new ATK_FOLLOW(Parent,Player), 
                new ATK_Space_Dash(Parent,Player), new ATK_FOLLOW(Parent,Player), new ATK_Space_Dash(Parent,Player),
                new ATK_Space_Laser(Parent,Player), new ATK_TIRED(Parent,Player), new ATK_FOLLOW(Parent,Player),
                new ATK_Space_Portal(Parent,Player),new ATK_FOLLOW(Parent,Player),
                new ATK_Space_Portal(Parent,Player),
            });
        }

    }
}
