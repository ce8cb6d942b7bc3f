/*
 * Constellation that raises base max mana by 4 and lengthens base mana regen frames by 5. The
 * inventory then rebuilds the derived stats.
 */
namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.PlayerInventory.Constellations;

public class MageConstellation(RpgPlayer player) : Constellation(player, "Constellation of the Wizard", "+4 mana", "+4 mana regen time")
{
    protected override MTexture GetSprite()
    {
        return GFX.Game["rpg/items/constellation/mage"];
    }

    public override void ApplyStats(RpgPlayer.Stats stats)
    {
        stats.BaseMaxMana += 4;
        stats.BaseManaRegenFrames += 5;
        
        ConstellationPlayer.Inventory.RecalculateStats();
    }
}
