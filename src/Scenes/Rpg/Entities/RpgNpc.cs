/*
 * Holds an NPC's dialog id, sprite path and facing direction, with a 12x10 hitbox offset 2 px
 * right and 6 px down. When it wakes, it logs these three values at Info level under the tag
 * "DEBUG".
 */
using Monocle;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities;

public class RpgNpc : RoguelikeEntity
{
    public enum Direction
    {
        Up,
        Down,
        Left,
        Right
    }

    public string DialogId;

    public string SpritePath;

    public Direction FacingDirection;

    public RpgNpc(Vector2 position, string dialogId, string spritePath, Direction facingDirection)
        : base(position)
    {
        DialogId = dialogId;
        SpritePath = spritePath;
        FacingDirection = facingDirection;
        Collider = new Hitbox(12f, 10f, 2f, 6f);
    }

    public override void Awake(Scene scene)
    {
        base.Awake(scene);
        LogLevel logLevel = LogLevel.Info;
        Logger.Log(logLevel, "DEBUG", $"{DialogId} {SpritePath} {FacingDirection}");
    }

    /// <summary>
    /// Names must match exactly in lowercase; any other string, including null, falls back to Up.
    /// </summary>
    public static Direction ParseDirection(string direction)
    {
        return direction switch
        {
            "up" => Direction.Up,
            "down" => Direction.Down,
            "left" => Direction.Left,
            "right" => Direction.Right,
            _ => Direction.Up
        };
    }
}
