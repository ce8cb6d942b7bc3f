/*
 * Passive item that adds one projectile bounce to the current stats on every recalculation.
 * Holding two copies in the slots gives two extra bounces.
 */
namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.PlayerInventory.PassiveItems;

public class BounceSpikeItem(RpgPlayer player) : PassiveItem("Bounce Spike", "only had the budget for one", player, "+1 projectile bounce")
{
    public override Sprite CreateSprite()
    {
        var sprite = new Sprite(GFX.Game, "rpg/items/passive/");
        sprite.Add("idle", "bounce", 0.1f);
        sprite.Play("idle");
        
        return sprite;
    }
    
    public override void ApplyStatChanges(RpgPlayer.Stats stats)
    {
        base.ApplyStatChanges(stats);
        
        stats.BounceCount++;
    }
}
