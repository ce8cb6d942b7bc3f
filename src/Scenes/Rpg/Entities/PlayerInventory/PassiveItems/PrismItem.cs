/*
 * Passive item that sometimes fires two extra projectiles at right angles to a weapon shot when
 * the weapon fires. The extra shots use the item's own orb sprite and color.
 */
namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.PlayerInventory.PassiveItems;

public class PrismItem(RpgPlayer player) : PassiveItem("Awesome Prism", "there's no reference, it's just awesome", player, "1/6 for a triple attack")
{
    public override Sprite CreateSprite()
    {
        var sprite = new Sprite(GFX.Game, "rpg/items/passive/");
        sprite.Add("idle", "prism", 0.1f);
        sprite.Play("idle");
        
        return sprite;
    }
    
    public Sprite GetSprite()
    {
        var sprite = new Sprite(GFX.Game, "rpg/projectiles/orb/safe/");
        sprite.AddLoop("idle", "orb", 0.32f);
        sprite.Play("idle");
        
        return sprite;
    }

    public override void OnWeaponFire(Vector2 direction)
    {
        base.OnWeaponFire(direction);
        
        // NextFloat returns a value in [0,1), so values up to 1/6 pass, giving about a 1 in 6
        // chance.
        if (Calc.NextFloat(Calc.Random) <= 1f / 6)
        {
            var left = RotateVector(direction, 90f);
            var right = RotateVector(direction, -90f);
            
            Player.TryAttack(left, false, GetSprite, getColor: "ff965f");
            Player.TryAttack(right, false, GetSprite, getColor: "ff965f");
        }
        
    }

    /// <summary>
    /// Standard 2D rotation by an angle given in degrees. Rotating (1,0) by 90 gives (0,1), and by
    /// -90 gives (0,-1), up to float error.
    /// </summary>
    private Vector2 RotateVector(Vector2 vector, float angle)
    {
        float rotation = MathHelper.ToRadians(angle);
        return new Vector2((vector.X * MathF.Cos(rotation)) - (vector.Y * MathF.Sin(rotation)), (vector.X * MathF.Sin(rotation)) + (vector.Y * MathF.Cos(rotation)));
    }
}
