/*
 * Constellation that adds 2 to base projectile speed and removes 2 from base attack delay, paid
 * for by 18 fewer base immunity frames. The inventory then rebuilds the stats.
 */
namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.PlayerInventory.Constellations;

public class TricksterConstellation(RpgPlayer player) : Constellation(player, "Constellation of the Trickster", "+2 projectile speed, -2 attack delay", "-18 iframes")
{
    protected override MTexture GetSprite()
    {
        return GFX.Game["rpg/items/constellation/trickster"];
    }

    public override void ApplyStats(RpgPlayer.Stats stats)
    {
        stats.BaseProjectileSpeed += 2;
        stats.BaseAttackRate -= 2;
        stats.BaseImmunityFrames -= 18;
        
        ConstellationPlayer.Inventory.RecalculateStats();
    }
}
