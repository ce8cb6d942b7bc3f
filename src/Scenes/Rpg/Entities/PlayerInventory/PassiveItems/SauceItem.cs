/*
 * Passive item whose damage bonus grows by one each time the player is damaged. The counter lives
 * in the item, and ApplyStatChanges adds it to the current damage.
 */
namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.PlayerInventory.PassiveItems;

public class SauceItem(RpgPlayer player) : PassiveItem("Untitled Brand Hot Sauce", "who put glasses on it??", player, "+1 base damage every time you are damaged")
{
    private int DamageIncrease;
    
    public override Sprite CreateSprite()
    {
        var sprite = new Sprite(GFX.Game, "rpg/items/passive/");
        sprite.Add("idle", "sauce", 0.1f);
        sprite.Play("idle");
        
        return sprite;
    }

    public override void OnPlayerDamaged(int damage)
    {
        DamageIncrease += 1;
        // Recalculating here makes the new bonus take effect at once instead of waiting for the
        // next slot change. Two hits give +2 damage.
        Player.Inventory.RecalculateStats();
        
        base.OnPlayerDamaged(damage);
    }

    public override void ApplyStatChanges(RpgPlayer.Stats stats)
    {
        base.ApplyStatChanges(stats);
        
        stats.Damage += DamageIncrease;
    }
}
