/*
 * Passive item that fires a second projectile on every weapon fire. It passes the same aim to
 * TryAttack with oppositeDirection set, using its own orb sprite and color.
 */
namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.PlayerInventory.PassiveItems;

public class TestItem(RpgPlayer player) : PassiveItem("Luxor's Gift", "you'd surely think the class here is magic", player, "fires an opposite projectile")
{
    public override Sprite CreateSprite()
    {
        var sprite = new Sprite(GFX.Game, "rpg/items/passive/");
        sprite.Add("idle", "luxor", 0.1f);
        sprite.Play("idle");
        
        return sprite;
    }

    private Sprite GetProjectileSprite()
    {
        var sprite = new Sprite(GFX.Game, "rpg/projectiles/orb/luxor/");
        sprite.AddLoop("idle", "orb", 0.32f);
        sprite.Play("idle");
        
        return sprite;
    }

    public override void OnWeaponFire(Vector2 direction)
    {
        base.OnWeaponFire(direction); 
        // There is no chance roll here, so every fire that reaches this hook makes one extra
        // attack call.
        Player.TryAttack(direction, false, GetProjectileSprite, getColor: "ff6866", oppositeDirection: true);
    }
}
