using System;
using MonoMod.Cil;
using MonoMod.RuntimeDetour;

namespace Celeste.Mod.SantasGifts25.Utils;

/// <summary>
/// Small helpers for the pack's IL hooks.
/// </summary>
public static class HookHelper
{
    /// <summary>
    /// Undoes a manual hook and clears the field, so Unload can run twice safely.
    /// </summary>
    public static void DisposeAndSetNull(ref ILHook hook)
    {
        hook?.Dispose();
        hook = null;
    }

    /// <summary>
    /// Thrown when an IL hook cannot find the code it means to change; the message names the
    /// method being patched.
    /// </summary>
    public class HookException(ILContext il, string message) : Exception($"Failed to hook {il}: {message}")
    {
        public ILContext Context { get; } = il;
    }
}
