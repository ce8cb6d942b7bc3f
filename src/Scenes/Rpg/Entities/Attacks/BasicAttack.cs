/*
 * Base component for enemy attacks: it counts CooldownTimer down by frame time and reports through
 * CanUse whether the owning enemy's health fraction lies between the two thresholds. It also hands
 * out cooldowns with random jitter. Subclasses override Execute as a coroutine that ends by
 * yielding the base Execute, and callers choose when to call the Set methods.
 */
using System;
using System.Collections;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Enemies;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Attacks;

public abstract class BasicAttack : Component
{
    /// <summary>
    ///     The cooldown timer that counts down before the next attack
    /// </summary>
    public float CooldownTimer;

    private readonly float MinHealthThreshold;

    protected Enemy Enemy = null!;
    private bool IsOnCooldown => CooldownTimer > 0f;

    private readonly float InitialCooldown = 0.25f;
    private readonly float InitialCooldownRange = 0.1f;
    private readonly float NextAttackCooldown = 0.125f;
    private readonly float NextAttackCooldownRange = 0.05f;
    private readonly float MaxHealthThreshold = 1f;

    /// <summary>
    /// Component(true, false) makes the component active, so Update ticks the timer, but not
    /// visible.
    /// </summary>
    protected BasicAttack(float initialCooldown, float nextAttackCooldown) : base(true, false)
    {
        InitialCooldown = initialCooldown;
        NextAttackCooldown = nextAttackCooldown;
    }

    public override void Added(Entity entity)
    {
        base.Added(entity);
        // Stays null when the owner is not an Enemy, and CanUse then returns false.
        Enemy = entity as Enemy;
    }

    public override void Update()
    {
        base.Update();

        if (!IsOnCooldown)
            return;

        CooldownTimer -= Engine.DeltaTime;
    }
    
    public virtual IEnumerator Execute()
    {
        yield return null;
    }

    public bool CanUse()
    {
        if (Enemy == null)
            return false;
        
        // With Health 30 and MaxHealth 60 this is 0.5; the cast makes the division floating point.
        var healthPercentage = (float)Enemy.Health / Enemy.MaxHealth;

        return healthPercentage <= MaxHealthThreshold && healthPercentage >= MinHealthThreshold;
    }

    public float GetInitialCooldown()
    {
        // Calc.Range draws between the two bounds, so the default 0.25 with range 0.1 gives 0.15
        // to 0.35 seconds; SetInitialCooldown stores the same kind of draw in CooldownTimer.
        return InitialCooldown + Calc.Range(Calc.Random, -InitialCooldownRange, InitialCooldownRange);
    }

    public void SetInitialCooldown()
    {
        CooldownTimer = InitialCooldown + Calc.Range(Calc.Random, -InitialCooldownRange, InitialCooldownRange);
    }

    public float GetNextAttackCooldown()
    {
        return NextAttackCooldown + Calc.Range(Calc.Random, -NextAttackCooldownRange, NextAttackCooldownRange);
    }

    public void SetNextAttackCooldown()
    {
        CooldownTimer = NextAttackCooldown + Calc.Range(Calc.Random, -NextAttackCooldownRange, NextAttackCooldownRange);
    }

}
