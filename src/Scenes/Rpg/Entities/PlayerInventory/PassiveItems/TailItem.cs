/*
 * Passive item that adds 18 to current immunity frames on each recalculation, so 30 becomes 48.
 */
namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.PlayerInventory.PassiveItems;

public class TailItem(RpgPlayer player) : PassiveItem("Elegant Cat Tail", "looks cute with a tie", player, "increased immunity frames")
{
    public override Sprite CreateSprite()
    {
        var sprite = new Sprite(GFX.Game, "rpg/items/passive/");
        sprite.Add("idle", "tail", 0.1f);
        sprite.Play("idle");
        
        return sprite;
    }

    public override void ApplyStatChanges(RpgPlayer.Stats stats)
    {
        base.ApplyStatChanges(stats);
        
        stats.ImmunityFrames += 18f; // 18 extra frames of immunity
    }
}
