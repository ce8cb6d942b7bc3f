/*
 * A solid block that swings around an anchor point taken from its first node, keeping its center
 * at a fixed distance from that point. A dash against the block picks a spin direction from the
 * dash and the arm angle, then hands it to the PinwheelAnchor through SpinAll. Spin starts a timed
 * rotation by a fixed angle, and Update eases the angle each frame and moves the block to the
 * matching point on the circle. Each block adds its own anchor when it enters the scene, and while
 * that anchor reports it is not joined, the block swaps it for whatever Join returns.
 */
using Celeste.Mod.Entities;
using System;
using Microsoft.Xna.Framework;
using Monocle;
using System.Globalization;
using System.Collections.Generic;
using Celeste.Mod.SantasGifts25;
using static Celeste.Mod.SantasGifts25.Entities.PinwheelAnchor;
using MonoMod.ModInterop;

namespace Celeste.Mod.SantasGifts25.Entities
{
    [CustomEntity("SantasGifts25/PinwheelBlock")]
    public class PinwheelBlock : Solid
    {
        /// <summary>
        /// Passed to the PinwheelAnchor constructor in Added.
        /// </summary>
        private int group;
        /// <summary>
        /// Angle added or subtracted per spin; the default of 180 degrees becomes pi radians.
        /// </summary>
        private float rotationPerHit_rad;
        private float moveDuration;
        private string easeType;

        /// <summary>
        /// Distance from the anchor to the block center. It is fixed at construction and reused
        /// every frame to place the block on its circle.
        /// </summary>
        private float armLength;
        /// <summary>
        /// Current arm angle in radians, measured from the anchor to the block center as atan2(y,
        /// x) in screen space, where y points down.
        /// </summary>
        private float rotation;
        private float spinStart;
        private float spinEnd;
        /// <summary>
        /// Progress of the current spin from 0 to 1. A value of 1 means idle, and Spin resets it to
        /// 0.
        /// </summary>
        private float lerp = 1;

        private Vector2 anchorPosition;
        public bool Moving => lerp < 1;



        private string texturesPath;
        private MTexture[,] ninePatchTexture;
        private MTexture[] connectorTexture;
        private MTexture blockAnchorTexture;
        internal MTexture pinwheelAnchorTexture;
        internal PinwheelAnchor Anchor;

        /// <summary>
        /// Falls back to -2 when the entity was not built from map data.
        /// </summary>
        public int ID => SourceData?.ID ?? -2;

        public PinwheelBlock(EntityData data, Vector2 offset)
            : base(data.Position + offset, data.Width, data.Height, false)
        {
            Depth = -9000;

            // The first node is the rotation center, so a block without nodes cannot work.
            if ((data.Nodes?.Length ?? 0) == 0)
            {
                throw new Exception("Pinwheel Block requires a node to specify the rotation anchor");
            }

            anchorPosition = data.Nodes[0] + offset;

            group = data.Int("group", 0);
            moveDuration = data.Float("moveTime", 0.75f);
            rotationPerHit_rad = data.Float("rotationDegrees", 180) * Calc.DegToRad;
            easeType = data.Attr("easeType", "linear").ToLowerInvariant();

            texturesPath = data.Attr("texturesPath", "objects/SSC2025/melvaria/PinwheelBlock/");

            // Example: center (100,50) and anchor (100,100) give the vector (0,-50), so armLength
            // is 50 and rotation is -pi/2, with the block straight above the anchor.
            armLength = (Center - anchorPosition).Length();
            rotation = Calc.Angle(Center - anchorPosition);

            spinStart = rotation;
            spinEnd = rotation;

            OnDashCollide = OnDashed;

            // The block texture is cut into a 3x3 grid of 8x8 tiles, where the first index is the
            // column and the second is the row. Render uses them as a nine-patch.
            ninePatchTexture = new MTexture[3, 3];
            MTexture txt = GFX.Game[texturesPath + "block"];
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    ninePatchTexture[i, j] = txt.GetSubtexture(i * 8, j * 8, 8, 8);
                }
            }

