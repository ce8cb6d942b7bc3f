/*
 * Magic trigger that, after braking the player to a stop, freezes nearby triggers into temporary
 * solid blocks and stalls vulnerable bosses. MagicEnd attaches an expanding ring effect to the
 * player and adds a short-lived collider entity. When that entity wakes, it checks the triggers of
 * every RenderTriggerController within 64 px and creates or refreshes a FrozenTrigger for each,
 * then removes itself. Each FrozenTrigger is a solid with its trigger's rectangle that follows the
 * trigger and expires after 1.5 s.
 */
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

[CustomEntity("SantasGifts25/SP_FreezeTrigger")]
public class SP_Freeze : MagicTrigger
{
    private Dictionary<Trigger, FrozenTrigger> Frozen;

    public SP_Freeze(EntityData data, Vector2 offset) : base(data, offset) { }

    public override void MagicBegin(Player self)
    {
        Frozen = new Dictionary<Trigger, FrozenTrigger>();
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
        self.Add(new FreezeFlash(self));
        Scene.Add(new FreezeFlashCollider(self, this));
        Audio.Play("event:/game/09_core/iceblock_reappear");
    }

    public override int MagicUpdate(Player self)
    {
        return (self.Speed != Vector2.Zero) ? MagicState.StMagic : 0;
    }

    internal class FreezeFlash : Component
    {
        private float t = 1f;
        private Player Player;
        public FreezeFlash(Player player) : base(true, true)
        {
            Player = player;
        }

        public override void Update()
        {
            base.Update();
            // t falls from 1 to 0 at 5 per second, so the ring lasts 0.2 s.
            t -= Engine.DeltaTime * 5f;
            if (t <= 0)
            {
                RemoveSelf();
            }
        }

        public override void Render()
        {
            base.Render();
            // At t = 0.5 the ring has radius 32, thickness 8 and half opacity. It grows to 64 px,
            // matching the collider's radius.
            Draw.Circle(Player.Center, 64 * (1 - t), Color.AliceBlue * t, 16 * (1 - t), 16);
        }
    }

    internal class FreezeFlashCollider : Entity
    {
        private SP_Freeze Trigger;
        public FreezeFlashCollider(Player player, SP_Freeze trigger) : base(player.Center)
        {
            Trigger = trigger;
            Collider = new Circle(64);
        }

        /// <summary>
        /// The check runs once, in Awake, and the entity removes itself at the end.
        /// </summary>
        public override void Awake(Scene scene)
        {
            foreach (RenderTriggerController renderer in Scene.Tracker.GetEntities<RenderTriggerController>().Cast<RenderTriggerController>().ToList())
            {
                foreach (var trigger in renderer.Triggers)
                {
                    if (CollideCheck(trigger))
                    {
                        // FrozenTrigger is tracked, so an existing freeze of the same trigger is
                        // found and its lifetime reset to 1.5 s instead of a second block being
                        // added.
                        FrozenTrigger[] exist = Scene.Tracker.GetEntities<FrozenTrigger>().Cast<FrozenTrigger>().Where(f => f.Parent == trigger).ToArray();

                        if (exist != null && exist.Any())
                        {
                            exist[0].lifetime = 1.5f;
                        }
                        else
                        {
                            var frozen = new FrozenTrigger(trigger);
                            Scene.Add(frozen);
                        }
                    }
                }
            }

            foreach (TriggerBoss boss in CollideAll<TriggerBoss>())
            {
                if (boss.Vulnerable)
                {
                    // Bosses in range that are not vulnerable are left unchanged.
                    boss.Frozen = 2;
                }
            }

            RemoveSelf();
        }
    }

    [Tracked(false)]
    internal class FrozenTrigger : Solid
    {
        public Trigger Parent;
        public float lifetime = 1.5f;

        public FrozenTrigger(Trigger t) : base(t.Position, t.Width, t.Height, false)
        {
            Parent = t;
        }

        public override void Added(Scene scene)
        {
            base.Added(scene);
        }

        public override void Update()
        {
            base.Update();

            lifetime -= Engine.DeltaTime;
            // Following the trigger keeps the block aligned when the trigger moves, for example
            // under a wind push.
            Position = Parent.Position;
            if (lifetime <= 0)
            {
                RemoveSelf();
            }
        }

        public override void Render()
        {
            base.Render();
            Draw.Rect(Collider, Color.SkyBlue * 0.5f);
        }
    }
}
