using Microsoft.Xna.Framework;
using Monocle;

// In the pack's root namespace, so every file of the pack can write "ffe577".HexToColor().
namespace Celeste.Mod.SantasGifts25;

public static class StringExtensions {
    /// <summary>
    /// The hex text read as a colour, as Calc.HexToColor reads it.
    /// </summary>
    public static Color HexToColor(this string hex) => Calc.HexToColor(hex);
}
