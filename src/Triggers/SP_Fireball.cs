/*
 * Magic trigger that, after braking the player to a stop, launches an accelerating fireball along
 * the aim direction and recoils the player the other way. The fireball melts IceBlocks it touches
 * into WaterBlocks, gives holdable actors a decaying push and damages a boss through its hurtbox.
 * It disappears on hitting solids or leaving the level bounds. MagicBegin rebuilds the tracker's
 * IceBlock list, so the fireball's IceBlock collision checks see every ice block in the scene.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using Celeste;
using Celeste.Mod.Entities;
using Celeste.Mod.SantasGifts25.Entities;
using Celeste.Mod.FemtoHelper.Entities;

using Microsoft.Xna.Framework;
using Monocle;
using Microsoft.Xna.Framework.Graphics;
using MonoMod.Utils;

namespace Celeste.Mod.SantasGifts25.Triggers;

[CustomEntity("SantasGifts25/SP_FireballTrigger")]
public class SP_Fireball : MagicTrigger
{
    public SP_Fireball(EntityData data, Vector2 offset) : base(data, offset) { }

    public override void MagicBegin(Player self)
    {
        // The entry is removed before being re-added because adding an existing key to the
        // tracker's dictionary would throw.
        Scene.Tracker.Entities.Remove(typeof(IceBlock));
        Scene.Tracker.Entities.Add(typeof(IceBlock), Scene.Entities.FindAll<IceBlock>().Cast<Entity>().ToList());
    }

    public override void MagicEnd(Player self)
    {
        Fireball f = new Fireball(self);
        // Recoil adds 160 px/s opposite the aim direction to whatever speed the player already
        // has.
        self.Speed -= Input.GetAimVector(self.Facing) * 160;
        Scene.Add(f);

        Audio.Play("event:/game/09_core/bounceblock_reappear");
    }

    public override IEnumerator MagicCoroutine(Player self)
    {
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
    /// Braking is faster at higher speed: the rate is the squared length over 50, with a floor of
    /// 100 px/s². A push of 100 px/s brakes at 200, while one of 50 px/s brakes at the floor. Any
    /// collision zeroes the push, ending the routine.
    /// </summary>
    public static IEnumerator HoldableBoost(Actor e, Vector2 amount)
    {
        while (amount != Vector2.Zero)
        {
            amount = Calc.Approach(amount, Vector2.Zero, Engine.DeltaTime * Math.Max(amount.LengthSquared() / 50f, 100f));
            e.MoveH(amount.X * Engine.DeltaTime, collisionData =>
            {
                amount = Vector2.Zero;
            }, null);
            e.MoveV(amount.Y * Engine.DeltaTime, collisionData =>
            {
                amount = Vector2.Zero;
            }, null);
            yield return 0;
        }
    }

    [Tracked(false)]
    public class Fireball : Entity
    {
        private Vector2 dir;
        private float vel = 1f;

        private Sprite sprite;
        private WaterBlock water;

        /// <summary>
        /// Spawns 16 px along the aim direction from the player's center, raised 8 px.
        /// </summary>
        public Fireball(Player parent) : base(parent.Center + Input.GetAimVector(parent.Facing) * 16f + new Vector2(0, -8))
        {
            dir = Input.GetAimVector(parent.Facing);

            Collider = new Circle(6f);
            Add(sprite = GFX.SpriteBank.Create("fireball"));
        }

        public override void Update()
        {
            base.Update();

            foreach (IceBlock ice in CollideAll<IceBlock>())
            {
                var _data = new EntityData();
                _data.Position = ice.Position;
                _data.Width = (int)ice.Width;
                _data.Height = (int)ice.Height;
                _data.Values = new Dictionary<string, object>
                {
                    { "spritePath", "objects/SSC2025/grog/waterBright" }
                };

                Scene.Add(water = new WaterBlock(_data, Vector2.Zero));
                // Removal waits until the scene updates its entity lists, so the rest of this
                // Update still runs.
                RemoveSelf();
                water.Collider = new Hitbox(water.Width, water.Height);

                for (int i = 0; i < ice.Width; i += 4)
                {
                    for (int j = 0; j < ice.Height; j += 4)
                    {
                        // Particles sit on a 4 px grid spanning the ice's size, placed relative to
                        // the fireball's position with ±2 px jitter, and fly away from the ice's
                        // center.
                        Vector2 position = Position - new Vector2(-4, ice.Height - 4) + new Vector2(i + 2, j + 2) + Calc.Range(Calc.Random, -Vector2.One * 2f, Vector2.One * 2f);
                        (Scene as Level).Particles.Emit(IceBlock.P_Deactivate, position, Calc.Angle(position - ice.Center));
                    }
                }
                Audio.Play("event:/game/09_core/bounceblock_break");
                ice.Active = ice.Collidable = ice.Visible = false;
                ice.solid.RemoveSelf();
                ice.RemoveSelf();
            }

            foreach (Actor item in CollideAllByComponent<Holdable>().Select(h => h.Entity))
            {
                // Each holdable is pushed at 100 * vel px/s along the fireball's direction.
                item.Add(new Coroutine(HoldableBoost(item, dir * 100f * vel), true));
                RemoveSelf();
            }

            foreach (ATK_TIRED.Hurtbox hb in CollideAll<ATK_TIRED.Hurtbox>())
            {
                TriggerBoss boss = hb.Boss;
                if (boss is not null && boss.CanDamage)
                {
                    Engine.FreezeTimer = 0.1f;

                    Audio.Play("event:/game/06_reflection/fall_spike_smash");
                    Audio.Play("event:/game/06_reflection/fall_spike_smash");
                    Audio.Play("event:/game/06_reflection/fall_spike_smash");

                    for (int i = 0; i < 25; i++)
                    {
                        var pos = Calc.Range(Calc.Random, hb.Boss.TopLeft, hb.Boss.BottomRight);
                        hb.Boss.SceneAs<Level>()?.ParticlesFG.Emit(hb.Boss.p_Attack, pos);
                        hb.Boss.SceneAs<Level>()?.ParticlesFG.Emit(hb.Boss.p_AtkBloom, pos);
                    }

                    hb.Boss.health--;
                    hb.Boss.Add(new Coroutine(hb.Boss?.InvincibilityRoutine(), true));
                }
                // Any hurtbox hit consumes the fireball, even when the boss cannot be damaged.
                RemoveSelf();
            }

            if (CollideCheck<Solid>())
            {
                RemoveSelf();
            }

            Vector2 move = dir * Engine.DeltaTime * 100 * vel;
            // Movement is split into sub-steps no longer than half the collider's width, which is
            // 6 px for the 12 px circle. It stops at a Solid or IceBlock so the checks above
            // handle the contact next frame. For example, a 14 px move becomes 3 steps of about
            // 4.7 px.
            int steps = (int)Math.Ceiling(move.Length() / (Collider.Width / 2f));
            for (int s = 0; s < steps; s++)
            {
                Position += move / steps;
                if (CollideCheck<Solid>() || CollideCheck<IceBlock>())
                {
                    break;
                }
            }

            if (SceneAs<Level>()?.IsInBounds(Position) == false)
            {
                RemoveSelf();
            }
            // vel grows 10% per frame. After 10 frames it is about 2.59, so the fireball moves
            // about 259 px/s.
            vel *= 1.1f;
        }
    }
}
