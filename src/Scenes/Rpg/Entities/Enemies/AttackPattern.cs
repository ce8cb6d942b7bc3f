/*
 * Bundles one movement component and one attack component into a move an enemy can select, and
 * runs them as a coroutine in one of three orders: attack then move, move then attack, or attack
 * repeatedly while moving. Enemy picks among its patterns with CanUse, which checks the busy flag
 * and the enemy's health fraction, then calls ToggleState and Execute. Execute sets IsAttacking
 * and starts AttackRoutine on the owning entity. The routine clears the flag only when the chosen
 * sequence finishes, and Enemy.Update watches that flag to leave the Attacking state.
 */
namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Enemies;

public class AttackPattern : Component
{
    private readonly PatternType Type;

    private Enemy Enemy;
    public Movements.BasicMovement Movement;
    private readonly Attacks.BasicAttack Attack;
    public readonly float PostAttackTime;

    public bool IsAttacking;

    public float AttackInterval = .5f;

    /// <summary>
    /// Casts before dividing so the fraction is not truncated; 30 of 100 health gives 0.3 rather
    /// than 0.
    /// </summary>
    public float EnemyHealthPercent => (float) Enemy.Health / Enemy.MaxHealth;

    protected float MinHealthThreshold = 0f;
    protected float MaxHealthThreshold = 1f;
    public bool IsConstant;
    
    /// <summary>
    /// A pattern is usable only while it is not running and while the health fraction lies inside
    /// the inclusive threshold range; with the defaults of 0 to 1, every health level qualifies.
    /// </summary>
    public bool CanUse
        => !IsAttacking
           && Enemy is not null
           && EnemyHealthPercent <= MaxHealthThreshold
           && EnemyHealthPercent >= MinHealthThreshold;
    
    public enum PatternType
    {
        AttackMove,
        MoveAttack,
        AttackWhile
    }

    public AttackPattern(PatternType type, Movements.BasicMovement movement, Attacks.BasicAttack attack, float postAttackTime = .5f) : base(false, false)
    {
        Type = type;
        Movement = movement;
        Attack = attack;

        // Both parts start inactive, so they do nothing until ToggleState enables them for a
        // chosen attack.
        Movement.Active = false;
        Attack.Active = false;

        PostAttackTime = postAttackTime;
    }

    public void ToggleState(bool state = true)
    {
        Movement.Active = state;
        Attack.Active = state;
    }

    public override void Added(Entity entity)
    {
        base.Added(entity);
        // Stays null if the owner is not an Enemy, which keeps CanUse false.
        Enemy = entity as Enemies.Enemy;

        // The movement and attack are added to the owning entity itself, so they update alongside
        // it.
        if (Movement is not null) entity.Add(Movement);
        if (Attack is not null) entity.Add(Attack);
    }


    public virtual void Execute()
    {
        // Prevents a second, overlapping coroutine from starting.
        if (IsAttacking) return;

        IsAttacking = true;
        Entity.Add(new Coroutine(AttackRoutine()));
    }

    private IEnumerator AttackRoutine()
    {
        // The coroutine runs each yielded IEnumerator to completion before going on, so
        // IsAttacking is cleared only after the whole sequence has ended.
        switch (Type)
        {
            case PatternType.AttackMove:
                yield return AttackMoveRoutine();
                break;

            case PatternType.MoveAttack:
                yield return MoveAttackRoutine();
                break;

            case PatternType.AttackWhile:
                yield return AttackWhileMovingRoutine();
                break;

        }

        IsAttacking = false;
    }

    private IEnumerator AttackMoveRoutine()
    {
        if (Attack is not null)
        {
            yield return Attack.GetInitialCooldown();
            yield return Attack.Execute();
            yield return Attack.GetNextAttackCooldown();
        }

        if (Movement is not null)
        {
            // Waits until BasicMovement's own Update ends the move, either when MoveTimer runs out
            // or when the target is reached or the path is empty.
            Movement.Execute();
            while (Movement.Moving) yield return null;
            
            Movement.SetCooldown();
        }
    }

    private IEnumerator MoveAttackRoutine()
    {
        if (Movement is not null)
        {
            Movement.Execute();
            while (Movement.Moving) yield return null;
            
            Movement.SetCooldown();
        }

        if (Attack is not null)
        {
            yield return Attack.GetInitialCooldown();
            yield return Attack.Execute();
            yield return Attack.GetNextAttackCooldown();
        }
    }

    private IEnumerator AttackWhileMovingRoutine()
    {
        Movement.Execute();

        // Constant patterns wait for the movement itself to end and fire no attacks here.
        if (IsConstant)
        {
            while (Movement.Moving && Movement.IsExecuting)
                yield return null;
        }
        else
        {
            // elapsed only advances inside this loop, so frames spent in Attack.Execute are not
            // counted. With an interval of 0.5 and a duration of 3, attacks start at loop times
            // 0.5, 1.0 and so on, while the movement's own timer keeps running in real time.
            var movementDuration = Movement.MoveDuration;
            var elapsed = 0f;
            var nextAttackTime = AttackInterval;

            while (elapsed < movementDuration)
            {
                if (Attack is not null && elapsed >= nextAttackTime)
                {
                    yield return Attack.Execute();
                    nextAttackTime = elapsed + AttackInterval;
                }

                elapsed += Engine.DeltaTime;
                yield return null;
            }
        }
        
        Movement.SetCooldown();
        Attack?.SetNextAttackCooldown();
    }
}
