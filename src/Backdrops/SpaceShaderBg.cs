/*
 * Shades a 320x180 screen area with a custom effect and fades it in or out over one second as
 * visibility changes. Render gives the effect its size, the scene's active time and the fade as
 * opacity, and binds three noise and star textures to sampler slots 1 to 3. It then ends the
 * backdrop renderer's batch and draws the shared render target through the effect. Finally it
 * restarts the renderer's looping batch.
 */
using System.Reflection;
using Celeste.Mod.Backdrops;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using MonoMod.ModInterop;

namespace Celeste.Mod.SantasGifts25.Backdrops;

[CustomBackdrop("SantasGifts25/SpaceShaderBg")]
public class SpaceShaderBg : Backdrop
{
    /// <summary>
    /// Reflection handle to BackdropRenderer's non-public looping flag; it may be null, which the
    /// later SetValue call tolerates through ?.
    /// </summary>
    private static readonly FieldInfo useLoopingSb = typeof(BackdropRenderer).GetField("usingLoopingSpritebatch",
        BindingFlags.NonPublic | BindingFlags.Instance);

    private static readonly VirtualRenderTarget rt =
        VirtualContent.CreateRenderTarget("funbuffer", 320, 180);

    private float Fade = 0f;

    public SpaceShaderBg(BinaryPacker.Element data): base()
    {
    }

    public override void Update(Scene scene)
    {
        base.Update(scene);
        Fade = Calc.Approach(Fade, Visible ? 1 : 0, Engine.DeltaTime);
    }

    public override void Render(Scene scene)
    {
        if (Fade > 0)
        {
            GraphicsDevice device = Engine.Graphics.GraphicsDevice;
            SpriteBatch spriteBatch = Draw.SpriteBatch;

            Effect effect = SantasGifts25GFX.SpaceDustEffect;
            effect?.Parameters["Dimensions"]?.SetValue(new Vector2(rt.Width, rt.Height));
            effect?.Parameters["Time"]?.SetValue(Engine.Scene.TimeActive);
            effect?.Parameters["Opacity"]?.SetValue(Fade);

            device.Textures[1] = GFX.Game["rpg/pixelhud/space/randomnoise"].Texture.Texture_Safe;
            device.Textures[2] = GFX.Game["rpg/pixelhud/space/whitenoise"].Texture.Texture_Safe;
            device.Textures[3] = GFX.Game["rpg/pixelhud/space/stars"].Texture.Texture_Safe;

            if (scene is not Level)
                return;
            BackdropRenderer br = this.Renderer;
            if (br == null)
                return;
            br.EndSpritebatch();
            if (!br.usingSpritebatch)
            {
                // The new batch carries the effect and PointWrap sampling, with an identity
                // matrix, so drawing happens in raw backdrop pixels.
                Draw.SpriteBatch.Begin(0, BlendState.AlphaBlend, SamplerState.PointWrap, DepthStencilState.None, RasterizerState.CullNone, effect, Matrix.Identity);
            }
            br.usingSpritebatch = true;
            // Records the newly begun batch in both the renderer's public and private state.
            useLoopingSb?.SetValue(br, true);
            
            spriteBatch.Draw(rt, Vector2.Zero, Color.White);

            br.EndSpritebatch();
            br.StartSpritebatchLooping(BlendState.AlphaBlend);
        }
    }
}
