/*
 * Passive item whose only effect is setting ShowMap to true on the stats each time the inventory
 * recalculates. Its second description is empty.
 */
namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.PlayerInventory.PassiveItems;

public class MapItem(RpgPlayer player) : PassiveItem("Surprise! Map", "'big reveals' the map", player, "")
{
    public override Sprite CreateSprite()
    {
        var sprite = new Sprite(GFX.Game, "rpg/items/passive/");
        sprite.Add("idle", "map", 0.1f);
        sprite.Play("idle");
        
        return sprite;
    }
    
    public override void ApplyStatChanges(RpgPlayer.Stats stats)
    {
        base.ApplyStatChanges(stats);

        stats.ShowMap = true;
    }
}
