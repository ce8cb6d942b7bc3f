/*
 * Passive item that slows every attack of an enemy each time that enemy is damaged.
 */
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Enemies;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.PlayerInventory.PassiveItems;

public class MemoryLeakItem(RpgPlayer player) : PassiveItem("Speedruntool Memory Leak", "System.OutOfMemoryException: Insufficient memory to continue the execution of the program.", player, "projectiles slow enemies")
{
    public override Sprite CreateSprite()
    {
        var sprite = new Sprite(GFX.Game, "rpg/items/passive/");
        sprite.Add("idle", "memleak", 0.1f);
        sprite.Play("idle");
        
        return sprite;
    }
    
    public override void OnEnemyDamaged(Enemy enemy)
    {
        base.OnEnemyDamaged(enemy);

        // The change is written straight into the enemy's attack movement and compounds with each
        // hit. After three hits a speed of 100 is about 72.9.
        foreach (var attack in enemy.Attacks)
        {
            attack.Movement.Speed *= 0.9f; // 10% slower each hit
        }
    }
}
