/*
 * Draws SubHUD-tagged entities with point sampling, scaled six times on top of the screen matrix.
 * This gives a 320x180 coordinate space (1920/6 by 1080/6). Begin takes an optional shader effect
 * for callers that restart the batch.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Renderers;

public class RpgPixelHudRenderer : Renderer
{
    public static void Begin(Effect effect = null)
    {
        Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None,
            RasterizerState.CullNone, effect, Engine.ScreenMatrix * Matrix.CreateScale(6f));
    }

    public override void Render(Scene scene)
    {
        Begin();
        scene.Entities.RenderOnly(TagsExt.SubHUD);
        End();
        base.Render(scene);
    }

    public static void End()
    {
        Draw.SpriteBatch.End();
    }
}
