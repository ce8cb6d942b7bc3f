/*
 * Draws every entity not tagged HUD or SubHUD in world space through the camera matrix, with point
 * sampling. Entity debug shapes are added when RenderDebug is set or the command console is open.
 */
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Renderers;

public class RpgGameplayRenderer : Renderer
{
    public Camera Camera;
    /// <summary>
    /// The most recently constructed renderer. The static Begin reads its camera, so Begin needs a
    /// renderer constructed first.
    /// </summary>
    private static RpgGameplayRenderer instance;
    public static bool RenderDebug;

    public RpgGameplayRenderer(Camera camera)
    {
        instance = this;
        Camera = camera;
    }

    public static void Begin()
    {
        Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None,
            RasterizerState.CullNone, null, instance.Camera.Matrix);
    }

    public override void Render(Scene scene)
    {
        Begin();
        scene.Entities.RenderExcept(Tags.HUD | TagsExt.SubHUD);
        if (RenderDebug || Engine.Commands.Open)
        {
            scene.Entities.DebugRender(Camera);
        }

        End();
        base.Render(scene);
    }

    public static void End()
    {
        Draw.SpriteBatch.End();
    }
}
