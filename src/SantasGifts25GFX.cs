using System.Collections.Generic;
using System.Linq;

namespace Celeste.Mod.SantasGifts25;

public static class SantasGifts25GFX
{
    private const string LogID = $"{nameof(SantasGifts25)}/{nameof(SantasGifts25GFX)}";

    /// <summary>
    /// Every loaded effect, kept so UnloadContent can dispose them. Null until LoadContent runs and
    /// again after unloading.
    /// </summary>
    private static List<Effect>? effects;

    /// <summary>
    /// Width of GameplayBuffers instance if it exists, else 320px (default true-resolution).
    /// </summary>
    public static int GameplayBufferWidth => GameplayBuffers.Gameplay?.Width ?? 320;

    /// <summary>
    /// Height of GameplayBuffers instance if it exists, else 180px (default true-resolution).
    /// </summary>
    public static int GameplayBufferHeight => GameplayBuffers.Gameplay?.Height ?? 180;

    /// <summary>
    /// Ripple effect used on reflection.
    /// </summary>
    public static Effect? FxSparklingWater { get; private set; }

    /// <summary>
    /// Ripple effect used on distorted reflection.
    /// </summary>
    public static Effect? FxSparklingWaterDistort { get; private set; }

    /// <summary>
    /// Gives a Blossom Block a pretty border.
    /// </summary>
    public static Effect? FxBlossomBlock { get; private set; }

    public static Effect? FxBiuScreen { get; private set; }

    /// <summary>
    /// Literally just render white.
    /// </summary>
    public static Effect? WhiteEffect { get; private set; }

    public static Effect? OklabGradientEffect { get; private set; }

    /// <summary>
    /// Gradient effect for Space Dust in Flash Ice Cream.
    /// </summary>
    public static Effect? SpaceDustEffect { get; private set; }

    internal static void LoadContent()
    {
        // A new list on each load; LoadEffect appends to it.
        effects = [];

        FxSparklingWater = LoadEffect("renralix/sparkling_water");
        FxSparklingWaterDistort = LoadEffect("renralix/sparkling_water_distort");
        FxBlossomBlock = LoadEffect("galdafen/blossom_block");
        FxBiuScreen = LoadEffect("calsanor/biu");
        WhiteEffect = LoadEffect("frostwing/White");
        SpaceDustEffect = LoadEffect("frostwing/EvenCraaaaazierSpaceDust");
        OklabGradientEffect = LoadEffect("frostwing/OklabGradient");
    }

    internal static void UnloadContent()
    {
        // Does nothing when LoadContent never ran (no renderer) or the effects are already gone.
        effects?.ForEach(e => e?.Dispose());
        effects = null;
    }

    private static Effect LoadEffect(string id)
    {
        string hlslPath = $"Effects/SantasGifts25/{id}.cso";

        Logger.Info(LogID, $"Loading effect from {hlslPath}");

        if (!Everest.Content.TryGet(hlslPath, out ModAsset asset))
            Logger.Error(LogID, $"Failed to find effect at {hlslPath}!");

        effects!.Add(new Effect(Engine.Graphics.GraphicsDevice, asset.Data));
        // Returns the instance just appended, the same one that UnloadContent will dispose.
        return effects.Last();
    }

    /// <summary>
    /// One render target per renderer depth, so renderers at different depths never share a buffer.
    /// </summary>
    private static readonly Dictionary<int, VirtualRenderTarget> blossomBlockBuffers = [];

    /// <summary>
    /// On return the out value is an undisposed target the size of the gameplay buffer.
    /// </summary>
    public static void QueryBlossomBlockBuffers(int rendererDepth, out VirtualRenderTarget blossomBlockBuffer)
    {
        int width = GameplayBufferWidth;
        int height = GameplayBufferHeight;

        // Recreated when missing, disposed, or of a different size, e.g. after the gameplay buffer
        // changes from 320x180 to 640x360.
        bool needNew = !blossomBlockBuffers.TryGetValue(rendererDepth, out blossomBlockBuffer)
        || blossomBlockBuffer.Width != width || blossomBlockBuffer.Height != height
        || blossomBlockBuffer.IsDisposed;

        if (needNew)
        {
            // Null when this depth had no entry yet; otherwise frees the stale target before
            // replacing it.
            blossomBlockBuffer?.Dispose();

            blossomBlockBuffer = VirtualContent.CreateRenderTarget($"SantasGifts25/BlossomBlockRenderer_blocks{rendererDepth}", width, height);
            // Stored so the next query at this depth reuses it.
            blossomBlockBuffers[rendererDepth] = blossomBlockBuffer;

            Logger.Info(LogID, $"New blossom block buffer created for renderer with depth {rendererDepth}.");
        }
    }
}
