/*
 * Frost variant of the trigger boss on the shared TriggerBoss base: a frost sprite, blue particle
 * colors, a raised hover point, a capped horizontal speed and its own attack script. GetRoutine
 * gives the base a new Pattern whose ConstructRoutine returns 25 attacks in enqueue order. Update
 * runs the base logic first and clamps afterwards.
 */
using Celeste.Mod.Entities;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.SantasGifts25.Entities;

namespace Celeste.Mod.SantasGifts25.Entities;

[TrackedAs(typeof(TriggerBoss))]
[CustomEntity("SantasGifts25/TriggerBoss/Frost")]
public class FrostBoss : TriggerBoss {
    public override string SpritePath => "SWMG_frost";

    public FrostBoss(EntityData data, Vector2 offset) : base(data, offset) {

    }

    /// <summary>
    /// Negative Y points up on screen, so this hover point sits 8 units above the entity position
    /// instead of using the base offset.
    /// </summary>
    public override Vector2 HoverOffset => Vector2.UnitY * -8;

    public override AttackRoutine GetRoutine() {
        return new Pattern(this, Player);
    }



    private class Pattern : AttackRoutine {
        public Pattern(TriggerBoss boss, Player player) : base(boss, player) { }
        /// <summary>
        /// Each ATK_Frost_Freeze is followed by ATK_TIRED, and each of the three ATK_Frost_Wind
        /// entries is followed by an icicle. The script opens with FOLLOW, Shield and FOLLOW, and
        /// it ends on two icicles with no FOLLOW after them.
        /// </summary>
        public override Queue<Attack> ConstructRoutine() {
            Queue<Attack> attacks = new();

            attacks.Enqueue(new ATK_FOLLOW(Parent, Player));
            attacks.Enqueue(new ATK_Frost_Shield(Parent, Player));
            attacks.Enqueue(new ATK_FOLLOW(Parent, Player));

            attacks.Enqueue(new ATK_Frost_Icicle(Parent, Player));
            attacks.Enqueue(new ATK_Frost_Icicle(Parent, Player));

            attacks.Enqueue(new ATK_FOLLOW(Parent, Player));
            attacks.Enqueue(new ATK_Frost_Freeze(Parent, Player));
            attacks.Enqueue(new ATK_TIRED(Parent, Player));

            attacks.Enqueue(new ATK_Frost_Icicle(Parent, Player));
            attacks.Enqueue(new ATK_FOLLOW(Parent, Player));

            attacks.Enqueue(new ATK_Frost_Icicle(Parent, Player));
            attacks.Enqueue(new ATK_FOLLOW(Parent, Player));

            attacks.Enqueue(new ATK_Frost_Wind(Parent, Player));
            attacks.Enqueue(new ATK_Frost_Icicle(Parent, Player));
            attacks.Enqueue(new ATK_FOLLOW(Parent, Player));

            attacks.Enqueue(new ATK_Frost_Wind(Parent, Player));
            attacks.Enqueue(new ATK_Frost_Icicle(Parent, Player));
            attacks.Enqueue(new ATK_FOLLOW(Parent, Player));

            attacks.Enqueue(new ATK_Frost_Wind(Parent, Player));
            attacks.Enqueue(new ATK_Frost_Icicle(Parent, Player));
            attacks.Enqueue(new ATK_FOLLOW(Parent, Player));
            attacks.Enqueue(new ATK_Frost_Freeze(Parent, Player));
            attacks.Enqueue(new ATK_TIRED(Parent, Player));

            attacks.Enqueue(new ATK_Frost_Icicle(Parent, Player));
            attacks.Enqueue(new ATK_Frost_Icicle(Parent, Player));

            return attacks;
        }
    }
    public override ParticleType MakeAura() {
        ParticleType part = base.MakeAura();
        // Both channel sets are the aura and hover colors reused below, here scaled to half alpha.
        part.Color = new Color(0.3f, 0.5f, 1) * 0.5f;
        return part;
    }
    public override ParticleType MakeHover() {
        ParticleType part = base.MakeHover();
        part.Color = new Color(0.5f, 0.7f, 1) * 0.7f;
        return part;
    }

    public override (ParticleType, ParticleType) MakePAttack() {
        // Passes the base overload the same two colors as the aura and hover, without their alpha
        // scaling.
        return base.MakePAttack(new Color(0.3f, 0.5f, 1), new Color(0.5f, 0.7f, 1));
    }

    public override void Update() {
        base.Update();
        // Runs after base.Update, so whatever the base logic set, Speed.X leaves this update
        // within ±180. For example, 250 becomes 180 and -200 becomes -180, while Speed.Y is
        // untouched.
        Speed.X = Calc.Clamp(Speed.X, -180f, 180f);
    }
}
