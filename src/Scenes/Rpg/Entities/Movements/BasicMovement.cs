/*
 * Base for enemy movement components: Execute computes a path with the scene's pathfinder and
 * starts a timed move. Update then steers the enemy along the path's waypoints while the enemy is
 * Attacking, and mixes in a push away from nearby enemies. A move ends when MoveTimer runs out,
 * the target is within StopDistance or the path is used up. AttackPattern waits on Moving and then
 * calls SetCooldown, and during the cooldown Update does nothing else. Subclasses only choose the
 * target position.
 */
namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Movements;

public abstract class BasicMovement : Component
{
    protected Enemies.Enemy Enemy;
    protected Pathfinder pf;

    public float Speed = 1;

    #region states and logic

    protected int currentWaypointIndex;
    protected float NextWaypointDist = 8f;
    protected float StopDistance = 4f;
    protected float MaxPathfindDistance = 100f;
    protected float PathfindStepSize = 50f;
    protected List<Vector2> path = [];
    protected float SeparationRadius = 16f;
    protected float SeparationStrength = .5f;
    private bool initialized;
    public float CooldownLength = .5f;

    public bool IsExecuting;
    public float MoveDuration;
    public float MoveTimer;
    public float CooldownTimer;

    public bool Moving => MoveTimer > 0;

    public bool OnCooldown => CooldownTimer > 0;

    #endregion

    #region constructors and init methods

    public BasicMovement(float moveDuration, float speed) : base(true, false)
    {
        MoveDuration = moveDuration;
        Speed = speed;
        IsExecuting = false;
    }

    public void SetCooldown() => CooldownTimer = CooldownLength;

    public override void Added(Entity entity)
    {
        base.Added(entity);
        Enemy = entity as Enemies.Enemy;
    }

    public virtual void Execute()
    {
        IsExecuting = true;
        Pathfind();
        MoveTimer = MoveDuration;
    }

    #endregion

    public void Stop()
    {
        IsExecuting = false;
        MoveTimer = 0;
        path.Clear();
    }

    public override void Update()
    {
        base.Update();

        // The pathfinder is fetched here rather than in Added because components are added in the
        // enemy's constructor, before the entity has a scene. The scene must be an RpgGameScene.
        if (!initialized)
        {
            pf = (Entity.Scene as RpgGameScene).Pf;
            initialized = true;
        }

        // During cooldown nothing else updates, including the move timer.
        if (OnCooldown)
        {
            CooldownTimer -= Engine.DeltaTime;
            return;
        }
        
        if (!IsExecuting) return;
        
        if (Moving)
        {
            MoveTimer -= Engine.DeltaTime;
            if (MoveTimer <= 0)
            {
                Stop();
                return;
            }
        }
        
        if (!Moving) return;
        // The enemy is steered only in the Attacking state, although the move timer keeps running.
        if (Enemy.State != Enemies.Enemy.EnemyState.Attacking) return;
        if (Enemy.Player == null || Enemy.Stunned || pf == null) return;

        var targetPosition = ChooseTargetPosition();
        
        // The target is chosen again every frame here; a subclass that returns the enemy's own
        // position ends the move at once.
        if (Vector2.Distance(Enemy.Position, targetPosition) < StopDistance)
        {
            path?.Clear();
            Stop();
            return;
        }

        if (path == null || path.Count == 0)
        {
            Stop();
            return;
        }

        FollowPath();
    }

    protected void Pathfind(bool stupidMode = false)
    {
        var targetPosition = ChooseTargetPosition();
        Vector2 nextTarget;

        if (stupidMode)
        {
            // Stupid mode skips the pathfinder and heads straight for the target as a single
            // waypoint.
            path = [targetPosition];
            currentWaypointIndex = 0;
            return;
        }

        // Far targets are approached in steps: with the defaults, an enemy at (0,0) aiming at
        // (300,0) paths only to (50,0).
        if (Vector2.Distance(Enemy.Position, targetPosition) > MaxPathfindDistance)
        {
            var directionToTarget = targetPosition - Enemy.Position;
            directionToTarget.Normalize();
            nextTarget = Enemy.Position + directionToTarget * PathfindStepSize;
        }
        else
        {
            nextTarget = targetPosition;
        }

        var enemyWidth = (int)Enemy.Collider.Width;
        var enemyHeight = (int)Enemy.Collider.Height;
        var enemyHitboxOffset = Enemy.Collider.Position;

        var newPath = pf.FindPath(Enemy.Position, nextTarget, enemyWidth, enemyHeight, enemyHitboxOffset);
        // If the search fails, the previous path is kept.
        if (newPath is null) return;
        // The first returned point is dropped, so following starts at the next one.
        if (newPath.Count > 0) newPath.RemoveAt(0);
        path = newPath;
        currentWaypointIndex = 0;
    }

    protected void FollowPath()
    {
        if (currentWaypointIndex >= path.Count)
        {
            path.Clear();
            return;
        }

        var nextWaypoint = path[currentWaypointIndex];
        MoveTowards(nextWaypoint);

        // A waypoint counts as reached within NextWaypointDist, 8 units by default.
        if (Vector2.Distance(Enemy.Position, nextWaypoint) < NextWaypointDist)
            currentWaypointIndex++;
    }

    private Vector2 CalculateSeparation()
    {
        var separation = Vector2.Zero;
        var count = 0;

        foreach (var otherEnemy in Enemy.Tracker.GetEntities<Enemies.Enemy>().Cast<Enemies.Enemy>())
        {
            if (otherEnemy == Enemy) continue;
            var distance = Vector2.Distance(Enemy.Center, otherEnemy.Center);
            // Only enemies within SeparationRadius count, and those whose centres nearly coincide
            // are skipped so a zero vector is never normalized.
            if (!(distance < SeparationRadius) || !(distance > 0.1f)) continue;
            var directionToOther = Enemy.Center - otherEnemy.Center;
            directionToOther.Normalize();
            // Closer neighbours push harder: with a radius of 16, the weight is 2 at distance 8
            // and 1 at distance 16.
            separation += directionToOther * (SeparationRadius / distance);
            count++;
        }

        if (count <= 0) return separation;

        // Averaging and then scaling by SeparationStrength, 0.5 by default, keeps the push
        // comparable to the unit direction.
        separation /= count;
        separation *= SeparationStrength;
        
        return separation;
    }

    private void MoveTowards(Vector2 target)
    {
        if (!Moving) return;

        var direction = target - Enemy.Position;
        // If the enemy is already at the target, it does not move.
        if (!(direction.Length() > 0.01f)) return;

        direction.Normalize();

        var separation = CalculateSeparation();
        direction += separation;
        
        if (direction.Length() > 0)
        {
            direction.Normalize();
        }

        // Speed is applied per update and is not scaled by DeltaTime, so it is measured in units
        // per frame.
        var moveAmount = direction * Speed;
        Enemy.MoveH(moveAmount.X);
        Enemy.MoveV(moveAmount.Y);
    }

    protected abstract Vector2 ChooseTargetPosition();
}
