/*
 * Passive item that adds one to current max health on each recalculation. Inventory grants any
 * rise in max health as health, so picking it up also restores one point.
 */
namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.PlayerInventory.PassiveItems;

public class CrystalHeartItem(RpgPlayer player) : PassiveItem("Crystal Heart", "why didn't the map end?", player, "+1 max health")
{
    private bool firstTime = true;
    
    public override Sprite CreateSprite()
    {
        var sprite = new Sprite(GFX.Game, "rpg/items/passive/");
        sprite.Add("idle", "crystalheart", 0.1f);
        sprite.Play("idle");
        
        return sprite;
    }
    
    public override void ApplyStatChanges(RpgPlayer.Stats stats)
    {
        base.ApplyStatChanges(stats);
        
        stats.MaxHealth += 1;
    }
}
