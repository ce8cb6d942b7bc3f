/*
 * Passive item that fires an extra tear projectile on each weapon fire. The shot is pushed off the
 * aimed direction by a random offset that shrinks as health drops.
 */
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Projectiles;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.PlayerInventory.PassiveItems;

public class SobItem(RpgPlayer player) : PassiveItem(":SSC2025/fluffwing/sob:", "why is bro sad?", player, "lower health = higher accuracy")
{
    public override Sprite CreateSprite()
    {
        var sprite = new Sprite(GFX.Game, "rpg/items/passive/");
        sprite.Add("idle", "sob", 0.1f);
        sprite.Play("idle");
        
        return sprite;
    }

    public Sprite GetSprite()
    {
        var sprite = new Sprite(GFX.Game, "rpg/projectiles/orb/tear/");
        sprite.AddLoop("idle", "orb", 0.32f);
        sprite.Play("idle");
        
        return sprite;
    }
    
    public override void OnWeaponFire(Vector2 direction)
    {
        base.OnWeaponFire(direction);
        
        // Offset length by health: 4 or more gives 4, and so does 0 or below; 3 gives 2, 2 gives
        // 1, and 1 gives 0.1.
        float spreadMultiplier = Player.Health switch {
            >= 4 => 4f,
            3 => 2f,
            2 => 1f,
            1 => 0.1f,
            _ => 4f
        };

        var accuracyValue = Calc.Range(Calc.Random, -Vector2.One, Vector2.One);
        // With a unit aim, an offset of 4 can swing the shot far off target. An offset of 0.1
        // keeps it within about six degrees.
        var span = Calc.SafeNormalize(accuracyValue) * spreadMultiplier;
        var spanDirection = direction + span;
        spanDirection.Normalize();
        
        Player.TryAttack(spanDirection, false, GetSprite, getColor: "5ab9e5", trueDirection: true);
    }
}
