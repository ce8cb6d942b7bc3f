/*
 * Abstract enemy actor: subclasses supply the hitbox, sprite, attack patterns and spawn behaviour,
 * which the constructor and Added wire up. Each Update ticks the stun, outline and immunity timers
 * and kills the enemy at zero health. Once the current pattern has finished and AttackTimer has
 * run out, it picks a new usable pattern at random and avoids an immediate repeat. Render draws a
 * one-pixel white outline around the sprite while the outline timer is positive, and damage
 * notifies the player's passive items before health drops.
 */
namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Enemies;

public abstract class Enemy : RoguelikeActor
{
    public enum EnemyState { Attacking, Idle, Spawning }
    public EnemyState State;

    public readonly int MaxHealth;
    public int Health;

    protected const float ShowOutlineDuration = 4f;
    protected float ShowOutlineTimer;
    public bool DisplayOutline => ShowOutlineTimer > 0;

    private const float ImmunityFrames = 8f;
    private float ImmunityFramesTimer;
    protected bool Immune => ImmunityFramesTimer > 0;

    protected const float StunDuration = 4f;
    protected float StunTimer;
    public bool Stunned => StunTimer > 0;

    public Sprite Sprite;
    public Sprite ShadowSprite;

    public List<AttackPattern> Attacks = [];
    public float AttackTimer = 1f;
    private AttackPattern QueuedAttack;
    private AttackPattern LastAttack;

    protected abstract IEnumerator OnSpawn();
    protected abstract Collider CreateHitbox();
    protected abstract Sprite CreateSprite();
    protected abstract List<AttackPattern> CreateAttacks();

    protected Enemy(Vector2 position, int health) : base(position)
    {
        Depth = 20;
        MaxHealth = health;
        Health = health;

        // These overrides run from the base constructor, before any derived constructor body, so
        // they must not rely on values set there.
        Collider = CreateHitbox();

        Sprite = CreateSprite();
        if (Sprite is not null)
            Add(Sprite);

        Attacks = CreateAttacks();
        if (Attacks is not null)
        {
            foreach (var attack in Attacks)
                Add(attack);
        }

        Add(new MirrorReflection());
    }

    public override void Added(Scene scene)
    {
        base.Added(scene);
        // The Spawning state blocks the AI in Update until OnSpawn completes.
        Add(new Coroutine(SpawnRoutine()));
    }

    protected virtual IEnumerator SpawnRoutine()
    {
        State = EnemyState.Spawning;
        yield return OnSpawn();
        State = EnemyState.Idle;
    }

    public override void Update()
    {
        base.Update();

        // The stun timer counts down even while spawning, but the outline and immunity timers
        // pause while the enemy is stunned or spawning.
        if (StunTimer > 0f)
            StunTimer -= Engine.DeltaTime;

        if (State is EnemyState.Spawning || Stunned) return;

        if (ShowOutlineTimer > 0f)
            ShowOutlineTimer -= Engine.DeltaTime;

        if (ImmunityFramesTimer > 0f)
            ImmunityFramesTimer -= Engine.DeltaTime;

        // Death is handled here in Update, so damage kills only on the next non-stunned update.
        if (Health <= 0)
        {
            Health = 0;
            Die();
        }

        // The state mirrors the current pattern's busy flag each frame.
        if (QueuedAttack is not null)
            State = QueuedAttack.IsAttacking ? EnemyState.Attacking : EnemyState.Idle;

        // While a pattern is still running AttackTimer does not count down, so PostAttackTime only
        // starts elapsing after the pattern finishes.
        if (QueuedAttack is { IsAttacking: true }) return;

        if (AttackTimer > 0f)
        {
            AttackTimer -= Engine.DeltaTime;
            return;
        }

        ChooseAttack();
    }

