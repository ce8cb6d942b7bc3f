/*
 * Constellation that multiplies base teleport cooldown by 0.25, so 60 becomes 15, and removes two
 * base max health. It then rebuilds the stats through the inventory.
 */
namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.PlayerInventory.Constellations;

public class InstabilityConstellation(RpgPlayer player) : Constellation(player, "Constellation of Instability", "-75% teleport cooldown", "-2 max health")
{
    protected override MTexture GetSprite()
    {
        return GFX.Game["rpg/items/constellation/instability"];
    }

    public override void ApplyStats(RpgPlayer.Stats stats)
    {
        stats.BaseTeleportCooldown *= 0.25f;
        stats.BaseMaxHealth -= 2;
        
        ConstellationPlayer.Inventory.RecalculateStats();
    }
}
