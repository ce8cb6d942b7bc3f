/*
 * Constellation that shortens base mana regen frames by 3 and multiplies base teleport cooldown by
 * 1.25, so 40 becomes 50. The stats are then rebuilt through the inventory.
 */
namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.PlayerInventory.Constellations;

public class SerenityConstellation(RpgPlayer player) : Constellation(player, "Constellation of Serenity", "-3 mana regen time", "+25% teleport cooldown")
{
    protected override MTexture GetSprite()
    {
        return GFX.Game["rpg/items/constellation/serenity"];
    }

    public override void ApplyStats(RpgPlayer.Stats stats)
    {
        stats.BaseManaRegenFrames -= 3;
        stats.BaseTeleportCooldown *= 1.25f;
        
        ConstellationPlayer.Inventory.RecalculateStats();
    }
}
