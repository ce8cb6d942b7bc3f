/*
 * Movement that targets the enemy's own position at zero speed, so it never moves.
 */
namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Movements;

public class StationaryMovement() : BasicMovement(float.MaxValue ,0)
{
    protected override Vector2 ChooseTargetPosition() => Enemy.Position;
}
