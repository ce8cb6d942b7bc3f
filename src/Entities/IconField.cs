/*
 * Seeker-barrier field whose inside is drawn as a scrolling, wobbling tiled pattern of an animated
 * icon. On awake it finds the barrier renderer that lists this field and hides that renderer so it
 * no longer draws by itself. Each update redraws that renderer into a screen-sized target shifted
 * by the camera. It then tiles the icon into a second target the size of the field. Render only
 * draws those two targets, so their contents come from the most recent Update.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using Celeste;
using Celeste.Mod.Entities;
using Celeste.Mod.SantasGifts25.Utils;
using Monocle;
using MonoMod.Utils;

namespace Celeste.Mod.SantasGifts25.Entities
{
    [Tracked(false)]
    [CustomEntity("SantasGifts25/IconField")]
    public class IconField : SeekerBarrier
    {
        private Sprite Icon;

        private Color color;
        private Color IconTint;

        private Vector2 offset = Vector2.Zero;

        private VirtualRenderTarget Target;
        private VirtualRenderTarget Field;
        private Vector2 fieldOrigin;

        private Vector2 Speed;

        private Vector2 Frequency;
        private Vector2 Amplitude;

        private SineWave SineX;
        private SineWave SineY;

        private Vector2 Padding;

        private SeekerBarrierRenderer BarrierRenderer;

        private float IconWidth;
        private float IconHeight;

        public IconField(EntityData data, Vector2 offset) : base(data, offset)
        {
            Icon = new(GFX.Game, data.Attr("icon", ""));

            color = data.HexColorWithNonPremultipliedAlpha("color", Color.White);
            IconTint = data.HexColorWithNonPremultipliedAlpha("iconTint", Color.White);

            Target = new VirtualRenderTarget("SSC2025_IconField" + data.ID, (int)Width, (int)Height, 1, false, false);
            // Sized to the display mode rather than the level; the barrier renderer's world-space
            // output is shifted by the camera position into it.
            Field = new VirtualRenderTarget("SSC2025_IconFieldBG" + data.ID, Engine.Graphics.GraphicsDevice.DisplayMode.Width, Engine.Graphics.GraphicsDevice.DisplayMode.Height, 1, false, false);

            this.Speed = data.Vector2("speedX", "speedY", Vector2.One * 10);

            this.Frequency = data.Vector2("freqX", "freqY", Vector2.One);
            this.Amplitude = data.Vector2("ampX", "ampY", Vector2.Zero);

            // One random value in [0, 360) is added to both configured sine offsets. Separate
            // fields therefore wobble out of step, while X and Y in one field keep the same extra
            // phase.
            var rngAngularityDegrees = Calc.NextFloat(Calc.Random) * 360;
            Add(SineX = new SineWave(Frequency.X, data.Float("offsetX", 0) + rngAngularityDegrees));
            Add(SineY = new SineWave(Frequency.Y, data.Float("offsetY", 0) + rngAngularityDegrees));

            this.Padding = data.Vector2("paddingX", "paddingY", Vector2.Zero);

            Depth = -10499;
        }

        public override void Added(Scene scene)
        {
            base.Added(scene);

            Add(Icon);

            Icon.Add("anim", "", 0.1f, "anim");
            Icon.Play("anim");

            // Hidden so the entity's own component pass skips it; it is drawn only by the explicit
            // Icon.Render calls in Update.
            Icon.Visible = false;
        }

        public override void Awake(Scene scene)
        {
            base.Awake(scene);

            // Only a renderer whose list holds this field is taken over; its CustomBloom is
            // removed as well, so the hidden renderer adds no glow.
            var renderers = Scene.GetEntitiesByTagMask(Tags.Global | Tags.TransitionUpdate).Where(x => x is SeekerBarrierRenderer);

            foreach (SeekerBarrierRenderer renderer in renderers)
            {
                if (renderer.list.Contains(this)) 
                {
                    BarrierRenderer = renderer;

                    renderer.Visible = false;
                    renderer.Components.RemoveAll<CustomBloom>();

                    foreach (SeekerBarrierRenderer.Edge edge in DynamicData.For(renderer).Get<List<SeekerBarrierRenderer.Edge>>("edges"))
                    {
                        edge.Length = 0;
                    }
                }
            }
        }

        public override void Update()
        {
            base.Update();

            // Scroll speed plus the sine wobble scaled by amplitude, in pixels per second. With
            // the default speed (10, 10) and zero amplitude, at 60 fps each axis moves about 0.167
            // px per frame.
            offset += (Speed + new Vector2(SineX.Value * Amplitude.X, SineY.Value * Amplitude.Y)) * Engine.DeltaTime;

            // Wraps the offset at a whole number of tile periods that covers the field, so the
            // pattern loops without a seam. For example, a 16 px icon, padding 4 and width 50 give
            // a period of 20 and ceil(50 / 20) = 3 tiles, so X wraps at 60. The C# remainder keeps
            // the sign, so a negative offset stays in (-60, 0].
            offset.X %= (Icon.Width + Padding.X) * MathF.Ceiling(Width / (Icon.Width + Padding.X));
            offset.Y %= (Icon.Height + Padding.Y) * MathF.Ceiling(Height / (Icon.Height + Padding.Y));

            // The floored camera position is both the translation that moves world coordinates
            // into the screen-sized target and the point where Render draws that target back.
            fieldOrigin = Calc.Floor(SceneAs<Level>().Camera.Position);
            Engine.Graphics.GraphicsDevice.SetRenderTarget(Field);
            Engine.Graphics.GraphicsDevice.Clear(Color.Transparent);
            Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, null, Matrix.CreateTranslation(-fieldOrigin.X, -fieldOrigin.Y, 0f));
            BarrierRenderer.Render();
            base.Render();
            Draw.SpriteBatch.End();

            Engine.Graphics.GraphicsDevice.SetRenderTarget(Target);
            Engine.Graphics.GraphicsDevice.Clear(Color.Transparent);
            Draw.SpriteBatch.Begin();
            // Tiles run from two field sizes before the offset to two past it, so the target stays
            // covered whichever way the offset has wrapped.
            for (float x = -Width * 2f + offset.X; x <= Width * 2f + offset.X; x += Icon.Width + Padding.X)
            {
                for (float y = -Height * 2f + offset.Y; y <= Height * 2f + offset.Y; y += Icon.Height + Padding.Y)
                {
                    Icon.RenderPosition = new Vector2(x, y);
                    Icon.Render();
                }
            }
            Draw.SpriteBatch.End();
        }

        public override void Render()
        {
            Draw.SpriteBatch.Draw(Field, fieldOrigin, color);
            Draw.SpriteBatch.Draw(Target, Position, IconTint);
        }

        public override void Removed(Scene scene)
        {
            base.Removed(scene);
            Target.Dispose();
            Field.Dispose();
        }

        public override void SceneEnd(Scene scene)
        {
            base.SceneEnd(scene);
            Target.Dispose();
            Field.Dispose();
        }
    }
}
