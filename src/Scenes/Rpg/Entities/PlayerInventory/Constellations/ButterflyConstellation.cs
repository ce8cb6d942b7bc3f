/*
 * Constellation that gives a small gain to several base stats at once and touches no penalty
 * field. It then has the owner's inventory recompute the stats.
 */
namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.PlayerInventory.Constellations;

public class ButterflyConstellation(RpgPlayer player) : Constellation(player, "Constellation of the Butterfly", "increase to all stats", "rare!")
{
    protected override MTexture GetSprite()
    {
        return GFX.Game["rpg/items/constellation/butterfly"];
    }

    public override void ApplyStats(RpgPlayer.Stats stats)
    {
        // Lowers attack delay by one, so a delay of 6 becomes 5.
        stats.BaseAttackRate -= 1;
        stats.BaseImmunityFrames += 4;
        stats.BaseDamage += 1;
        stats.BaseSpeedMultiplier += 0.1f;
        stats.BaseMaxMana += 4;
        
        ConstellationPlayer.Inventory.RecalculateStats();
    }
}
