/*
 * Copies an MTexture's pixels into an SDL surface and sets it as the window's icon, doing nothing
 * when Texture_Safe is null. The pixel array stays pinned while SDL reads it and is unpinned in
 * finally even if a call throws.
 */
using Microsoft.Xna.Framework;
using Monocle;
using SDL2;
using System.Runtime.InteropServices;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg;

public static class SnowyWindowIcons
{
    public static void SetWindowIconFromMTexture(nint window, MTexture texture)
    {
        var tex = texture.Texture.Texture_Safe;
        if (tex is null)
        {
            return;
        }
            
        var pixels = new Color[tex.Height * tex.Width];
        tex.GetData(pixels);

        var handle = GCHandle.Alloc(pixels, GCHandleType.Pinned);
        try
        {
            // Pitch is 4 bytes per pixel; the masks read Color's bytes as red, green, blue, alpha.
            var surface = SDL.SDL_CreateRGBSurfaceFrom(
                handle.AddrOfPinnedObject(),
                tex.Width,
                tex.Height,
                32,
                tex.Width * 4,
                0x000000ff,
                0x0000ff00,
                0x00ff0000,
                0xff000000
            );

            if (surface == nint.Zero)
            {
                return;
            }

            SDL.SDL_SetWindowIcon(window, surface);
            SDL.SDL_FreeSurface(surface);
        }
        finally
        {
            handle.Free();
        }
    }
}
