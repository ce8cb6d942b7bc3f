/*
 * Defines a movement that paths the enemy to the room centre and an attack that rings the room
 * centre with 36 rotating projectiles. SpinAttack joins the two in an AttackPattern of type
 * MoveAttack. RotateAttack centres on the room, not the enemy, and keeps that centre fixed. It
 * plays the charge animation and spreads the projectiles out over one second. It then lets them
 * rotate for three seconds and returns the enemy to idle.
 */
using System.Collections;
using System.Collections.Generic;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Attacks;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Movements;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Projectiles;
using Microsoft.Xna.Framework;
using Monocle;
using Math = System.Math;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Enemies.Bosses.Attacks;

public class CenterMovement : BasicMovement
{
    public CenterMovement() : base(4f, 2f)
    {
        CooldownLength = 0f;
        MaxPathfindDistance = 500f;
        PathfindStepSize = 500f;
        NextWaypointDist = 2f;
        StopDistance = 2f;
    }

    public override void Execute()
    {
        IsExecuting = true;
        Pathfind(true);
        MoveTimer = MoveDuration;
    }

    protected override Vector2 ChooseTargetPosition()
    {
        // Without a player there is no room data, so the enemy targets the spot where it already
        // stands.
        if (Enemy.Player == null)
            return Enemy.Position;

        var roomData = Enemy.Player.CurrentRoomData;
        var roomPos = new Vector2(roomData.X, roomData.Y);
        var roomWidth = (float)roomData.Width;
        var roomHeight = (float)roomData.Height;
        // For a room at (0, 0) sized 320 by 180 the centre is (160, 90), and the returned target
        // is (152, 82).
        var roomCenter = new Vector2(roomPos.X + roomWidth / 2, roomPos.Y + roomHeight / 2);

        // Center of the room
        return roomCenter - new Vector2(8f, 8f);
    }
}

public class RotateAttack : BasicAttack
{
    public RotateAttack() : base( 0f, 0f)
    {
    }

    public Sprite GetSprite()
    {
        Sprite sprite = new(GFX.Game, "rpg/projectiles/orb/unsafe/");
        sprite.AddLoop("idle", "orb", 0.32f);
        sprite.Play("idle");

        return sprite;
    }

    private ParticleType GetParticles()
    {
        return new ParticleType();
    }

    public override IEnumerator Execute()
    {
        if (Enemy.Player == null)
            yield break;
        
        // Setup rotating projectiles
        var roomData = Enemy.Player.CurrentRoomData;
        // Room data comes from the player, so the ring forms in the player's current room.
        var roomPos = new Vector2(roomData.X, roomData.Y);
        var roomWidth = (float)roomData.Width;
        var roomHeight = (float)roomData.Height;
        var roomCenter = new Vector2(roomPos.X + roomWidth / 2, roomPos.Y + roomHeight / 2);

        var spawnPosition = roomCenter;
        
        Enemy.Sprite.Play("onechargeenter");
        var bfly = Enemy as Butterfly;
        bfly?.Shadow.Play("onechargeenter");
        // A float yield makes the Monocle Coroutine wait that many seconds, here half a second of
        // the charge animation.
        yield return 0.5f;
        
        var projectiles = new List<RotateProjectile>();
        
        // Create a pattern that keeps the center free
        // This creates a cross pattern with projectiles starting at the spawn position
        Audio.Play("event:/snowy_ssc4/sfx/magicattack", "manapercent", 0.5f);
        Audio.Play("event:/char/badeline/handhold");
        // Nine projectiles per arm at 17-unit spacing gives 36, the farthest 153 units from the
        // centre.
        for (var i = 0; i < 9; i++)
        {
            projectiles.Add(SpawnProjectile(spawnPosition + new Vector2(0, -(i + 1) * 17), spawnPosition));
            projectiles.Add(SpawnProjectile(spawnPosition + new Vector2(0, (i + 1) * 17), spawnPosition));
            projectiles.Add(SpawnProjectile(spawnPosition + new Vector2(-(i + 1) * 17, 0), spawnPosition));
            projectiles.Add(SpawnProjectile(spawnPosition + new Vector2((i + 1) * 17, 0), spawnPosition));
        }
        
        // Animate projectiles spreading out to their circular positions
        var spreadDuration = 1f;
        // Uses the same one-second lerp as SmallSpinAttack, but RotationCenter here stays the room
        // centre because no Update moves it.
        for (var spreadTimer = 0f; spreadTimer < spreadDuration; spreadTimer += Engine.DeltaTime)
        {
            var progress = spreadTimer / spreadDuration;
                    
            // Update each projectile's position to move it outward
            foreach (var projectile in projectiles)
            {
                if (projectile == null) continue;
                        
                // Calculate the target circular position
                var targetPos = projectile.RotationCenter + new Vector2(
                    (float)Math.Cos(projectile.Angle) * projectile.Radius,
                    (float)Math.Sin(projectile.Angle) * projectile.Radius
                );
                        
                // Move from spawn position to target position
                projectile.Position = Vector2.Lerp(spawnPosition, targetPos, progress);
            }

            yield return null; // Wait for next frame
        }
        
        foreach (var projectile in projectiles)
        {
            projectile?.StartRotating();
        }
        
        // Three seconds of rotation pass before the enemy goes idle; the projectiles were given 4
        // as their last constructor argument.
        for (var cooldown = 0f; cooldown < 3f; cooldown += Engine.DeltaTime)
        {
            yield return null;
        }
        
        Enemy.Sprite.Play("idle");
        bfly?.Shadow.Play("idle");

        yield return base.Execute(); // Wait until the CooldownTimer reaches 0
    }

    private RotateProjectile SpawnProjectile(Vector2 position, Vector2 center)
    {
        // Each projectile is added to the scene at once and returned for the spread and rotate
        // steps.
        var rotateProjectile = new RotateProjectile(position, center, 2f, 1, false, GetSprite, GetParticles,
            Calc.HexToColor("d83843"), 4f);
        
        Enemy.Scene.Add(rotateProjectile);
        
        return rotateProjectile;
    }
}

public class SpinAttack : AttackPattern
{
    /// <summary>
    /// Pairs CenterMovement with RotateAttack under PatternType.MoveAttack, passing 0.5f.
    /// </summary>
    public SpinAttack() :base(PatternType.MoveAttack, new CenterMovement(), new RotateAttack(), 0.5f)
    {
        
    }
}
