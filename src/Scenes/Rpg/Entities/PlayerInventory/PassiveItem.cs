/*
 * Base class for passive items. It stores the owner, the display texts and a sprite built by the
 * subclass. It offers empty virtual hooks that subclasses override for stat changes, firing,
 * damage, kills, collisions, right-clicks and room entry. Inventory.RecalculateStats calls
 * ApplyStatChanges on each held item after it resets the stats.
 */
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Enemies;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Projectiles;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.PlayerInventory;

public abstract class PassiveItem
{
    public readonly RpgPlayer Player;
    public string Name { get; protected set; }
    public string Description { get; protected set; }
    public string Description2 { get; protected set; }
    
    public readonly Sprite Sprite;
    public readonly MTexture Texture;

    protected PassiveItem(string name, string description, RpgPlayer player, string description2 = null)
    {
        Name = name;
        Description = description;

        if (description2 != null)
        {
            Description2 = description2;
        }
        
        Player = player;
        
        // The virtual CreateSprite call runs inside the base constructor, before the derived
        // constructor body. Texture is then read from the new sprite right away.
        Sprite = CreateSprite();
        Texture = Sprite.Texture;
    }

    public abstract Sprite CreateSprite();
    public virtual void Update() {}
    
    public virtual void OnWeaponFire(Vector2 direction) {}
    
    public virtual void OnPlayerDamaged(int damage) {}
    public virtual void OnPlayerHealed() {}
    
    public virtual void OnEnemyDamaged(Enemy enemy) {}
    public virtual void OnEnemyKilled(Enemy enemy) {}
    
    public virtual void OnRightClick() {}
    
    public virtual void OnSolidCollision(Vector2 direction, Projectile projectile) {}
    
    public virtual void OnRoomEnter() {}
    
    public virtual void ApplyStatChanges(RpgPlayer.Stats stats) {}
}
