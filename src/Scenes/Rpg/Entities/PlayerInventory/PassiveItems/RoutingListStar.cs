/*
 * Passive item that raises the damage multiplier, slows attacks and mana regen, and swaps in a
 * projectile movement function that adds a sideways wave.
 */
namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.PlayerInventory.PassiveItems;
using System;
using Projectiles;

public class RoutingListStar(RpgPlayer player)
    : PassiveItem("Routing Star", "Makes your attacks more \"complex\"", player, "(Salmon certified!)")
{
    private const float WaveFrequency = 10.0f;
    private const float WaveAmplitude = 50.0f;

    public override Sprite CreateSprite()
    {
        var sprite = new Sprite(GFX.Game, "rpg/items/passive/");
        sprite.Add("idle", "routingstar", 0.1f);
        sprite.Play("idle");

        return sprite;
    }

    public override void ApplyStatChanges(RpgPlayer.Stats stats)
    {
        base.ApplyStatChanges(stats);

        stats.DamageMultiplier += 0.5f; // 50% more damage
        // The result is truncated to an int, so a delay of 5 becomes 7.
        stats.AttackRate = (int)(stats.AttackRate * 1.5f); // +50% attack delay (slower attack)
        stats.ManaRegenFrames += 8; // +8 mana regen frames (slower regen)

        // This is an assignment, so any movement function set by an earlier item is replaced.
        stats.ProjectileMovement = WaveMovement;
    }

    private Vector2 WaveMovement(LinearProjectile projectile)
    {
        float xOffset = (float)(Math.Sin(projectile.Time * WaveFrequency) * WaveAmplitude);

        Vector2 perpendicularDir = new Vector2(-projectile.Direction.Y, projectile.Direction.X);

        // The forward part stays Direction times Speed. The sideways part along the perpendicular
        // (-Y, X) is sin(Time*10)*50 scaled by DeltaTime, so it peaks at 50 times DeltaTime.
        return projectile.Direction * projectile.Speed + perpendicularDir * xOffset * Engine.DeltaTime;
    }
}
