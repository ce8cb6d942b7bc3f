/*
 * Passive item that sets HasSilver and forces current max health to exactly 1. Inventory then
 * clamps health to that maximum, though items applied after this one can still raise it.
 */
namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.PlayerInventory.PassiveItems;

public class SilverBerryItem(RpgPlayer player)
    : PassiveItem("Silver Berry", "bring me through every room!", player, "don't get hit!")
{
    public override Sprite CreateSprite()
    {
        var sprite = new Sprite(GFX.Game, "rpg/items/passive/");
        sprite.Add("idle", "silver", 0.1f);
        sprite.Play("idle");

        return sprite;
    }

    public override void ApplyStatChanges(RpgPlayer.Stats stats)
    {
        base.ApplyStatChanges(stats);
        
        stats.HasSilver = true;
        stats.MaxHealth = 1;
    }
}
