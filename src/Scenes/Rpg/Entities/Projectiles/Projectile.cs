/*
 * Shared base for shots fired by the player or by enemies. Each frame, Update counts down
 * Lifetime, tests for an entity hit, then calls the subclass's UpdateMovement. Movement goes
 * through MoveH and MoveV, which accumulate fractional pixels, step one pixel at a time against
 * Solids and call onCollideH or onCollideV. Solid hits count only after ShouldCollide has been
 * latched on by the periodic interval check; a counted hit either bounces the shot or removes it.
 * When Lifetime runs out, the Die coroutine fades the sprite and glow and then removes the entity.
 */
using Monocle;
using Microsoft.Xna.Framework;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Components;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Enemies;
using System;
using System.Collections;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.PlayerInventory;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Projectiles;

[Tracked]
public abstract class Projectile : RoguelikeEntity
{
    public Vector2 Direction;
    public float Speed;
    public float Velocity;

    public int Damage;
    protected Sprite? Sprite;
    private AdditiveLightingComponent lightingSprite;

    /// <summary>
    /// Seconds left before the fade-out starts; Update subtracts DeltaTime each frame.
    /// </summary>
    public float Lifetime = 6f;
    public float ParticleInterval = 0.05f;

    public bool FromPlayer;
    public ParticleType MovementParticles;
    public ParticleType HitParticles;
    
    public float Time;
    /// <summary>
    /// Number of solid hits that reflect the shot instead of removing it; each bounce uses up one.
    /// </summary>
    public int BounceCount;

    /// <summary>
    /// Gates ShouldCollide. While false, solids never stop or bounce the shot, so it passes through
    /// them.
    /// </summary>
    protected bool CanCollide = true;
    public Collision onCollideH;
    public Collision onCollideV;

    // Used to track fractional movement
    private Vector2 movementCounter;
    /// <summary>
    /// Only Update ever sets this, and only to true. Solid hits are therefore ignored only until
    /// the first 10/60-second interval tick after spawning.
    /// </summary>
    private bool ShouldCollide;
    /// <summary>
    /// Set before Die is added, so the fade coroutine starts only once.
    /// </summary>
    private bool IsDead;

    public Projectile(Vector2 position, Vector2 direction, float speed, float velocity, int damage, 
        bool fromPlayer, Func<Sprite?> getSprite, Func<ParticleType?> getParticles, Color glowColor) : base(position)
    {
        Depth = 25;
        Collider = CreateHitbox();

        Direction = direction;
        Speed = speed;
        Velocity = velocity;
        Damage = damage;
        FromPlayer = fromPlayer;
        
        lightingSprite = new AdditiveLightingComponent(GFX.Game, "rpg/projectiles/");
        lightingSprite.Add("idle", "glow16x", 0.32f);
        lightingSprite.Play("idle");
        // With the default 6x6 hitbox, HalfSize is (3, 3), so the glow is shifted by (-4, -4) from
        // the entity origin.
        lightingSprite.Position -= Collider.HalfSize;
        lightingSprite.Position -= Vector2.One;
        lightingSprite.Color = glowColor;
        lightingSprite.Color *= 0.25f;
        Add(lightingSprite);

        Sprite = getSprite();
        if (Sprite != null) Add(Sprite);
        HitParticles = getParticles()!;
        
        onCollideH = OnCollideH;
        onCollideV = OnCollideV;
        Add(new MirrorReflection());
    }
    
    /// <summary>
    /// A 6x6 box offset by one pixel. Overriding it also changes the glow offset, which is derived
    /// from HalfSize.
    /// </summary>
    protected virtual Hitbox CreateHitbox() => new Hitbox(6, 6, 1, 1);

    public override void Update()
    {
        base.Update();
        
        //Check for collisions periodically
        if (Scene.OnInterval(10f / 60f) && CanCollide) ShouldCollide = true;
        
        // Once Lifetime reaches zero, every later frame returns early, so an expiring shot no
        // longer moves or hits entities while it fades.
        if (Lifetime > 0) Lifetime -= Engine.DeltaTime;
        else 
        {
            if (IsDead) return;
            IsDead = true; 
            Add(new Coroutine(Die()));
            return;
        }

        Time += Engine.DeltaTime;
        
        // Entity hits are tested before moving, so a hit is detected at the position reached in
        // the previous frame.
        if (CheckEntityCollision(out Entity? hitEntity)) OnEntityCollision(hitEntity!);

        UpdateMovement();
    }

    protected virtual bool CheckEntityCollision(out Entity? hitEntity)
    {
        // Player shots look for an Enemy and enemy shots look only for the RpgPlayer; the first
        // overlap found is used.
        if (FromPlayer) hitEntity = CollideFirst<Enemy>();
        else hitEntity = CollideFirst<RpgPlayer>();
        
        return hitEntity != null;
    }

    protected virtual void OnCollideH(CollisionData data)
    {
        // Before ShouldCollide is latched, the hit is ignored and the exact move keeps stepping,
        // so a shot spawned at or inside a wall passes through it.
        if (!ShouldCollide) return;
        Collide();
        if (BounceCount > 0)
        {
            // Reflects horizontal travel; for example, Direction (1, 0.5) becomes (-1, 0.5).
            Direction.X = -Direction.X;
            BounceCount--;
        }
        else RemoveSelf();
    }

    protected virtual void OnCollideV(CollisionData data)
    {
        if (!ShouldCollide) return;
        Collide();
        if (BounceCount > 0)
        {
            Direction.Y = -Direction.Y;
            BounceCount--;
        }
        else RemoveSelf();
    }

