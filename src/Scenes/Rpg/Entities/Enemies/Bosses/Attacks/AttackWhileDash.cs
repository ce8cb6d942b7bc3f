/*
 * Fires four projectiles at right angles from near the enemy's centre. The whole cross is turned
 * by an angle that grows one radian per second of active time, so successive volleys sweep around.
 * Cooldowns are zero apart from the base jitter.
 */
using System.Collections;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Attacks;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Projectiles;
using Microsoft.Xna.Framework;
using Monocle;
using Math = System.Math;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Enemies.Bosses.Attacks;

/// <summary>
///     Used to spawn 4 projectiles in a cross that are going outwards
/// </summary>
public class AttackWhileDash : BasicAttack
{
    /// <summary>
    /// In radians; Update increases it by frame time and nothing wraps it.
    /// </summary>
    private float Rotation = 0f;
    /// <summary>
    /// (1, 1) is diagonal, so at Rotation 0 the cross is turned 45° from the axes.
    /// </summary>
    private Vector2 BaseDirection = Vector2.One;
    public AttackWhileDash() : base(0f, 0f)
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

    public override void Update()
    {
        base.Update();

        Rotation += Engine.DeltaTime;
    }

    public override IEnumerator Execute()
    {
        if (Enemy.Player == null)
            yield break;

        var position = Enemy.Center - new Vector2(6f, 6f);
        
        var direction = RotateVector(BaseDirection, Rotation);
        
        var butterfly = Enemy as Butterfly;
        Enemy.Sprite.Play("onefire");
        // Only a Butterfly has the Shadow sprite, so other enemies animate just the main sprite.
        butterfly?.Shadow.Play("onefire");

        SpawnProjectile(position, direction);

        yield return base.Execute(); // Wait until the CooldownTimer reaches 0
    }

    private Vector2 RotateVector(Vector2 vector, float angle)
    {
        // Calculate the sine and cosine of the angle
        float cos = (float)Math.Cos(angle);
        float sin = (float)Math.Sin(angle);

        // Apply the rotation transformation to the vector components
        float x = vector.X * cos - vector.Y * sin;
        // This is the standard 2D rotation: (1, 1) turned by π/2 becomes (-1, 1).
        float y = vector.X * sin + vector.Y * cos;

        return new Vector2(x, y);
    }

    private void SpawnProjectile(Vector2 position, Vector2 direction)
    {
        // Sounds play once per volley, not per projectile.
        Audio.Play("event:/snowy_ssc4/sfx/magicattack", "manapercent", 0.5f);
        Audio.Play("event:/char/badeline/handhold");
        var baseDirection = direction;
        for (var i = 0; i < 4; i++)
        {
            Enemy.Scene.Add(new LinearProjectile(position, baseDirection, 1.5f, 1, false, GetSprite, GetParticles, Calc.HexToColor("d83843")));
            
            // Mapping (x, y) to (-y, x) is a quarter turn, so four passes cover all four arms and
            // come back to the start.
            baseDirection = new Vector2(-baseDirection.Y, baseDirection.X);
        }
    }
}
