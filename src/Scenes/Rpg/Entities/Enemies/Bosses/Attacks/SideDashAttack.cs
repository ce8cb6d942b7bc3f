/*
 * Runs SideDashMovement and, only during its second-side phase, fires AttackWhileDash volleys at a
 * fixed interval from a coroutine added to the entity. IsAttacking blocks overlapping runs until
 * the movement ends.
 */
using System.Collections;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Enemies.Bosses.Attacks;

public class SideDashAttack : AttackPattern
{
    private SideDashMovement? SideDash;
    private AttackWhileDash? AttackDash;
    public SideDashAttack() : base(PatternType.AttackWhile, new SideDashMovement(), new AttackWhileDash(), 0.5f)
    {
    }

    public override void Added(Entity entity)
    {
        base.Added(entity);
        // Entity.Get returns the first component of that type or null, so these are set only if
        // the entity already holds both components.
        SideDash = entity.Get<SideDashMovement>();
        AttackDash = entity.Get<AttackWhileDash>();
    }

    public override void Execute()
    {
        if (IsAttacking)
            return;
        IsAttacking = true;
        
        // Below half health it fires twice as often: every 0.25 seconds instead of 0.5.
        AttackInterval = EnemyHealthPercent < 0.5f ? 0.25f : 0.5f;

        Entity.Add(new Coroutine(FuckedUpEvilAttackRoutine()));
    }
    
    private IEnumerator FuckedUpEvilAttackRoutine()
    {
        // Start the movement
        SideDash!.Execute();
        
        var movementDuration = SideDash.MoveDuration; 
        var elapsed = 0f; 
        var nextAttackTime = AttackInterval;

        // Continue spawning slides while moving and cooldown has finished
        while (elapsed < movementDuration && SideDash.CurrentPhase != SideDashMovement.AttackPhase.Done)
        {
            var canAttack = SideDash.CurrentPhase == SideDashMovement.AttackPhase.SecondSide;
            
            if (AttackDash != null && canAttack && elapsed >= nextAttackTime)
            {
                // The volley runs as a nested coroutine, and elapsed does not advance while it
                // runs.
                yield return AttackDash.Execute();

                // With an interval of 0.5, a volley at elapsed 0.6 schedules the next one for 1.1.
                nextAttackTime = elapsed + AttackInterval;
            }
            
            // Increment time
            elapsed += Engine.DeltaTime;

            // Wait for the next frame
            yield return null;
        }

        // Movement is done, add cooldown
        SideDash!.SetCooldown();
        AttackDash?.SetNextAttackCooldown();
        // This is the only place it is cleared, so Execute stays blocked until the loop ends.
        IsAttacking = false;
    }
}
