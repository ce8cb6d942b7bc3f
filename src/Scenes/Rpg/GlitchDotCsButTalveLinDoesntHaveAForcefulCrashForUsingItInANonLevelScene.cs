/*
 * Runs the glitch shader over a render target in place, but only when Value is positive and the
 * Core glitch setting is on. The shader gets the viewport size, the caller's timer, seed and
 * amplitude, and Value. The source is drawn through the shader into RpgBuffers.TempB, and TempB is
 * then drawn back through the same shader into the source, so the distortion is applied twice.
 * RpgBuffers.Create must have run first so that TempB exists.
 */
using Celeste.Mod.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg;

public static class GlitchDotCsButTalveLinDoesntHaveAForcefulCrashForUsingItInANonLevelScene
{
    /// <summary>
    /// Glitch strength sent to the shader as "glitch"; zero or below makes Apply do nothing.
    /// </summary>
    public static float Value;

    public static void Apply(VirtualRenderTarget source, float timer, float seed, float amplitude)
    {
        if (Value > 0f && CoreModule.Settings.AllowGlitch)
        {
            Effect fxGlitch = GFX.FxGlitch;
            Vector2 dimensions = new Vector2(Engine.Graphics.GraphicsDevice.Viewport.Width, Engine.Graphics.GraphicsDevice.Viewport.Height);
            fxGlitch.Parameters["dimensions"].SetValue(dimensions);
            fxGlitch.Parameters["amplitude"].SetValue(amplitude);
            fxGlitch.Parameters["minimum"].SetValue(-1f);
            fxGlitch.Parameters["glitch"].SetValue(Value);
            fxGlitch.Parameters["timer"].SetValue(timer);
            fxGlitch.Parameters["seed"].SetValue(seed);
            VirtualRenderTarget tempB = RpgBuffers.TempB;
            Engine.Instance.GraphicsDevice.SetRenderTarget(tempB);
            Engine.Instance.GraphicsDevice.Clear(Color.Transparent);
            Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone, fxGlitch);
            Draw.SpriteBatch.Draw(source, Vector2.Zero, Color.White);
            Draw.SpriteBatch.End();
            // The second pass overwrites the source, so callers see the result in the target they
            // passed in.
            Engine.Instance.GraphicsDevice.SetRenderTarget(source);
            Engine.Instance.GraphicsDevice.Clear(Color.Transparent);
            Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone, fxGlitch);
            Draw.SpriteBatch.Draw(tempB, Vector2.Zero, Color.White);
            Draw.SpriteBatch.End();
        }
    }
}