    public IEnumerator Die()
    {
        // Waits one frame, then drops the collider so nothing overlaps the shot during the fade.
        yield return null;
        Collider = null;
        for (float i = 0; i < 0.25f; i += Engine.DeltaTime)
        {
            // t falls from 1 towards 0 over 0.25 seconds, but the colour is multiplied by it every
            // frame, so the fade compounds. After frames at t = 0.9 and 0.8, the colour is already
            // 0.72 of its start.
            float t = 1-i/0.25f;
            if (Sprite != null) Sprite.Color *= t;
            lightingSprite.Color *= t;
            yield return null;
        }
        IsDead = true;
        RemoveSelf();
    }

    /// <summary>
    /// Effects of a solid hit: a quiet debris sound, each passive item's OnSolidCollision hook when
    /// the shot is the player's (null slots are skipped), and 9 hit particles at the centre.
    /// </summary>
    private void Collide()
    {
        Audio.Play("event:/game/general/debris_stone").setParameterValue("debris_velocity", 0.1f);
        if (FromPlayer)
        {
            foreach (PassiveItem? item in Player.Inventory.PassiveItems)
            {
                item?.OnSolidCollision(Direction, this);
            }
        }
        Particles.Emit(HitParticles, 9, Center, Vector2.Zero);
    }

    /// <summary>
    /// Player shots damage the entity if it is an EnemyBase (with 40 knockback along Direction) or
    /// a Boss. Enemy shots damage the player. Any entity hit removes the shot, so it never pierces.
    /// </summary>
    protected virtual void OnEntityCollision(Entity entity)
    {
        if (FromPlayer)
        {
            EnemyBase? enemy = entity as EnemyBase;
            Boss? boss = entity as Boss;
            
            enemy?.TakeDamage(Damage, Direction, 40f);
            boss?.TakeDamage(Damage, Direction);   
        }
        else Player.TakeDamage(Damage, Direction, 40);
            
        Audio.Play("event:/game/general/debris_stone").setParameterValue("debris_velocity", 0.2f);
        RemoveSelf();
    }
    
    /// <summary>
    /// Adds moveH to the fractional counter, moves by the rounded whole part and keeps the
    /// remainder. For example, 0.3 then 0.4 give 0.7, a 1-pixel move, and -0.3 carried over.
    /// Rounding is to even, so exactly 0.5 moves nothing and 1.5 moves 2.
    /// </summary>
    public bool MoveH(float moveH, Collision onCollide = null)
    {
        movementCounter.X = movementCounter.X + moveH;
        int num = (int)Math.Round((double)movementCounter.X, MidpointRounding.ToEven);
        if (num != 0)
        {
            movementCounter.X = movementCounter.X - (float)num;
            return MoveHExact(num, onCollide);
        }
        return false;
    }

    public bool MoveV(float moveV, Collision onCollide = null)
    {
        movementCounter.Y = movementCounter.Y + moveV;
        int num = (int)Math.Round((double)movementCounter.Y, MidpointRounding.ToEven);
        if (num != 0)
        {
            movementCounter.Y = movementCounter.Y - (float)num;
            return MoveVExact(num, onCollide);
        }
        return false;
    }
    
    /// <summary>
    /// Steps one pixel at a time and checks for a Solid one pixel ahead before each step. On
    /// contact, the fractional counter is zeroed and onCollide receives the direction, the pixels
    /// already moved and the intended target. The move stops there only when ShouldCollide is set;
    /// otherwise stepping continues into the solid. Returns true only when a solid stopped the
    /// move.
    /// </summary>
    public bool MoveHExact(int moveH, Collision onCollide = null)
    {
        Vector2 target = Position + Vector2.UnitX * (float)moveH;
        int num = Math.Sign(moveH);
        int num2 = 0;
        while (moveH != 0)
        {
            Platform platform = CollideFirst<global::Celeste.Solid>(Position + Vector2.UnitX * (float)num);
            if (platform != null)
            {
                movementCounter.X = 0f;
                if (onCollide != null)
                {
                    onCollide!(new CollisionData
                    {
                        Direction = Vector2.UnitX * (float)num,
                        Moved = Vector2.UnitX * (float)num2,
                        TargetPosition = target,
                        Hit = platform
                    });
                }
                if (ShouldCollide) return true;
            }
            num2 += num;
            moveH -= num;
            X += num;
        }
        return false;
    }
    
    /// <summary>
    /// Vertical counterpart of MoveHExact, with the same rules for stopping and passing through.
    /// </summary>
    public bool MoveVExact(int moveV, Collision onCollide = null)
    {
        Vector2 target = Position + Vector2.UnitY * (float)moveV;
        int num = Math.Sign(moveV);
        int num2 = 0;
        while (moveV != 0)
        {
            Platform platform = CollideFirst<global::Celeste.Solid>(Position + Vector2.UnitY * (float)num);
            if (platform != null)
            {
                movementCounter.Y = 0f;
                if (onCollide != null)
                {
                    onCollide!(new CollisionData
                    {
                        Direction = Vector2.UnitY * (float)num,
                        Moved = Vector2.UnitY * (float)num2,
                        TargetPosition = target,
                        Hit = platform
                    });
                }
                if (ShouldCollide) return true;
            }
            num2 += num;
            moveV -= num;
            Y += num;
        }
        return false;
    }
    
    /// <summary>
    /// Runs each frame after the entity check. Implementations should move through MoveH and MoveV
    /// so that solid handling applies.
    /// </summary>
    protected abstract void UpdateMovement();
}
