/*
 * Holds the RPG scene's render targets. Create first disposes any earlier set through Unload, then
 * makes four 320x180 targets and one 671x671 target. Each target is added to all and named after
 * its index in that list. Unload disposes everything in all and clears the list, but the named
 * fields keep pointing at the disposed targets.
 */
using System.Collections.Generic;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg;

public static class RpgBuffers
{
    public static List<VirtualRenderTarget> all = [];

    public static VirtualRenderTarget Gameplay;

    public static VirtualRenderTarget Level;

    public static VirtualRenderTarget TempB;

    public static VirtualRenderTarget LowresShaders;

    public static VirtualRenderTarget DeathRecap;

    public static void Create()
    {
        Unload();
        Gameplay = Create(320, 180);
        Level = Create(320, 180);
        TempB = Create(320, 180);
        LowresShaders = Create(320, 180);
        DeathRecap = Create(671, 671);
    }

    private static VirtualRenderTarget Create(int width, int height)
    {
        VirtualRenderTarget virtualRenderTarget = VirtualContent.CreateRenderTarget("rl-gameplay-buffer-" + all.Count, width, height);
        all.Add(virtualRenderTarget);
        return virtualRenderTarget;
    }

    public static void Unload()
    {
        foreach (VirtualRenderTarget item in all)
        {
            item?.Dispose();
        }
        all.Clear();
    }
}
