/*
 * Draws only HUD-tagged entities in screen space, where Engine.ScreenMatrix maps 1920x1080
 * coordinates to the window, using smooth linear sampling. Begin and End are static so HUD
 * entities can restore these batch settings after changing them.
 */
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Renderers;

public class RpgHiresRenderer : Renderer
{
    public static void Begin()
    {
        Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp,
            DepthStencilState.None,
            RasterizerState.CullNone, null, Engine.ScreenMatrix);
    }

    public override void Render(Scene scene)
    {
        Begin();
        scene.Entities.RenderOnly(Tags.HUD);
        End();
        base.Render(scene);
    }

    public static void End()
    {
        Draw.SpriteBatch.End();
    }
}
