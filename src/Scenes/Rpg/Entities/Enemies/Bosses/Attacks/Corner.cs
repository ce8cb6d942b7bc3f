/*
 * Names the four corners, with values 0 to 3 in declaration order.
 */
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.SantasGifts25.Utils;


namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Enemies.Bosses.Attacks;

public enum Corner {
    TopLeft,
    TopRight,
    BottomLeft,
    BottomRight,
}
