/*
 * Constellation that raises the base damage multiplier by 1 and base projectile speed by half, at
 * the cost of slower attacks and mana regen. After editing the Base values it calls
 * RecalculateStats, which resets the stats and reapplies every passive item.
 */
namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.PlayerInventory.Constellations;

public class BulletConstellation(RpgPlayer player) : Constellation(player, "Constellation of the Bullet", "+100% damage, +50% projectile speed", "+300% attack delay, +48 mana regen time")
{
    protected override MTexture GetSprite()
    {
        return GFX.Game["rpg/items/constellation/bullet"];
    }

    public override void ApplyStats(RpgPlayer.Stats stats)
    {
        // A damage multiplier of 1 becomes 2.
        stats.BaseDamageMultiplier += 1;
        stats.BaseProjectileSpeed *= 1.5f;
        stats.BaseManaRegenFrames += 48;
        // Triples the base attack delay, for example 6 becomes 18.
        stats.BaseAttackRate *= 3;
        
        ConstellationPlayer.Inventory.RecalculateStats();
    }
}
