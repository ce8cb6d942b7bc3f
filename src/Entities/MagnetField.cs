/*
 * Rectangular field, 32 px wide, that reaches a given distance out from a magnet's position in one
 * direction and exposes Attraction and Direction to other code. Attraction has magnitude 1300 and
 * points back toward the magnet; a field extending Down gets (0, -1300). Render tiles one texture
 * along the field's length.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Celeste.Mod.Entities;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Entities {

    [Tracked]
    public class MagnetField : Entity {
        static readonly float acceleration = 1300;
        static readonly int width = 32;
        /// <summary>
        /// Looked up once when the class is first used, so the game atlas has to be loaded by then.
        /// </summary>
        private static MTexture texture = GFX.Game["objects/SSC2025/melvaria/attractionfield00"];

        public Vector2 Attraction { get; set; }
        public string Direction { get; private set; }

        private static Vector2 GetAttraction(string extendDir) {
            return extendDir switch {
                "Up" => new Vector2(0, acceleration),
                "Down" => new Vector2(0, -acceleration),
                "Left" => new Vector2(acceleration, 0),
                "Right" => new Vector2(-acceleration, 0),
                _ => Vector2.Zero
            };
        }

        /// <summary>
        /// The box runs outward from the position: Up and Left use a negative offset so the box
        /// ends at the magnet, and Down and Right start at it. An unknown direction gives a 32 px
        /// square.
        /// </summary>
        private static Hitbox GetHitbox(int distance, string extendDir) {
            return extendDir switch {
                "Up" => new Hitbox(width, distance, -width / 2, -distance),
                "Down" => new Hitbox(width, distance, -width / 2, 0),
                "Left" => new Hitbox(distance, width, -distance, -width / 2),
                "Right" => new Hitbox(distance, width, 0, -width / 2),
                _ => new Hitbox(width, width, -width / 2, -width / 2)
            };
        }

        public MagnetField(Vector2 pos, int distance, string extendDirection) : base(pos) {
            Direction = extendDirection;
            Attraction = GetAttraction(extendDirection);
            Collider = GetHitbox(distance, extendDirection);
            Depth = 2000;
        }

        public override void Render() {
			base.Render();
			
			// Copies are drawn while i is below the length divided by the texture height. A 96 px
			// field with a 16 px texture gives 6 copies, while 100 / 16 = 6.25 gives 7, and the
			// last copy overhangs.
			for (int i = 0; i < (Direction == "Up" || Direction == "Down" ? Collider.Height : Collider.Width) / texture.Height; i++) {
                Vector2 offset = Direction switch {
                    "Up" => new Vector2(0, -i * texture.Height),
                    "Down" => new Vector2(0, i * texture.Height),
                    "Left" => new Vector2(-i * texture.Height, 0),
                    "Right" => new Vector2(i * texture.Height, 0),
                    _ => Vector2.Zero
                };

                float rotation = Direction switch {
                    "Up" => MathF.PI,
                    "Down" => 0,
                    "Left" => MathF.PI / 2,
                    "Right" => -MathF.PI / 2,
                    _ => 0
                };

                // The origin is the texture's top-center, and the rotation matches the magnet
                // sprite's, so each copy is centered across the field's width.
                texture.Draw(
                    Position + offset,
                    Vector2.UnitX * 0.5f * texture.Width,
                    Color.White, 1, rotation);
            }
        }
    }
}
