/*
 * Magic trigger that, after braking the player to a stop, launches the player along the aim
 * direction and releases a gust behind them. The gust is a 32 px circle centered 32 px behind the
 * player. When added, it starts a decaying push on each overlapping trigger listed by the first
 * RenderTriggerController the tracker returns, flings overlapping bosses and then removes itself.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using Celeste;
using Celeste.Mod.Entities;
using Celeste.Mod.SantasGifts25.Entities;

using Microsoft.Xna.Framework;
using Monocle;
using Microsoft.Xna.Framework.Graphics;
using MonoMod.Utils;

namespace Celeste.Mod.SantasGifts25.Triggers;

[CustomEntity("SantasGifts25/SP_WindTrigger")]
public class SP_Wind : MagicTrigger
{
    public SP_Wind(EntityData data, Vector2 offset) : base(data, offset) { }

    public override void MagicBegin(Player self)
    {

    }

    public override IEnumerator MagicCoroutine(Player self)
    {
        while (self.Speed != Vector2.Zero)
        {
            self.Speed = Calc.Approach(self.Speed, Vector2.Zero, Engine.DeltaTime * 1000f);
            yield return null;
        }
    }

    public override void MagicEnd(Player self)
    {
        // The dash count is saved and restored around the launch so the launch leaves the player's
        // dashes unchanged.
        int d = self.Dashes;
        // Exploding from a point 8 px behind the player along the aim line launches the player in
        // the aim direction.
        self.ExplodeLaunch(self.Position - Input.GetAimVector(self.Facing) * 8, false, false);
        self.Dashes = d;
        Scene.Add(new Windburst(self));

        Audio.Play("event:/new_content/game/10_farewell/puffer_splode");
    }

    public override int MagicUpdate(Player self)
    {
        return (self.Speed != Vector2.Zero) ? MagicState.StMagic : 0;
    }

    internal class Windburst : Entity
    {
        private Player Player;

        public Windburst(Player self) : base(self.Position - Input.GetAimVector(self.Facing) * 32)
        {
            Player = self;
            Collider = new Circle(32);
        }

        public override void Added(Scene scene)
        {
            base.Added(scene);
            RenderTriggerController renderer = Scene.Tracker.GetEntity<RenderTriggerController>();

            foreach (Trigger trigger in CollideAll<Trigger>().Where(m => renderer.Triggers.Contains(m)))
            {
                trigger.Add(new Coroutine(PushbackRoutine(Input.GetAimVector(Player.Facing) * -128, trigger), true));
            }

            foreach (TriggerBoss boss in CollideAll<TriggerBoss>())
            {
                // Bosses are sent at 1280 px/s opposite the aim direction, away from the player.
                boss.Speed = Input.GetAimVector(Player.Facing) * -1280;
            }

            RemoveSelf();
        }

        /// <summary>
        /// The push starts at 128 px/s and brakes at 64 px/s², so it lasts 2 s and moves a trigger
        /// about 128 px.
        /// </summary>
        private IEnumerator PushbackRoutine(Vector2 amount, Trigger t)
        {
            while (amount != Vector2.Zero)
            {
                t.Position += amount * Engine.DeltaTime;
                amount = Calc.Approach(amount, Vector2.Zero, Engine.DeltaTime * 64f);
                yield return 0;
            }
        }
    }
}
