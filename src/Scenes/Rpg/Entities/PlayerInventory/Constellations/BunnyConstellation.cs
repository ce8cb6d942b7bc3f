/*
 * Constellation that trades damage for movement. It adds 0.25 to the base speed multiplier and
 * takes 0.25 from the base damage multiplier, then has the inventory recompute the stats.
 */
namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.PlayerInventory.Constellations;

public class BunnyConstellation(RpgPlayer player) : Constellation(player, "Constellation of the Rabbit", "+25% speed", "-25% damage")
{
    protected override MTexture GetSprite()
    {
        return GFX.Game["rpg/items/constellation/bunnerfly"];
    }

    public override void ApplyStats(RpgPlayer.Stats stats)
    {
        stats.BaseSpeedMultiplier += 0.25f;
        stats.BaseDamageMultiplier -= 0.25f;
        
        ConstellationPlayer.Inventory.RecalculateStats();
    }
}
