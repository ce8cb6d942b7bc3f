/*
 * A deadly thorn line runs from the entity position to its first node, or has zero length at the
 * position if there is no node. It is drawn as a row of randomly chosen 32-pixel tiles. A custom
 * collider tests points by their distance from the segment. Touching it kills the player, who is
 * sent away from the line on whichever side they were on.
 */
using System;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Entities.LilacIsle {
    [CustomEntity("SantasGifts25/ThornyBramble")]
    public class Bramble : Entity {
        /// <summary>
        /// The segment is stored in world coordinates that are fixed when the collider is built.
        /// </summary>
        private class BrambleCollider : ColliderList {
            private const int R = 4;
            
            private Point offset;
            private Point start;
            private int comparison;

            public BrambleCollider(Vector2 start, Vector2 end) : base() {
                this.start = new Point((int)float.Floor(start.X), (int)float.Floor(start.Y));
                Point end_p = new Point((int)float.Floor(end.X), (int)float.Floor(end.Y));

                offset = new Point(end_p.X - this.start.X, end_p.Y - this.start.Y);

                // Squared segment length times R squared. Collide compares this against the
                // squared cross product, so no square root is needed.
                comparison = (offset.X * offset.X + offset.Y * offset.Y) * R * R;
            }

            /// <summary>
            /// Each bound is the min or max of the two endpoints. The setters ignore writes, so the
            /// bounds always come from the segment.
            /// </summary>
            public override float Left {
                get => offset.X >= 0 ? this.start.X : this.start.X + offset.X;
                set {
                    // do nothing
                }
            }

            public override float Right {
                get => offset.X <= 0 ? this.start.X : this.start.X + offset.X;
                set {
                    // do nothing
                }
            }

            public override float Top {
                get => offset.Y >= 0 ? this.start.Y : this.start.Y + offset.Y;
                set {
                    // do nothing
                }
            }

            public override float Bottom {
                get => offset.Y <= 0 ? this.start.Y : this.start.Y + offset.Y;
                set {
                    // do nothing
                }
            }

            public override bool Collide(Vector2 point) {
                Point point1 = new Point((int)float.Floor(point.X) - start.X, (int)float.Floor(point.Y) - start.Y);

                // bounds check
                if (point1.X > int.Max(R, offset.X)) 
                    return false;
                if (point1.X < int.Min(-R, offset.X)) 
                    return false;
                if (point1.Y > int.Max(R, offset.Y)) 
                    return false;
                if (point1.Y < int.Min(-R, offset.Y)) 
                    return false;

                // The cross product's magnitude equals the distance from the line times the
                // segment length, so area squared below comparison means the distance is under R.
                // With offset (10,0), point (5,3) gives area -30 and 900 < 1600, a hit; point
                // (5,5) gives 2500, a miss.
                long area = (long)point1.X * offset.Y - (long)point1.Y * offset.X;
                return area * area < comparison;
            }

            public override bool Collide(Hitbox hitbox) {
                // Hitbox corners are relative to their entity, so its position is added (zero if
                // detached) to get world points. Only the four corners are tested against the
                // segment.
                Vector2 parentPos = hitbox.Entity?.Position ?? Vector2.Zero;
                return Collide(hitbox.BottomLeft + parentPos) ||
                    Collide(hitbox.BottomRight + parentPos) ||
                    Collide(hitbox.TopLeft + parentPos) ||
                    Collide(hitbox.TopRight + parentPos);
            }

            /// <summary>
            /// Debug outline: the segment is drawn four times, each copy shifted diagonally by R.
            /// </summary>
            public override void Render(Camera camera, Color color) {
                Vector2 start = this.start.ToVector2();
                Vector2 end = this.offset.ToVector2() + start;

                Draw.Line(start - Vector2.One * R, end - Vector2.One * R, Color.Red);
                Draw.Line(start + Vector2.One * R, end + Vector2.One * R, Color.Red);
                Draw.Line(start + new Vector2(R, -R), end + new Vector2(R, -R), Color.Red);
                Draw.Line(start + new Vector2(-R, R), end + new Vector2(-R, R), Color.Red);
            }
        }

        private Vector2 endPos = Vector2.Zero;
        public Bramble(EntityData data, Vector2 offset, EntityID ID) : base(data.Position + offset) {
            endPos = data.FirstNodeNullable(offset) ?? Position;
            Collider = new BrambleCollider(Position, endPos);

            var brambles = GFX.Game.GetAtlasSubtextures("objects/SSC2025/lilacisle/bramble");

            Vector2 diff = endPos - Position;
            float dist = diff.Length();
            Vector2 norm = diff / dist;

            float rot = Calc.Angle(norm);

            // Tiles are 32 pixels long, and the last one is pulled back by the overshoot so that
            // it ends at the node. For length 80: count is 3, overlap is 16, and the centres sit
            // at 16, 48 and 64.
            int count = (int)float.Ceiling(dist / 32f);
            float overlap = count * 32f - dist;
            // Seeding from the entity ID plus the end X gives the same tile choice each time the
            // room loads. PopRandom restores the shared generator.
            Calc.PushRandom(ID.ID + (int)endPos.X);
            for (int i = 0; i < count; i++) {
                Vector2 pos = (32f * i + 16f)*norm;
                if (i == count - 1) pos -= norm * overlap;
                Add(new Image(Calc.Choose(Calc.Random, brambles)) {
                    Position = pos,
                    Rotation = rot,
                    Origin = Vector2.One * 16f
                });
            }
            Calc.PopRandom();

            Add(new PlayerCollider(OnPlayer));
        }

        public void OnPlayer(Player player) {
            // This is the perpendicular to the line. The sign of the player's dot product with it
            // picks their side, so the death direction points away from the bramble.
            Vector2 norm = Calc.Perpendicular(Calc.SafeNormalize(endPos - Position));
            Vector2 toPlayer = (MathF.Sign(Vector2.Dot(player.Position - Position, norm)) * norm);

            player.Die(toPlayer);
        }
    }
}
