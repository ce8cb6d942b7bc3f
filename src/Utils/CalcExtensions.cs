/*
 * Turns a hex colour string, with an optional leading '#', into a Color according to how many
 * digits follow, treating an eight-digit alpha as non-premultiplied.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Utils;

public static class CalcExtensions {
    public static Color HexToColorWithNonPremultipliedAlpha(string hex) {
        int offset = 0;
        if (hex.Length >= 1 && hex[0] == '#')
            offset = 1;
        // Counts digits after any '#'; each pair becomes high*16+low, so "80" gives 128.
        switch (hex.Length - offset) {
            case 2:
                int x = Calc.HexToByte(hex[offset++]) * 16 + Calc.HexToByte(hex[offset++]);
                // Two digits give a grey whose alpha is the same value, stored as given: "#80"
                // becomes Color(128, 128, 128, 128).
                return new Color(x, x, x, x);
            case 6:
                int x_r = Calc.HexToByte(hex[offset++]) * 16 + Calc.HexToByte(hex[offset++]);
                int x_g = Calc.HexToByte(hex[offset++]) * 16 + Calc.HexToByte(hex[offset++]);
                int x_b = Calc.HexToByte(hex[offset++]) * 16 + Calc.HexToByte(hex[offset++]);
                // Six digits give an opaque colour.
                return new Color(x_r, x_g, x_b);
            case 8:
                int x_r_1 = Calc.HexToByte(hex[offset++]) * 16 + Calc.HexToByte(hex[offset++]);
                int x_g_1 = Calc.HexToByte(hex[offset++]) * 16 + Calc.HexToByte(hex[offset++]);
                int x_b_1 = Calc.HexToByte(hex[offset++]) * 16 + Calc.HexToByte(hex[offset++]);
                int x_a_1 = Calc.HexToByte(hex[offset++]) * 16 + Calc.HexToByte(hex[offset++]);
                // FromNonPremultiplied scales RGB by alpha/255, so "FF000080" becomes red 128 with
                // alpha 128.
                return Color.FromNonPremultiplied(x_r_1, x_g_1, x_b_1, x_a_1);
            default:
                // Any other digit count, including an empty string, falls back to white.
                return Color.White;
        }
    }
}
