// Stand-in for the SDL2 bindings: window icon calls with no window system behind them.
using System;

namespace SDL2;

public static class SDL {
    /// <summary>Hands out a surface handle for pixels the caller keeps; zero when there are no pixels to describe.</summary>
    public static IntPtr SDL_CreateRGBSurfaceFrom(IntPtr pixels, int width, int height, int depth, int pitch,
        uint Rmask, uint Gmask, uint Bmask, uint Amask) =>
        pixels == IntPtr.Zero || width <= 0 || height <= 0 ? IntPtr.Zero : pixels;

    public static void SDL_SetWindowIcon(IntPtr window, IntPtr icon) { }

    public static void SDL_FreeSurface(IntPtr surface) { }
}
