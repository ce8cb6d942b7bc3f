/*
 * Passive item that can spawn an explosion either at a damaged enemy's center or at a projectile
 * that hit a solid. Each of these events has its own 1 in 13 roll.
 */
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Enemies;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.PlayerInventory.PassiveItems;

public class LancerItem(RpgPlayer player) : PassiveItem("Jack of Spades", "Hohoho!", player, "1 / 13 chance for projectiles to explode")
{
    public override Sprite CreateSprite()
    {
        var sprite = new Sprite(GFX.Game, "rpg/items/passive/");
        sprite.Add("idle", "lancer", 0.1f);
        sprite.Play("idle");
        
        return sprite;
    }

    public override void OnEnemyDamaged(Enemy enemy)
    {
        base.OnEnemyDamaged(enemy);
        
        // NextFloat returns a value in [0,1). Any value of 1/13 (about 0.077) or more returns
        // early, which leaves a 1 in 13 chance to explode.
        if (Calc.NextFloat(Calc.Random) >= 1f / 13) return;
        
        Player.Scene.Add(new Explosion(enemy.Center, true));
    }
    
    public override void OnSolidCollision(Vector2 direction, Projectiles.Projectile projectile)
    { 
        base.OnSolidCollision(direction, projectile);
        
        if (Calc.NextFloat(Calc.Random) >= 1f / 13) return;
        
        Player.Scene.Add(new Explosion(projectile.Center, true));
    }
}
