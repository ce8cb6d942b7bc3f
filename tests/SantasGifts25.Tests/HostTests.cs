/*
 * Checks the 2D side of the host and one colour helper. A map load reports its unknown entity and
 * lists the solid tiles, and the player comes to rest at a fixed point on them. Hex strings are
 * read with straight alpha, and a length the helper does not accept gives white.
 */
using Celeste.Mod.SantasGifts25.Utils;
using Microsoft.Xna.Framework;
using Xunit;

namespace SantasGifts25.Tests;

[Collection("host")]
public class HostTests {
    [Fact]
    public void LoadsMapWarnsOfUnknownEntityAndPlayerLandsOnTiles() {
        // The entities command prints what was loaded, so its listing and the load warning come
        // back in one captured string.
        string output = TestHost.Run("aim 0 0", $"load {TestHost.Map("floor.xml")}", "run 30", "entities");
        Assert.Contains("Failed loading entity NoSuchMod/Thing", output);
        Assert.Contains("Celeste.SolidTiles at (0, 0)", output);
        Assert.Equal(new Vector2(40, 160), TestHost.Get().Player.Position);
    }

    [Fact]
    public void HexColorsReadStraightAlphaAndFallBackToWhite() {
        Assert.Equal(Color.FromNonPremultiplied(255, 0, 0, 128), CalcExtensions.HexToColorWithNonPremultipliedAlpha("#FF000080"));
        // A two-digit string sets all four channels to the same value: 0x80 = 128.
        Assert.Equal(new Color(128, 128, 128, 128), CalcExtensions.HexToColorWithNonPremultipliedAlpha("80"));
        // Five digits match no accepted length, so the result falls back to white.
        Assert.Equal(Color.White, CalcExtensions.HexToColorWithNonPremultipliedAlpha("12345"));
    }
}