            CultureInfo info = new("en-us");
            List<MTexture> connectorTextures = new();
            // Loads connector00, connector01 and so on in order, and stops at the first missing
            // number, so frames must be numbered without gaps.
            for (int i = 0; i <= 63; i++)
            {
                string subPath = texturesPath + "connector" + i.ToString("D2", info);
                if (!GFX.Game.Has(subPath))
                {
                    break;
                }
                connectorTextures.Add(GFX.Game[subPath]);
            }
            if (connectorTextures.Count == 0)
            {
                Logger.Log(LogLevel.Error, "SantasGifts25", $"Pinwheel Block at {Position} could not find any connector textures at path {texturesPath}connectorXX");
                // With no frames found, the default path's first frame is used, so Render never
                // indexes an empty array.
                connectorTextures.Add(GFX.Game["objects/SSC2025/melvaria/PinwheelBlock/connector00"]);
            }
            connectorTexture = connectorTextures.ToArray();

            blockAnchorTexture = GFX.Game[texturesPath + "block-anchor"];
            pinwheelAnchorTexture = GFX.Game[texturesPath + "pinwheel-anchor"];
        }

        public override void Added(Scene scene)
        {
            base.Added(scene);
            // Each block starts with its own anchor at its node position, tagged with its group
            // and ID.
            scene.Add(Anchor = new PinwheelAnchor(anchorPosition, group, ID));
            Anchor.AddBlock(this);
        }

        public override void Update()
        {
            base.Update();

            if (!Anchor.Joined)
            {
                // Join may return a different anchor, and the block then follows that one from
                // here on.
                Anchor = Anchor.Join();
            }

            if (!Moving) return;

            // Each frame advances by DeltaTime / moveTime. With moveTime 0.75 at 60 fps, the step
            // is about 0.022, so a spin takes about 45 frames. The 0.01 floor avoids dividing by
            // zero or by a negative time.
            lerp = Calc.Approach(lerp, 1, Engine.DeltaTime / MathF.Max(moveDuration, 0.01f));
            if (lerp >= 1)
            {
                // Snaps exactly to the target so repeated spins do not accumulate easing error.
                rotation = spinEnd;
                Audio.Play("event:/game/general/wall_break_stone", Center);
            }
            else
            {
                rotation = GetEasedInterp(lerp, spinStart, spinEnd);
            }

            // Calc.Rotate of UnitX gives (cos, sin), so the target lies on the circle of radius
            // armLength around the anchor's current position.
            Vector2 target = Anchor.Position + Calc.Rotate(Vector2.UnitX, rotation) * armLength;
            MoveToCentered(target);
        }

        private DashCollisionResults OnDashed(Player player, Vector2 direction)
        {
            // A block that is already turning rebounds the player instead of starting another
            // spin.
            if (Moving) return DashCollisionResults.Rebound;
            PinwheelSpinDirection spinDir = GetSpinDirection(direction);
            if (spinDir == PinwheelSpinDirection.None) return DashCollisionResults.Rebound;

            Celeste.Freeze(0.05f);
            Audio.Play("event:/game/general/wall_break_wood", Center);
            Anchor.SpinAll(spinDir);

            return DashCollisionResults.NormalCollision;
        }

        private PinwheelSpinDirection GetSpinDirection(Vector2 dashDirection)
        {
            // hitVector is perpendicular to the arm, turned +90 degrees. A dash within 67.5
            // degrees of it means Clockwise, and one within 67.5 degrees of its opposite means
            // CounterClockwise. Example: with rotation 0, the block is right of the anchor and
            // hitVector is (0,1), so a downward dash gives an angle of 0 and returns Clockwise.
            Vector2 hitVector = Calc.Rotate(Vector2.UnitX, rotation + (MathF.PI / 2));
            // Clamping keeps acos within its domain when floating error pushes the dot product
            // just past plus or minus 1.
            float angle = MathF.Acos(Calc.Clamp(Vector2.Dot(dashDirection, hitVector), -1, 1));
            angle = MathF.Abs(angle);
            if (angle <= 3 * MathF.PI / 8)
            {
                return PinwheelSpinDirection.Clockwise;
            }
            else if (angle >= 5 * MathF.PI / 8)
            {
                return PinwheelSpinDirection.CounterClockwise;
            }
            // A dash roughly along the arm, between 67.5 and 112.5 degrees, does not spin the
            // block.
            return PinwheelSpinDirection.None;
        }

        public void Spin(PinwheelSpinDirection dir)
        {
            // Spin requests are ignored mid-rotation or with no direction.
            if (Moving || dir == PinwheelSpinDirection.None) return;

            // With y pointing down, adding to the angle turns the block clockwise on screen.
            float amt =  dir == PinwheelSpinDirection.Clockwise ? rotationPerHit_rad : -rotationPerHit_rad;
            spinStart = rotation;
            spinEnd = rotation + amt;
            lerp = 0;
        }

        /// <summary>
        /// Averages linear and cubic-in easing; at t = 0.5 this gives (0.5 + 0.125) / 2 = 0.3125.
        /// </summary>
        private static readonly Ease.Easer HybridEase = t => (Ease.Linear(t) + Ease.CubeIn(t)) * 0.5f;
        private static readonly Ease.Easer QuartIn = t => t * t * t * t;

        /// <summary>
        /// easeType was lowercased in the constructor, and any unlisted name falls back to linear
        /// easing.
        /// </summary>
        private float GetEasedInterp(float lerp, float min, float max)
        {
            Ease.Easer easer = easeType switch
            {
                "quadin" => Ease.QuadIn,
                "quadout" => Ease.QuadOut,
                "quadinout" => Ease.QuadInOut,

                "cubicin" => Ease.CubeIn,
                "cubicout" => Ease.CubeOut,
                "cubicinout" => Ease.CubeInOut,

                "quartin" => QuartIn,
                "quartout" => Ease.Invert(QuartIn),
                "quartinout" => Ease.Follow(QuartIn, Ease.Invert(QuartIn)),

                "quintin" => Ease.QuintIn,
                "quintout" => Ease.QuintOut,
                "quintinout" => Ease.QuintInOut,

                "sinein" => Ease.SineIn,
                "sineout" => Ease.SineOut,
                "sineinout" => Ease.SineInOut,

                "elasticin" => Ease.ElasticIn,
                "elasticout" => Ease.ElasticOut,
                "elasticinout" => Ease.ElasticInOut,

                "backin" => Ease.BackIn,
                "backout" => Ease.BackOut,
                "backinout" => Ease.BackInOut,

                "bouncein" => Ease.BounceIn,
                "bounceout" => Ease.BounceOut,
                "bounceinout" => Ease.BounceInOut,

                "linear" => Ease.Linear,
                "hybrid" => HybridEase,

                _ => Ease.Linear
            };
            // ClampedMap clamps the eased value to 0..1 before mapping it onto min..max, so the
            // angle stays between the start and end angles.
            return Calc.ClampedMap(easer(lerp), 0, 1, min, max);
        }

        public void MoveToCentered(Vector2 center)
        {
            // MoveTo takes the top-left corner, so half the size is subtracted from the wanted
            // center.
            MoveTo(center - 0.5f * new Vector2(Width, Height));
        }

        public override void Render()
        {
            // Block texture

            int fullWidth = (int)Width / 8 - 1;
            int fullHeight = (int)Height / 8 - 1;
            // fullWidth and fullHeight are the indices of the last tile. For a width of 32,
            // columns 0, 1 and 3 use the left, middle and right tiles, and column 2 also uses the
            // middle tile. For a width of 8, only the right-edge tile is drawn.
            for (int i = 0; i <= fullWidth; i++)
            {
                for (int j = 0; j <= fullHeight; j++)
                {
                    int texX = i < fullWidth ? Math.Min(i, 1) : 2;
                    int texY = j < fullHeight ? Math.Min(j, 1) : 2;
                    ninePatchTexture[texX, texY].Draw(Position + new Vector2(i * 8, j * 8));
                }
            }

            // Connector texture

            int texture = (int)(rotation / MathF.PI * 4 * connectorTexture.Length) % connectorTexture.Length;
            while (texture < 0) texture += connectorTexture.Length;

            // The arm is split into 16 px segments. For armLength 50, count is 3 and offset is 2,
            // so sprite centers sit 9, 25 and 41 px from the anchor, and the leftover space is
            // shared at both ends.
            int count = (int)Math.Round(armLength / 16f);
            float offset = armLength - count * 16f;
            for (int i = 0; i < count; i++)
            {
                Vector2 pos = Anchor.Position + Calc.Rotate(Vector2.UnitX, rotation) * (16 * (i + 0.5f) + offset * 0.5f);
                connectorTexture[texture].DrawCentered(pos, Color.White, 1, rotation);
            }

            // Block Anchor texture

            blockAnchorTexture.DrawCentered(Center);

            // The block's own components draw after the block art.
            base.Render();
        }
    }
}
