/*
 * Magnet with a 32 by 32 hitbox centered on its position that owns a MagnetField reaching
 * fieldDistance pixels in its direction. The field enters and leaves the scene together with the
 * magnet. Break plays sounds and the break animation, turns off collision, removes the field,
 * scatters debris and removes the magnet once the animation finishes.
 */
using System;
using Microsoft.Xna.Framework;
using Celeste.Mod.Entities;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Entities {
    [CustomEntity("SantasGifts25/Magnet")]
    [Tracked]
    public class Magnet : Entity {
        private Monocle.Sprite sprite;
        private MagnetField field;
        private string direction;
        private int fieldDistance = 96;

        public Magnet(EntityData data, Vector2 offset) : base(data.Position + offset) {
            Collider = new Hitbox(32f, 32f, -16f, -16f);

            Add(sprite = GFX.SpriteBank.Create("SSC2025_melvaria_magnet"));
            direction = data.Attr("direction", "Down");
            fieldDistance = data.Int("fieldDistance", 96);
            field = new MagnetField(Position, fieldDistance, direction);
            Depth = 1950;

            // The sprite faces its field. Down is unrotated, Up is turned half a turn, and Left
            // and Right a quarter turn in opposite directions. Any other direction string throws
            // while the entity loads.
            switch (direction) {
                case "Up": sprite.Rotation = MathF.PI; break;
                case "Down": sprite.Rotation = 0; break;
                case "Left": sprite.Rotation = MathF.PI / 2; break;
                case "Right": sprite.Rotation = -MathF.PI / 2; break;
                default: throw new Exception($"Invalid direction {direction} for Magnet at {Position}");
            }
        }

        public override void Added(Scene scene) {
            base.Added(scene);
            scene.Add(field);
        }

        public override void Removed(Scene scene) {
            base.Removed(scene);
            field.RemoveSelf();
        }

        public void Break() {
            // Also need to create debris on the magnet and remove the magnetic field
            Audio.Play("event:/game/05_mirror_temple/magneticblock_break", Position);
            sprite.Play("break");
            Collidable = false;
            field.RemoveSelf();

            sprite.OnFinish = (anim) => RemoveSelf();
            // Debris sits on a 6 px grid. With the 32 px box, i and j run from 0 to 5 (32 / 6 ≈
            // 5.33), which makes 36 cells before the Solid check.
            float debWidth = 6;

            for(int i = 0; i < Width / debWidth; i++) {
                for(int j = 0; j < Height / debWidth; j++) {
                    // This is an awesome condition
                    // Without this, it looks rather terrible, but this looks VERY cool
                    if (!Scene.CollideCheck<Solid>(new Rectangle(
                        (int)(Left + i * debWidth),
                        (int)(Top + j * debWidth),
                        8, 8))) {
                        // Each piece starts 4 px into its cell and is blasted away from the
                        // magnet's center.
                        Scene.Add(
                            Engine.Pooler.Create<Debris>()
                            .Init(TopLeft + new Vector2(4 + i * debWidth, 4 + j * debWidth), '8', true)
                            .BlastFrom(Center));
                    }
                }
            }

            // A second sound, lower in pitch and louder, layered on top of the break sound.
            var instance = Audio.Play("event:/game/general/diamond_touch", Position);
            instance.setPitch(0.5f);
            instance.setVolume(1.4f);
        }
    }
}
