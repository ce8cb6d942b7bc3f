/*
 * Constellation that changes no stat field. Applying it passes 67, Vector2.One and 40 to the
 * player's TakeDamage, then rebuilds the stats.
 */
namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.PlayerInventory.Constellations;

public class UnfunnyConstellation(RpgPlayer player) : Constellation(player, "Constellation of the Unfunny Jokes", "-100% health", "six sevennnn")
{
    protected override MTexture GetSprite()
    {
        return GFX.Game["rpg/items/constellation/unfunny"];
    }

    public override void ApplyStats(RpgPlayer.Stats stats)
    {
        ConstellationPlayer.TakeDamage(67, Vector2.One, 40f);
        
        ConstellationPlayer.Inventory.RecalculateStats();
    }
}
