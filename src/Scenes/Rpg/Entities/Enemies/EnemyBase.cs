/*
 * Standard enemy base. Damage also stuns the enemy briefly and, unless IgnoreKnockback is set,
 * pushes it along the hit direction with a short, decaying knockback scaled by
 * EnemyMassMultiplier. Dying emits particles along the last hit direction, and overlapping a Solid
 * kills the enemy.
 */
namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Enemies;

public abstract class EnemyBase : Enemy
{
    public bool IgnoreKnockback;

    private readonly ParticleType BlinkParticles = new()
    {
        SpeedMax = 15,
        SpeedMin = 12,
        DirectionRange = float.Pi / 6,
        FadeMode = ParticleType.FadeModes.Late,
        ColorMode = ParticleType.ColorModes.Fade,
        Friction = 0,
        Color = Color.White,
        LifeMax = .75f,
        LifeMin = .4f
    };

    private Vector2 LastHitDirection = Vector2.Zero;
    public float EnemyMassMultiplier = 1f;

    protected EnemyBase(Vector2 position, int health) : base(position, health)
    {
    }

    public override void Update()
    {
        base.Update();

        // An enemy pushed into a Solid or spawned inside one dies on this update.
        if (CollideCheck<Solid>()) Die();
    }

    public void TakeDamage(int damage, Vector2 directionHitFrom, float knockbackStrength = 40f, bool fromItem = false)
    {
        base.TakeDamage(damage, fromItem);
        LastHitDirection = directionHitFrom;
        // The 1/15 second stun makes Enemy.Update and the movement components skip their logic, so
        // the knockback plays out undisturbed.
        StunTimer = 1f / 15f;

        if (!IgnoreKnockback) Add(new Coroutine(KnockbackRoutine(directionHitFrom, knockbackStrength * EnemyMassMultiplier)));
    }

    public IEnumerator KnockbackRoutine(Vector2 knockbackDirection, float knockbackStrength)
    {
        var knockbackDuration = .2f;
        // Speed falls linearly from full to zero over 0.2 s, so total travel is about strength ×
        // 0.1; strength 40 with mass 1 moves roughly 4 units. A zero direction gives no movement.
        var knockbackVelocity = Calc.SafeNormalize(knockbackDirection) * knockbackStrength;

        var t = 0f;
        while (t < knockbackDuration)
        {
            var decay = 1f - t / knockbackDuration;
            var knockback = knockbackVelocity * decay * Engine.DeltaTime;
            MoveH(knockback.X);
            MoveV(knockback.Y);
            yield return null;
            t += Engine.DeltaTime;
        }
    }

    protected override void Die()
    {
        var angle = Calc.Angle(LastHitDirection);
        BlinkParticles.Direction = angle;
        Audio.Play("event:/snowy_ssc4/sfx/enemydead");
        Particles.Emit(BlinkParticles, 8, Center, Vector2.One * 8f);
        base.Die();
    }

    protected override IEnumerator OnSpawn()
    {
        yield return null;
    }
}
