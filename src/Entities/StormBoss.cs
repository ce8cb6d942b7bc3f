/*
 * Wind variant of the trigger boss on the shared TriggerBoss base: green particles, larger and
 * darker hover particles, an extra band of small hover particles each frame, a vertical push away
 * from the player's height, and a 22-attack script. GetRoutine hands the base a new Pattern, and
 * UnderRoutine loops forever, yielding once per step.
 */
using Celeste.Mod.Entities;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.SantasGifts25.Entities;

namespace Celeste.Mod.SantasGifts25.Entities;

[TrackedAs(typeof(TriggerBoss))]
[CustomEntity("SantasGifts25/TriggerBoss/Wind")]
public class StormBoss : TriggerBoss {
    public override string SpritePath => "SWMG_wind";

    public StormBoss(EntityData data, Vector2 offset) : base(data, offset) {

    }

    public override void Update() {
        base.Update();
        // Shrinks the shared P_Hover type only for the three emissions below, then multiplies it
        // back so later uses of P_Hover see roughly its earlier size.
        P_Hover.Size /= 1.5f;
        // Calc.Range picks a random point between the two corners. With HoverPOffset (8, 4), x
        // falls between Left-8 and Right+8, and y between Bottom-4 and Bottom+4, which is a band
        // around the bottom edge.
        for (int i = 0; i < 3; i++)
            SceneAs<Level>().ParticlesFG.Emit(P_Hover, Calc.Range(Calc.Random, BottomLeft - HoverPOffset, BottomRight + HoverPOffset));
        P_Hover.Size *= 1.5f;
    }

    public override AttackRoutine GetRoutine() {
        return new Pattern(this, Player);
    }



    private class Pattern : AttackRoutine {
        public Pattern(TriggerBoss boss, Player player) : base(boss, player) { }
        /// <summary>
        /// Each ATK_Wind_Burst is followed by ATK_TIRED. Gusts come in a run of three and then a
        /// run of four, and the script ends with three lightning attacks and no FOLLOW.
        /// </summary>
        public override Queue<Attack> ConstructRoutine() {
            Queue<Attack> attacks = new();

            attacks.Enqueue(new ATK_FOLLOW(Parent, Player));
            attacks.Enqueue(new ATK_Wind_Spin(Parent, Player));
            attacks.Enqueue(new ATK_FOLLOW(Parent, Player));

            attacks.Enqueue(new ATK_Wind_Gust(Parent, Player));
            attacks.Enqueue(new ATK_Wind_Gust(Parent, Player));
            attacks.Enqueue(new ATK_Wind_Gust(Parent, Player));

            attacks.Enqueue(new ATK_Wind_Lightning(Parent, Player));
            attacks.Enqueue(new ATK_FOLLOW(Parent, Player));

            attacks.Enqueue(new ATK_Wind_Gust(Parent, Player));
            attacks.Enqueue(new ATK_Wind_Gust(Parent, Player));
            attacks.Enqueue(new ATK_Wind_Gust(Parent, Player));
            attacks.Enqueue(new ATK_Wind_Gust(Parent, Player));

            attacks.Enqueue(new ATK_Wind_Burst(Parent, Player));
            attacks.Enqueue(new ATK_TIRED(Parent, Player));

            attacks.Enqueue(new ATK_Wind_Spin(Parent, Player));
            attacks.Enqueue(new ATK_Wind_Spin(Parent, Player));

            attacks.Enqueue(new ATK_FOLLOW(Parent, Player));

            attacks.Enqueue(new ATK_Wind_Burst(Parent, Player));
            attacks.Enqueue(new ATK_TIRED(Parent, Player));

            attacks.Enqueue(new ATK_Wind_Lightning(Parent, Player));
            attacks.Enqueue(new ATK_Wind_Lightning(Parent, Player));
            attacks.Enqueue(new ATK_Wind_Lightning(Parent, Player));

            return attacks;
        }
    }
    public override Vector2 HoverPOffset => new Vector2(8, 4);
    public override IEnumerator UnderRoutine() {
        while (true) {
            // Only while Tweens is empty, Speed.Y moves away from the player's height by 1 over
            // the vertical gap. A player 40 below gives -0.025, a player 40 above gives +0.025,
            // and a gap of 2 gives 0.5, so the push grows as the heights close. The inequality
            // check keeps the divisor from being zero.
            if (Tweens.Count == 0 && Player.Position.Y != Position.Y) Speed.Y -= 1 / (Player.Position.Y - Position.Y);
            yield return 0;
        }
    }

    public override ParticleType MakeAura() {
        ParticleType part = base.MakeAura();
        part.Color = new Color(0.3f, 1, 0.5f) * 0.5f;
        return part;
    }
    public override ParticleType MakeHover() {
        ParticleType part = base.MakeHover();
        part.Color = new Color(0.5f, 1, 0.7f) * 0.4f;
        // Color2 adds a faint dark second color. The 1.5 factor here matches the one Update
        // divides out and multiplies back in.
        part.Color2 = Color.Black * 0.1f;
        part.Size *= 1.5f;
        return part;
    }

    public override (ParticleType, ParticleType) MakePAttack() {
        // Uses the aura and hover colors without their alpha scaling.
        return base.MakePAttack(new Color(0.3f, 1, 0.5f), new Color(0.5f, 1, 0.7f));
    }
}
