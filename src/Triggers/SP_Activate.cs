/*
 * Magic trigger that, once the player has braked to a stop, fires a small probe in the aim
 * direction that activates other triggers it crosses. While in StMagic, the coroutine brakes the
 * player's speed at 1000 px/s² and MagicUpdate keeps the state until speed reaches zero. Leaving
 * the state runs MagicEnd, which spawns the probe unless one is already in the scene.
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

[CustomEntity("SantasGifts25/SP_ActivateTrigger")]
public class SP_Activate : MagicTrigger
{
    public SP_Activate(EntityData data, Vector2 offset) : base(data, offset) { }
    public override void MagicBegin(Player self)
    {

    }

    public override void MagicEnd(Player self)
    {
        if (Scene.Tracker.GetEntity<ActivatorCollider>() != null)
        {
            return;
        }
        ActivatorCollider coll = new ActivatorCollider(self);
        Scene.Add(coll);
        Audio.Play("event:/game/05_mirror_temple/swapblock_move");
    }

    public override IEnumerator MagicCoroutine(Player self)
    {
        // Braking from 200 px/s takes about 0.2 s.
        while (self.Speed != Vector2.Zero)
        {
            self.Speed = Calc.Approach(self.Speed, Vector2.Zero, Engine.DeltaTime * 1000f);
            yield return null;
        }
    }

    public override int MagicUpdate(Player self)
    {
        return (self.Speed != Vector2.Zero) ? MagicState.StMagic : 0;
    }


    /// <summary>
    /// Tracked so MagicEnd can find an existing probe.
    /// </summary>
    [Tracked(false)]
    public class ActivatorCollider : Entity
    {
        private Player Parent;
        private List<Trigger> Activated;
        private Vector2 dir;
        public ActivatorCollider(Player parent) : base(parent.Center)
        {
            Collider = new Hitbox(1, 1, 1, -4);
            Parent = parent;
            Activated = new List<Trigger>();
            dir = Input.GetAimVector(parent.Facing);
        }

        public override void Awake(Scene scene)
        {
            base.Awake(scene);
        }

        public override void Update()
        {
            base.Update();

            // At 1000 px/s, the probe passes 64 px from the player's position after about four
            // frames at 60 fps, then removes itself.
            if (Vector2.DistanceSquared(Position, Parent.Position) > 64 * 64)
            {
                RemoveSelf();
                return;
            }

            Position += Engine.DeltaTime * dir * 1000;

            foreach (var renderer in Scene.Tracker.GetEntities<RenderTriggerController>().Cast<RenderTriggerController>().ToList())
            {
                foreach (var trigger in renderer.Triggers)
                {
                    // Each trigger receives OnEnter with the player at most once per probe;
                    // SP_Activate triggers are skipped.
                    if (CollideCheck(trigger) && !Activated.Contains(trigger) && trigger is not SP_Activate)
                    {
                        trigger.OnEnter(Parent);
                        Activated.Add(trigger);
                    }
                }
            }
        }

        public override void Render()
        {
            base.Render();
            // Draws a 4×4 outline around the hitbox and a line back to the player's center.
            Draw.HollowRect(Collider.AbsolutePosition - new Vector2(1, 1), 4, 4, Color.White);
            Draw.Line(Parent.Center, Collider.AbsolutePosition, Color.White);
        }
    }
}
