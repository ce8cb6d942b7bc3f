/*
 * Movement that keeps the enemy about Range units from the player. It holds still when it is
 * within range, or within Leniency of it, and has line of sight; otherwise it heads for the point
 * at Range on its side of the player. In constant mode it never times out, chases the player's
 * position directly and re-runs the pathfinder every RepathInterval with shorter pathfinding
 * steps.
 */
namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Movements;

public class ChaseMovement : BasicMovement
{
    public float Range = 64f;
    public float Leniency = 8f;
    public float RepathInterval = 0.25f; // seconds
    private float RepathTimer;
    private bool wasInRange;
    private bool ConstantChase;

    public ChaseMovement(float speed, float range, float moveDuration = 3f, bool constantChase = false, float leeway = 8f) : base(moveDuration, speed)
    {
        Range = range;
        Leniency = leeway;
        CooldownLength = 0f;
        ConstantChase = constantChase;

        if (ConstantChase)
        {
            PathfindStepSize = 32f;
            MaxPathfindDistance = 64f;
            RepathInterval = 0.25f;
        }
    }

    public override void Execute()
    {
        IsExecuting = true;
        Pathfind();
        // float.MaxValue makes the move effectively endless, so it stops only through the
        // stop-distance or empty-path checks.
        MoveTimer = ConstantChase ? float.MaxValue : MoveDuration;
        RepathTimer = RepathInterval;
    }

    public override void Update()
    {
        // Repathing happens before base.Update, so the fresh path is followed in the same frame.
        if (ConstantChase && IsExecuting && Moving)
        {
            RepathTimer -= Engine.DeltaTime;
            if (RepathTimer <= 0f)
            {
                Pathfind();
                RepathTimer = RepathInterval;
            }
        }

        base.Update();
    }

    protected override Vector2 ChooseTargetPosition()
    {
        if (Enemy.Player == null) return Enemy.Position;

        if (ConstantChase)
            return Enemy.Player.Position;

        var distance = Vector2.Distance(Enemy.Position, Enemy.Player.Position);

        // Returning the enemy's own position makes BasicMovement.Update stop the move.
        if (Math.Abs(distance - Range) < Leniency && Enemy.HasLineOfSight())
            return Enemy.Position;

        if (distance < Range && Enemy.HasLineOfSight())
            return Enemy.Position;

        // With Range 64, the player at (0,0) and the enemy at (200,0), the target is (64,0).
        var directionFromPlayer = Enemy.Position - Enemy.Player.Position;
        directionFromPlayer.Normalize();
        return Enemy.Player.Position + directionFromPlayer * Range;
    }
}
