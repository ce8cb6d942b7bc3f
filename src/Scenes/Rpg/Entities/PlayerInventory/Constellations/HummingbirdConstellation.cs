/*
 * Constellation whose only effect is cutting base attack delay by four, for example from 10 to 6.
 * The inventory then rebuilds the stats.
 */
namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.PlayerInventory.Constellations;

public class HummingbirdConstellation(RpgPlayer player) : Constellation(player, "Constellation of the Hummingbird", "-4 attack delay", "the consequences that come with that")
{
    protected override MTexture GetSprite()
    {
        return GFX.Game["rpg/items/constellation/hummingbird"];
    }

    public override void ApplyStats(RpgPlayer.Stats stats)
    {
        stats.BaseAttackRate -= 4;
        
        ConstellationPlayer.Inventory.RecalculateStats();
    }
}
