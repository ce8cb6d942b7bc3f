/*
 * Passive item that halves the current teleport cooldown each time the stats are recalculated, so
 * 30 becomes 15. It changes the current value, not the Base value.
 */
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Projectiles;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.PlayerInventory.PassiveItems;

public class BlinkItem(RpgPlayer player) : PassiveItem("VivHelper Teleport Trigger", "don't ask where the spinners went", player, "halves teleport cooldown")
{
    public override Sprite CreateSprite()
    {
        var sprite = new Sprite(GFX.Game, "rpg/items/passive/");
        sprite.Add("idle", "teleporter", 0.1f);
        sprite.Play("idle");
        
        return sprite;
    }

    public override void ApplyStatChanges(RpgPlayer.Stats stats)
    {
        base.ApplyStatChanges(stats);
        
        stats.TeleportCooldown *= 0.5f;
    }
}