    private void ChooseAttack()
    {
        // Disables the previous pattern's movement and attack components before a new one is
        // picked.
        QueuedAttack?.ToggleState(false);
        var validAttacks = Attacks.Where(a => a.CanUse).ToList();
        var count = validAttacks.Count;

        switch (count)
        {
            // With no usable pattern, the choice is retried in half a second.
            case 0:
                AttackTimer = .5f;
                return;

            case > 1:
            {
                // After these boss attacks, spin attacks are excluded too, unless nothing else
                // remains.
                if (LastAttack is Bosses.Attacks.StupidAttack or Bosses.Attacks.SpinAttack)
                {
                    validAttacks = validAttacks.Where(a => a != LastAttack).ToList();
                    var withoutSpin = validAttacks.Where(a => a is not Bosses.Attacks.SpinAttack).ToList();
                    if (withoutSpin.Count > 0)
                        validAttacks = withoutSpin;
                }
                else if (LastAttack != null)
                {
                    // Avoids choosing the same pattern twice in a row when there is an
                    // alternative. With exactly one usable pattern this filtering is skipped, so
                    // that pattern can repeat.
                    validAttacks = validAttacks.Where(a => a != LastAttack).ToList();
                }
                
                break;
            }
        }

        // If patterns A, B and C are all usable and LastAttack is B, the choice is between A and
        // C.
        QueuedAttack = Calc.Random.Choose(validAttacks);
        LastAttack = QueuedAttack;
        AttackTimer = QueuedAttack.PostAttackTime;
        State = EnemyState.Attacking;
        QueuedAttack?.ToggleState();
        QueuedAttack?.Execute();
    }

    public virtual void TakeDamage(int damage, bool fromItem = false)
    {
        // While immune, passive items are not notified either.
        if (Immune) return;

        if (!fromItem)
            foreach (var passiveItem in Player.Inventory.PassiveItems) passiveItem?.OnEnemyDamaged(this);

        ShowOutlineTimer = 1f / 15f;
        Scene.DamageDealt += damage;
        Health -= damage;
    }

    protected virtual void Die()
    {
        foreach (var passiveItem in Player.Inventory.PassiveItems) passiveItem?.OnEnemyKilled(this);
        RemoveSelf();
    }

    public override void Render()
    {
        base.Render();

        if (DisplayOutline)
        {
            var whiteEffect = SantasGifts25GFX.WhiteEffect;
            whiteEffect?.Parameters["Dimensions"]?.SetValue(
                new Vector2(RpgBuffers.Gameplay.Width, RpgBuffers.Gameplay.Height));
            
            var spriteBatch = Draw.SpriteBatch;
            var pos = Sprite.Position;
            
            // base.Render has already drawn the sprite. The batch is restarted with the white
            // effect, the sprite is drawn four times shifted one pixel left, up, right and down,
            // and then it is drawn once more normally on top so only its edges show white.
            spriteBatch.End();
            
            spriteBatch.Begin(
                SpriteSortMode.Deferred,
                BlendState.AlphaBlend,
                SamplerState.PointClamp,
                DepthStencilState.None,
                RasterizerState.CullNone,
                whiteEffect,
                Scene.Camera.Matrix
            );
            
            Sprite.Position = pos + new Vector2(-1, 0);
            Sprite.Render();

            Sprite.Position = pos + new Vector2(0, -1);
            Sprite.Render();

            Sprite.Position = pos + new Vector2(1, 0);
            Sprite.Render();

            Sprite.Position = pos + new Vector2(0, 1);
            Sprite.Render();

            spriteBatch.End();

            spriteBatch.Begin(
                SpriteSortMode.Deferred,
                BlendState.AlphaBlend,
                SamplerState.PointClamp,
                DepthStencilState.None,
                RasterizerState.CullNone,
                null,
                Scene.Camera.Matrix
            );
            
            Sprite.Position = pos;
            Sprite.Render();
        }
    }

    public bool HasLineOfSight()
    {
        var start = Center;
        var end = Player.Center;

        var distanceToPlayer = (end - start).Length();
        // Beyond 512 units, line of sight is reported false without a collision test.
        if (distanceToPlayer > 512f) return false;

        return !Scene.CollideCheck<Solid>(start, end);
    }
}
