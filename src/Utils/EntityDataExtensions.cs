/*
 * Reads entity attributes as colours, text and vectors. Both colour readers check the raw string's
 * length, counting any '#', and accept only 2, 6 or 8, so "#FFFFFF" (seven characters) returns the
 * default. They differ only in the parser used: the second treats an eight-digit alpha as
 * non-premultiplied and scales RGB by it.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Utils;

public static class EntityDataExtensions {
    public static Color HexColorWithAlpha(this EntityData entityData, string key, Color defaultValue = default) {
        // A missing Values table or key gives defaultValue, which is transparent black unless one
        // is passed.
        if (entityData.Values != null && entityData.Values.TryGetValue(key, out object color)) {
            // Any stored object is read through ToString, so a numeric attribute is parsed from
            // its digits as text.
            string hex = color.ToString();

            if(hex.Length == 2 || hex.Length == 6 || hex.Length == 8)
                return Calc.HexToColorWithAlpha(hex);
        }
        return defaultValue;
    }
    
    public static Color HexColorWithNonPremultipliedAlpha(this EntityData entityData, string key, Color defaultValue = default) {
        // Same checks as above, but the colour is parsed by CalcExtensions.
        if (entityData.Values != null && entityData.Values.TryGetValue(key, out object color)) {
            string hex = color.ToString();

            if(hex.Length == 2 || hex.Length == 6 || hex.Length == 8)
                return CalcExtensions.HexToColorWithNonPremultipliedAlpha(hex);
        }
        return defaultValue;
    }

    /// <summary>
    /// The attribute as text; a missing key gives defaultValue.
    /// </summary>
    public static string String(this EntityData entityData, string key, string defaultValue = "") =>
        entityData.Attr(key, defaultValue);

    /// <summary>
    /// Two number attributes read as one vector; each missing key takes its part of defaultValue.
    /// </summary>
    public static Vector2 Vector2(this EntityData entityData, string xKey, string yKey, Vector2 defaultValue = default) =>
        new(entityData.Float(xKey, defaultValue.X), entityData.Float(yKey, defaultValue.Y));
}
