/*
 * Passive item that keeps projectiles orbiting the player. On each room entry it spawns two
 * RotateProjectiles, 48 units to the left and right of the orbit center, adds them to its list,
 * and starts rotation on every listed projectile. Update moves every listed projectile's rotation
 * center to follow the player each frame.
 */
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Projectiles;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.PlayerInventory.PassiveItems;

public class PlanetItem(RpgPlayer player) : PassiveItem("The Balls", "the balls", player, "summons rotating projectiles around you")
{
    private List<RotateProjectile> Projectiles = [];
    
    public override Sprite CreateSprite()
    {
        var sprite = new Sprite(GFX.Game, "rpg/items/passive/");
        sprite.Add("idle", "adofai", 0.1f);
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
    
    private ParticleType GetParticles()
    {
        return new();
    }
    
    public override void Update()
    {
        base.Update();
        
        // The orbit center sits at an offset of (4,4) from the player's position, the same point
        // OnRoomEnter uses.
        var rotationCenter = Player.Position + new Vector2(4);

        foreach (var projectile in Projectiles)
        {
            projectile.RotationCenter = rotationCenter;
        }
    }

    public override void OnRoomEnter()
    {
        base.OnRoomEnter();
        
        var rotationCenter = Player.Position + new Vector2(4);
        
        Projectiles.Add(SpawnProjectile(rotationCenter + new Vector2(48, 0), rotationCenter));
        Projectiles.Add(SpawnProjectile(rotationCenter + new Vector2(-48, 0), rotationCenter));

        foreach (var projectile in Projectiles)
        {
            projectile.StartRotating();
        }
    }

    private RotateProjectile SpawnProjectile(Vector2 position, Vector2 center)
    {
        // Damage is base damage times the multiplier, truncated to an integer and then doubled.
        // Base 3 with a multiplier of 1.5 gives 4, then 8.
        int damage = (int)(Player.PlayerStats.BaseDamage * Player.PlayerStats.DamageMultiplier) * 2;
        var rotatingProjectile = 
            new RotateProjectile(position, center, 3, damage, fromPlayer: true, GetSprite, GetParticles, Calc.HexToColor("d83843"), lifetime: 50000f);
        
        Player.Scene.Add(rotatingProjectile);

        return rotatingProjectile;
    }
}
