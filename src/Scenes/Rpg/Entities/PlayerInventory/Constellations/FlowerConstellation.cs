/*
 * Constellation that adds one base max health and multiplies base projectile speed by 0.75, so a
 * speed of 4 becomes 3. The inventory then rebuilds the stats.
 */
namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.PlayerInventory.Constellations;

public class FlowerConstellation(RpgPlayer player) : Constellation(player, "Constellation of the Flower", "+1 max health", "-25% projectile speed")
{
    protected override MTexture GetSprite()
    {
        return GFX.Game["rpg/items/constellation/flower"];
    }

    public override void ApplyStats(RpgPlayer.Stats stats)
    {
        stats.BaseMaxHealth += 1;
        stats.BaseProjectileSpeed *= 0.75f;
        
        ConstellationPlayer.Inventory.RecalculateStats();
    }
}
