/*
 * Fire variant of the trigger boss, built on the shared TriggerBoss base: it swaps in a fire
 * sprite, orange aura and hover particle colors, and a fixed attack script. GetRoutine hands the
 * base a new Pattern bound to this boss and its Player, and Pattern.ConstructRoutine returns a
 * queue of 31 attacks in the order they were enqueued. CustomEntity lets map data place it, and
 * TrackedAs lets tracker lookups for TriggerBoss find it.
 */
using Celeste.Mod.Entities;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.SantasGifts25.Entities;

namespace Celeste.Mod.SantasGifts25.Entities;

[TrackedAs(typeof(TriggerBoss))]
[CustomEntity("SantasGifts25/TriggerBoss/Fire")]
public class EmberBoss : TriggerBoss {
    public override string SpritePath => "SWMG_fire";

    public EmberBoss(EntityData data, Vector2 offset) : base(data, offset) {

    }

    /// <summary>
    /// Each call creates a new Pattern, so no routine object is shared between calls.
    /// </summary>
    public override AttackRoutine GetRoutine() {
        return new Pattern(this, Player);
    }



    private class Pattern : AttackRoutine {
        public Pattern(TriggerBoss boss, Player player) : base(boss, player) { }
        /// <summary>
        /// The first four pairs run ATK_FOLLOW and then one of each fire attack (mine, rain, ball,
        /// slam), followed by a FOLLOW and ball pair. From there each attack comes before its
        /// ATK_FOLLOW. The final ATK_Fire_Ball has no FOLLOW after it, and 15 of the 31 entries are
        /// ATK_FOLLOW.
        /// </summary>
        public override Queue<Attack> ConstructRoutine() {
            Queue<Attack> attacks = new();

            attacks.Enqueue(new ATK_FOLLOW(Parent, Player));
            attacks.Enqueue(new ATK_Fire_Mine(Parent, Player));

            attacks.Enqueue(new ATK_FOLLOW(Parent, Player));
            attacks.Enqueue(new ATK_Fire_Rain(Parent, Player));

            attacks.Enqueue(new ATK_FOLLOW(Parent, Player));
            attacks.Enqueue(new ATK_Fire_Ball(Parent, Player));

            attacks.Enqueue(new ATK_FOLLOW(Parent, Player));
            attacks.Enqueue(new ATK_Fire_Slam(Parent, Player));


            attacks.Enqueue(new ATK_FOLLOW(Parent, Player));
            attacks.Enqueue(new ATK_Fire_Ball(Parent, Player));

            attacks.Enqueue(new ATK_Fire_Rain(Parent, Player));
            attacks.Enqueue(new ATK_FOLLOW(Parent, Player));

            attacks.Enqueue(new ATK_Fire_Rain(Parent, Player));
            attacks.Enqueue(new ATK_FOLLOW(Parent, Player));

            attacks.Enqueue(new ATK_Fire_Mine(Parent, Player));
            attacks.Enqueue(new ATK_FOLLOW(Parent, Player));

            attacks.Enqueue(new ATK_Fire_Ball(Parent, Player));
            attacks.Enqueue(new ATK_FOLLOW(Parent, Player));

            attacks.Enqueue(new ATK_Fire_Slam(Parent, Player));
            attacks.Enqueue(new ATK_FOLLOW(Parent, Player));


            attacks.Enqueue(new ATK_Fire_Slam(Parent, Player));
            attacks.Enqueue(new ATK_FOLLOW(Parent, Player));

            attacks.Enqueue(new ATK_Fire_Ball(Parent, Player));
            attacks.Enqueue(new ATK_FOLLOW(Parent, Player));

            attacks.Enqueue(new ATK_Fire_Mine(Parent, Player));
            attacks.Enqueue(new ATK_FOLLOW(Parent, Player));

            attacks.Enqueue(new ATK_Fire_Slam(Parent, Player));
            attacks.Enqueue(new ATK_FOLLOW(Parent, Player));

            attacks.Enqueue(new ATK_Fire_Rain(Parent, Player));
            attacks.Enqueue(new ATK_FOLLOW(Parent, Player));

            attacks.Enqueue(new ATK_Fire_Ball(Parent, Player));

            return attacks;
        }
    }
    public override ParticleType MakeAura() {
        ParticleType part = base.MakeAura();
        // Multiplying a Color by a float scales all four channels, alpha included, so the orange
        // aura is drawn at half strength; the other base settings are kept.
        part.Color = new Color(1, 0.5f, 0.3f) * 0.5f;
        return part;
    }
    public override ParticleType MakeHover() {
        ParticleType part = base.MakeHover();
        // Lighter orange than the aura, and scaled by 0.7 instead of 0.5, so hover particles show
        // more strongly than the aura.
        part.Color = new Color(1, 0.7f, 0.5f) * 0.7f;
        return part;
    }
}
