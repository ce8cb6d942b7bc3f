/*
 * Draws a fixed texture whose depth follows whichever of the player or the tracked enemies is
 * vertically closest to its ground line, so the decal can sit in front of or behind them. Each
 * update also swaps three specific textures for their autumn variants once the scene's Autumn flag
 * is set.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Enemies;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities;

[Tracked()]
public class RpgDecal : RoguelikeEntity
{
    private MTexture Sprite;

    /// <summary>
    /// This is the largest magnitude Depth can reach, used when the closest target is 48 px or more
    /// away vertically.
    /// </summary>
    private readonly int DepthRange;

    /// <summary>
    /// This is added to Y to place the ground line that depth is compared against.
    /// </summary>
    private readonly float PositionOffset;

    // Maximum distance for depth scaling
    private const float MaxDistance = 48f;

    public RpgDecal(Vector2 position, string spritePath, int depth, float positionOffset = 0f)
        : base(position)
    {
        DepthRange = depth;
        PositionOffset = positionOffset;
        Sprite = GFX.Game["rpg/" + spritePath];
    }

    public override void Update()
    {
        base.Update();

        // Im sorry. 
        if (Sprite == GFX.Game["rpg/decals/SSC2025/garrodex/tree"] && Scene.Autumn)
            Sprite = GFX.Game["rpg/decals/SSC2025/garrodex/treea"];
        if (Sprite == GFX.Game["rpg/decals/SSC2025/garrodex/logh"] && Scene.Autumn)
            Sprite = GFX.Game["rpg/decals/SSC2025/garrodex/logha"];
        if (Sprite == GFX.Game["rpg/decals/SSC2025/garrodex/logv"] && Scene.Autumn)
            Sprite = GFX.Game["rpg/decals/SSC2025/garrodex/logva"];

        // The value is negative when the player is above the ground line in y-down space.
        float relativeGroundY = Player.Y - (Position.Y + PositionOffset);
        float playerDistance = Math.Abs(relativeGroundY);

        // Find the nearest enemy
        float closestEnemyDeltaY = float.MaxValue;
        float closestEnemyDistance = float.MaxValue;

        // With no enemies, the distances stay at MaxValue and the player is used. On a tie the
        // enemy wins, because the player comparison is strict.
        foreach (Enemy enemy in Tracker.GetEntities<Enemy>())
        {
            float relativeY = enemy.Y - (Position.Y + PositionOffset);
            float enemyDistance = Math.Abs(relativeY);

            if (enemyDistance < closestEnemyDistance)
            {
                closestEnemyDeltaY = relativeY;
                closestEnemyDistance = enemyDistance;
            }
        }

        // Use the deltaY of the closest target (player or enemy)
        float closestRelativeGroundY = (playerDistance < closestEnemyDistance) ? relativeGroundY : closestEnemyDeltaY;

        // Calculate depth using deltaY instead of general distance
        float depthPercentage = Math.Clamp(Math.Abs(closestRelativeGroundY) / MaxDistance, 0f, 1f);

        // Example: with DepthRange 100, a target 24 px below the line gives 0.5 and Depth 50,
        // while 12 px above gives -25.
        if (closestRelativeGroundY <= 0)
            Depth = -(int)(DepthRange * depthPercentage);
        else
            Depth = (int)(DepthRange * depthPercentage);
    }

    public override void Render()
    {
        Sprite.Draw(Position);
    }
}
