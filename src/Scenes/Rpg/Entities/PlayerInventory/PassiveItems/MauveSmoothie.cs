/*
 * Passive item that adds 0.2 to the current speed multiplier on each recalculation. For example, a
 * multiplier of 1.25 from a constellation becomes 1.45.
 */
namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.PlayerInventory.PassiveItems;

public class MauveSmoothie(RpgPlayer player) : PassiveItem("Mauve Smoothie", "do not drink at all costs.", player, "! drink may cause dultras !")
{
    public override Sprite CreateSprite()
    {
        var sprite = new Sprite(GFX.Game, "rpg/items/passive/");
        sprite.Add("idle", "mauve", 0.1f);
        sprite.Play("idle");
        
        return sprite;
    }

    public override void ApplyStatChanges(RpgPlayer.Stats stats)
    {
        base.ApplyStatChanges(stats);

        stats.SpeedMultiplier += 0.2f;
    }
}
