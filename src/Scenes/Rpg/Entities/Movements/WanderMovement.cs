/*
 * Movement that picks a random point within Range of where the entity was when the component was
 * added, then walks toward it for up to newPositionInterval seconds.
 */
namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Movements;

public class WanderMovement(float newPositionInterval, float range, float speed)
    : BasicMovement(newPositionInterval, speed)
{
    private Vector2 startPosition;
    private float Range = range;

    public override void Added(Entity entity)
    {
        base.Added(entity);
        startPosition = entity.Position;
    }

    protected override Vector2 ChooseTargetPosition()
    {
        var angle = Calc.NextFloat(Calc.Random) * float.Pi * 2;
        var distance = Calc.NextFloat(Calc.Random) * Range;
        // The distance is uniform rather than area-weighted, so chosen points cluster toward the
        // start position.
        return startPosition + new Vector2((float)Math.Cos(angle) * distance, (float)Math.Sin(angle) * distance);
    }

}
