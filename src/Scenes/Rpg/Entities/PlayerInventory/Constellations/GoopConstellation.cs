/*
 * Constellation that adds one base projectile bounce and sets the base green flag, while cutting
 * the base speed multiplier by 0.25. The stats are then rebuilt.
 */
namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.PlayerInventory.Constellations;

public class GoopConstellation(RpgPlayer player) : Constellation(player, "Constellation of the Goopcat", "+1 projectile bounce, +1 green", "-25% speed")
{
    protected override MTexture GetSprite()
    {
        return GFX.Game["rpg/items/constellation/goop"];
    }

    public override void ApplyStats(RpgPlayer.Stats stats)
    {
        stats.BaseBounceCount += 1;
        stats.BaseSpeedMultiplier -= 0.25f;
        // This is an assignment, not an increment, so applying it again still just leaves the flag
        // set.
        stats.BaseIsGreen = true;
        
        ConstellationPlayer.Inventory.RecalculateStats();
    }
}
