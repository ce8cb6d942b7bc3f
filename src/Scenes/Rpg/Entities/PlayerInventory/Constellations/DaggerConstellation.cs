/*
 * Constellation that raises the base damage multiplier by 0.25 and removes one point of base max
 * health. It then runs the inventory stat rebuild.
 */
namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.PlayerInventory.Constellations;

public class DaggerConstellation(RpgPlayer player) : Constellation(player, "Constellation of the Dagger", "+25% damage", "-1 max health")
{
    protected override MTexture GetSprite()
    {
        return GFX.Game["rpg/items/constellation/dagger"];
    }

    public override void ApplyStats(RpgPlayer.Stats stats)
    {
        stats.BaseMaxHealth -= 1;
        stats.BaseDamageMultiplier += 0.25f;
        
        ConstellationPlayer.Inventory.RecalculateStats();
    }
}
