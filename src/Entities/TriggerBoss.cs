/*
 * Runs a boss fight as an actor that moves by a Speed vector, draws particles and a vulnerability
 * glow, and cycles through attacks. On Awake it caches the player and asks the subclass for an
 * AttackRoutine, which loops a queue of Attack components. Each Attack runs its Routine as a
 * coroutine on the boss and removes itself when done; the routine then cancels the boss's tweens
 * and starts the next attack. Attacks spawn AttackObject actors that take the shared session
 * health and knock the player back. At zero health Update strips the coroutines and starts
 * DefeatRoutine, which removes the boss and its HealthDisplay and sets a session flag.
 */
using Celeste.Mod.Entities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Monocle;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.SantasGifts25.Entities;

[Tracked]
public abstract class TriggerBoss : Actor
{
    public Sprite sprite;
    public float stamina = 10f;
    /// <summary>
    /// Update treats any value at or below zero as defeat, and HealthDisplay lights one of its ten
    /// icons per whole point, so 10 fills the row.
    /// </summary>
    public float health = 10f;
    public Vector2 Speed;
    /// <summary>
    /// Set in Awake from GetRoutine; Update replaces its Attacks queue once health reaches zero.
    /// </summary>
    public AttackRoutine Routine;
    public Player Player;
    /// <summary>
    /// Every coroutine started by TweenPosition or TweenSpeed; AttackRoutine removes them all and
    /// empties the list each time one attack ends.
    /// </summary>
    public List<Coroutine> Tweens;
    public HealthDisplay HUD;
    /// <summary>
    /// Null until DefeatRoutine starts; once set, Update returns right after movement every frame,
    /// skipping particles and the light.
    /// </summary>
    public Coroutine Defeated;

    /// <summary>
    /// Static, so every boss constructor reassigns them and the last boss constructed decides the
    /// particles used by all bosses and by AttackObject.Removed.
    /// </summary>
    public static ParticleType P_Aura, P_Hover;
    public ParticleType p_Aura => P_Aura;
    public ParticleType p_Hover => P_Hover;

    public static ParticleType P_Attack, P_AtkBloom;
    public ParticleType p_Attack => P_Attack;
    public ParticleType p_AtkBloom => P_AtkBloom;
    
    public LightSource Light;
    public bool Vulnerable;
    /// <summary>
    /// Frame count for InvincibilityRoutine, which counts down one per update.
    /// </summary>
    private readonly int MaxIFrames = 60;
    public int IFrames;
    /// <summary>
    /// Seconds of freeze left; while positive, Update only tints the sprite blue and counts down.
    /// </summary>
    public float Frozen;
    public SineWave VulnSine;
    private MTexture bloom = GFX.Game["util/bloomgradient"];

    /// <summary>
    /// True only during a vulnerable window with no invincibility frames left; HealthDisplay pulses
    /// its icons red while it holds.
    /// </summary>
    public virtual bool CanDamage => Vulnerable && IFrames == 0;

    public TriggerBoss(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        // Resets the shared player health to a full bar each time a boss is constructed.
        Session.PlayerHealth = 100;
        // SpritePath is abstract and read during base construction, so it should return a value
        // that does not depend on the subclass constructor body.
        sprite = GFX.SpriteBank.Create(SpritePath);

        Tweens = [];

        Collider = new Hitbox(12, 16, -6, 8);
        // The defeat check in Update waits until no Coroutine component is left, this one
        // included.
        Add(new Coroutine(UnderRoutine()));

        P_Aura = MakeAura();
        P_Hover = MakeHover();
        (P_Attack, P_AtkBloom) = MakePAttack();
    }
    //generic getter for boss`s current attack routine, meant to be called in awake. Needs to be implemented.
    public abstract AttackRoutine GetRoutine();

    //aquires the direction from an entity to the player as a normalized vector.
    public static Vector2 PlayerTarget(Entity obj, Player target)
    {
        // Example: obj centre (0,0) and target centre (10,0) give (1,0).
        return Calc.AngleToVector(Calc.Angle(obj.Center, target.Center), 1);
    }

    //cause this is used so many times it might as well just be a shorthand
    private static SantasGifts25ModuleSession Session => SantasGifts25Module.Session;

    //method for the players "center" for keeping the boss on screen
    public Vector2 FocalPoint => Player.Center - 40f * Vector2.UnitY + Calc.AngleToVector((Calc.NextAngle(Calc.Random)/2) + float.Pi, 80f);

    // --------
    // Graphics
    // --------

    // Sprite/animation handling
    //path to the bosses spritebank entry.
    public abstract string SpritePath { get; }
    // --------
    public IEnumerator InvincibilityRoutine()
    {
        // Each update sets white on even counts and black on odd; CanDamage stays false until the
        // count reaches zero after 60 updates.
        IFrames = MaxIFrames;
        while (IFrames > 0)
        {
            sprite.Color = IFrames % 2 == 0 ? Color.White : Color.Black;
            IFrames--;
            yield return null;
        }
    }

    // Particle handling
    // - Boss movement
    public virtual Vector2 HoverPOffset => Vector2.Zero;
    /// <summary>
    /// HoverPOffset widens the hover strip equally on both sides and HoverOffset shifts it; e.g.
    /// (4,0) and (0,2) span BottomLeft+(-4,2) to BottomRight+(4,2).
    /// </summary>
    public virtual Vector2 HoverOffset => Vector2.Zero;
    // - Actual attack  
    //variant of attack particles that uses two colors.
    public virtual (ParticleType, ParticleType) MakePAttack(Color c1, Color c2)
    {
        // Each particle picks c1 or c2 at quarter alpha, bursts out at up to 500, is pulled upward
        // by the negative Y acceleration and is stopped quickly by friction.
        var part = new ParticleType
        {
            Color = c1 * 0.25f,
            Color2 = c2 * 0.25f,
            SpeedMax = 500f,
            Acceleration = Vector2.UnitY * -1000,
            Friction = 2500f,
            DirectionRange = 360f,

            Source = GFX.Game["util/particle"],
            LifeMax = 1f,
            ScaleOut = true,
            ColorMode = ParticleType.ColorModes.Choose,
        };

        // Copies the base type and swaps in a small bloom texture with the first colour halved;
        // callers emit one of each at the same point.
        var bloom = new ParticleType(part)
        {
            Source = GFX.Game["util/bloomgradient"],
            Size = 0.02f,
            Color = part.Color * 0.5f,
        };

        return (part, bloom);
    }
   //default attack particles, fire and red. 
    public virtual (ParticleType, ParticleType) MakePAttack()
    {
        // Same settings as the two-colour overload with red and orange; the constructor calls this
        // one.
        var part = new ParticleType
        {
            Color = Color.Red * 0.25f,
            Color2 = Color.Orange * 0.25f,
            SpeedMax = 500f,
            Acceleration = Vector2.UnitY * -1000,
            Friction = 2500f,
            DirectionRange = 360f,

            Source = GFX.Game["util/particle"],
            LifeMax = 1f,
            ScaleOut = true,
            ColorMode = ParticleType.ColorModes.Choose,
        };

        var bloom = new ParticleType(part)
        {
            Source = GFX.Game["util/bloomgradient"],
            Size = 0.02f,
            Color = part.Color * 0.5f,
        };

        return (part, bloom);
    }
    //when an attack starts, bosses emit attack particles to create a "shockwave" type effect
    public virtual void SpawnAttackParticles()
    {
        for (int i = 0; i < 10; i++)
        {
            // Ten random points inside the hitbox, each getting one attack particle and one bloom
            // particle.
            var pos = Calc.Range(Calc.Random, TopLeft, BottomRight);
            SceneAs<Level>().ParticlesBG.Emit(P_Attack, pos);
            SceneAs<Level>().ParticlesBG.Emit(P_AtkBloom, pos);
        }
    }
    //creates the particle type for the boss`s "aura"
    public virtual ParticleType MakeAura()
    {
        // Fades from 70% white to transparent over at most one second.
        var ret = new ParticleType()
        {
            Color = Color.White * 0.7f,
            SpeedMax = 100,
            Friction = 100,
            DirectionRange = 360,
        };
        ret.Color2 = ret.Color * 0f;
        ret.Source = GFX.Game["util/bloomgradient"];
        ret.Size = 0.05f;
        ret.ScaleOut = true;
        ret.LifeMax = 1f;
        ret.ColorMode = ParticleType.ColorModes.Fade;
        return ret;
    }
    //creates the particle type for whatever is emitted below the boss while it is flying around
    public virtual ParticleType MakeHover()
    {
        // Matches the aura but lives at most 0.2 s, keeping the trail under the boss short.
        var ret = new ParticleType()
        {
            Color = Color.White * 0.7f,
            SpeedMax = 100,
            Friction = 100,
            DirectionRange = 360
        };
        ret.Color2 = ret.Color * 0f;
        ret.Source = GFX.Game["util/bloomgradient"];
        ret.Size = 0.05f;
        ret.ScaleOut = true;
        ret.LifeMax = 0.2f;
        ret.ColorMode = ParticleType.ColorModes.Fade;
        return ret;
    }
    //boss`s draw method, draws the sprite and then a bloom pulsing while vulnerable.
    public override void Render()
    {
        base.Render();
        // The sine runs from -1 to 1, so the red glow's strength swings between 0 and 0.4 while
        // Vulnerable and is 0 otherwise.
        bloom.DrawCentered(Center, new Color(1, 0, 0, .5f) * (Vulnerable ? (VulnSine.Value + 1f) * .2f : 0), .5f);
    }

    // ----------
    // Attack logic
    // ----------
    //basic update.
    public override void Update()
    {
        // base.Update is skipped too, so components, coroutines and the attack cycle pause along
        // with movement.
        if (Frozen > 0)
        {
            sprite.Color = Color.Blue;
            Frozen -= Engine.DeltaTime;
            return;
        }
        sprite.Color = Color.White;
        base.Update();

        // Applied after base.Update, so speed set by tweens this frame takes effect at once.
        MoveH(Speed.X * Engine.DeltaTime);
        MoveV(Speed.Y * Engine.DeltaTime);

        // Handle death
        if (Defeated != null || health <= 0 && Components.Get<Coroutine>() == null)
        {
            // Added once, after the strip, so the defeat coroutine is not removed itself.
            if (Defeated == null) Add(Defeated = new(DefeatRoutine()));
            // && binds before ||, so once Defeated is set this return runs every frame.
            return;
        }
        else if (health <= 0)
        {
            // First frame at zero health while coroutines remain: empty the queue and strip every
            // Coroutine component, so the next Update finds none and starts DefeatRoutine.
            Routine.Attacks = new();
            TweenSpeed(Vector2.Zero, 100);
            Components.RemoveAll<Coroutine>();
        }

        // Particles
        SceneAs<Level>().ParticlesBG.Emit(p_Aura, Calc.Range(Calc.Random, TopLeft, BottomRight));
        for (int i = 0; i < 6; i++)
        {
            SceneAs<Level>().ParticlesBG.Emit(p_Hover, Calc.Range(Calc.Random,
                BottomLeft - HoverPOffset + HoverOffset,
                BottomRight + HoverPOffset + HoverOffset));
        }
        // - - -

        Light.Position = Center;
    }
    //Bosses have 2 movement methods. TweenSpeed tends to work better overall.
    public Coroutine TweenPosition(Vector2 to, float rate)
    {
        // Registered in Tweens so the next attack change cancels it; returned so a caller can
        // watch Finished.
        Coroutine ret = new Coroutine(TweenPositionRoutine());
        Tweens.Add(ret);
        Add(ret);
        return ret;

        IEnumerator TweenPositionRoutine()
        {
            bool flag = false;
            void Stop(CollisionData c) => flag = true;
            while (Position != to)
            {
                // The step is capped at rate*DeltaTime, e.g. rate 120 at 60 fps moves at most 2
                // pixels a frame; MoveH/MoveV respect solids, and any collision ends the tween.
                Vector2 p = Calc.Approach(Position, to, rate * Engine.DeltaTime);
                MoveH(p.X - Position.X, onCollide: Stop);
                MoveV(p.Y - Position.Y, onCollide: Stop);
                if (p == to || flag) yield break;
                yield return null;
            }
        }
    }
    public void TweenSpeed(Vector2 to, float rate)
    {
        // Each call adds another coroutine, so several can pull Speed toward different targets at
        // once until an attack change clears them; 0 to 150 at rate 100 takes 1.5 s.
        Coroutine ret = new Coroutine(TweenSpeedRoutine());
        Tweens.Add(ret);
        Add(ret);
        IEnumerator TweenSpeedRoutine()
        {
            while (true)
            {
                Speed = Calc.Approach(Speed, to, rate * Engine.DeltaTime);
                if (Speed == to) break;
                yield return null;
            }
        }
    }
    // ------------
    // Boss lifetime
    // ------------
    public override void Added(Scene scene)
    {
        base.Added(scene);
        // The sprite built in the constructor is attached only once the boss enters a scene.
        Add(sprite);
        // Player is still null here because Awake caches it later; HealthDisplay does not store
        // that argument.
        scene.Add(HUD = new(this, Player));
        sprite.Play("idle");
        // Uses the static aura colour, which the constructor has already set.
        Scene.Add(Light = new(Center, P_Aura.Color, 1, 32, 64, 128));
        Add(VulnSine = new());
    }
    public override void Awake(Scene scene)
    {
        base.Awake(scene);
        //cache the player on awake
        Player = scene.Tracker.GetEntity<Player>();
        // Must follow the Player lookup: the AttackRoutine constructor builds its queue and starts
        // the first attack with that player immediately.
        Add(Routine = GetRoutine());
    }
    //implementation for default actor updates, usually just functions as an AttackRoutine.
    public virtual IEnumerator UnderRoutine() { yield return 0; }
    //clean up when the boss is defeated
    public virtual IEnumerator DefeatRoutine()
    {
        //remove all existing attacks
        foreach (AttackObject attack in Scene.Tracker.GetEntities<AttackObject>())
        {
            // Each removal triggers that object's Removed override, which emits its own particle
            // burst.
            Scene.Remove(attack);
        }
        //have some dramathics
        var timer = 2.5f;
        // Slow braking: from a speed of 100 this takes 4 s, longer than the 2.5 s sequence.
        TweenSpeed(Vector2.Zero, 25f);
        while (timer > 0)
        {
            var pos = Calc.Range(Calc.Random, TopLeft, BottomRight);
            SceneAs<Level>().ParticlesFG.Emit(P_Attack, pos);
            SceneAs<Level>().ParticlesFG.Emit(P_AtkBloom, pos);
            // Dropping 0.2 per 0.2-second wait gives 13 paired bursts, about 2.6 s.
            timer -= .2f;
            yield return .2f;
        }
        Audio.Play("event:/game/06_reflection/boss_spikes_burst");
        // Final burst of 25 paired particles alongside the spike sound.
        for (int j = 0; j < 25; j++)
        {
            var pos = Calc.Range(Calc.Random, TopLeft, BottomRight);
            SceneAs<Level>().ParticlesFG.Emit(P_Attack, pos);
            SceneAs<Level>().ParticlesFG.Emit(P_AtkBloom, pos);

        }
        //remove the boss and hud
        Scene.Remove(HUD, this);
        // A SpritePath of SWMG_fire sets the flag SWMG_fire_bossDefeated.
        SceneAs<Level>()
            //set the session flag to true
            .Session.SetFlag($"{SpritePath}_bossDefeated", true);
        Audio.CurrentMusicEventInstance.setParameterValue("fade", 0);
    }

    //boss abstracts
    //user entity
    [Tracked]
    public abstract class AttackObject : Actor
    {
        public float Damage;
        /// <summary>
        /// On contact the player's Speed gains Mass times this object's Speed, e.g. Mass 0.5 at
        /// (200,0) adds (100,0).
        /// </summary>
        public float Mass;
        public PlayerCollider playerCollider;
        public Player Player;
        public Vector2 Speed;
        /// <summary>
        /// Seconds since the object began updating.
        /// </summary>
        public float Lifetime;
        public ParticleType Particle;
        public abstract Collider MakeCollider();
        public virtual Color PColor => Color.White;
        public MTexture Bloom = GFX.Game["util/bloomGradient"];

        /// <param name="damage">Amount of damage subtracted from the player's health (100 is a full bar).</param>
        public AttackObject(Vector2 position, float damage, float mass) : base(position)
        {
            Damage = damage;
            Mass = mass;
            // PColor is read in the base constructor, so overrides must not rely on fields set in
            // a subclass constructor body.
            Particle = new()
            {
                Color = PColor,
                Color2 = PColor * 0,
                DirectionRange = 360,
                SpeedMax = 10,
                LifeMax = 0.5f,
                FadeMode = ParticleType.FadeModes.Linear,
                ColorMode = ParticleType.ColorModes.Fade
            };
        }
        public override void Added(Scene scene)
        {
            base.Added(scene);
            // MakeCollider is called here, not in the constructor; its result is the collider the
            // PlayerCollider checks.
            Add(playerCollider = new(OnPlayer, MakeCollider()));
            Add(new Coroutine(Routine()));
        }
        public override void Awake(Scene scene)
        {
            base.Awake(scene);
            Player = Scene.Tracker.GetEntity<Player>();
        }
        public void OnPlayer(Player player)
        {
            // Health of exactly 0 does not kill here; HealthDisplay.Update kills the player at 0
            // or below on its next update.
            Session.PlayerHealth -= Damage;
            player.Speed += Mass * Speed;
            if(Session.PlayerHealth < 0)
            {
                player.Die(Speed, false, true);
            }
            else
            {
                OnHit();
            }

            // Any touch removes the object, fatal or not.
            RemoveSelf();
        }
        public override void Render()
        {
            base.Render();
            Bloom.DrawCentered(Center, Color.White * .3f, .1f);
        }
        public override void Update()
        {
            base.Update();
            MoveH(Speed.X * Engine.DeltaTime, OnCollideH);
            MoveV(Speed.Y * Engine.DeltaTime, OnCollideV);
            Lifetime += Engine.DeltaTime;
            // Two trail particles per frame, offset from the centre by a random shake vector.
            for (int i = 0; i < 2; i++)
            {
                SceneAs<Level>().ParticlesBG.Emit(Particle, Center + Calc.ShakeVector(Calc.Random));
            }
            //check if out of bounds
            if (this is not ATK_Wind_Gust.WindGust)
            {
                // Objects whose PlayerCollider has a null collider are never removed for leaving
                // the level; gusts skip this test and expire once Lifetime reaches 1.5 s.
                if (playerCollider != null && playerCollider.Collider != null)
                {
                    if (!SceneAs<Level>().Bounds.Contains((int)Center.X, (int)Center.Y))
                        Scene.Remove(this);
                }
            }
            else if (Lifetime >= 1.5f)
            {
                Scene.Remove(this);
            }
        }
        public void TweenPosition(Vector2 to, float rate)
        {
            // Sets Position directly, so unlike the boss version it passes through solids; it is
            // in no Tweens list, so only removing the object stops it.
            Add(new Coroutine(TweenPositionRoutine()));
            IEnumerator TweenPositionRoutine()
            {

                while (true)
                {
                    Position = Calc.Approach(Position, to, rate * Engine.DeltaTime);
                    if (Position == to) break;
                    yield return null;
                }
            }
        }
        public void TweenSpeed(Vector2 to, float rate)
        {
            // Not registered anywhere; several calls run side by side until each reaches its
            // target.
            Add(new Coroutine(TweenSpeedRoutine()));
            IEnumerator TweenSpeedRoutine()
            {
                while (true)
                {
                    Speed = Calc.Approach(Speed, to, rate * Engine.DeltaTime);
                    if (Speed == to) break;
                    yield return null;
                }
            }
        }
        public virtual void OnHit() { }
        public virtual void OnCollideH(CollisionData data) => OnCollide(data);
        public virtual void OnCollideV(CollisionData data) => OnCollide(data);
        public virtual void OnCollide(CollisionData data) { }
        /// <summary>
        /// Started as a coroutine in Added; the default finishes after one step.
        /// </summary>
        public virtual IEnumerator Routine() { yield return 0; }

        public override void Removed(Scene scene)
        {
            // Every removal, by contact, bounds, lifetime or DefeatRoutine, emits ten paired
            // bursts with the boss's static attack particles.
            for (int j = 0; j < 10; j++)
            {
                var pos = Calc.Range(Calc.Random, TopLeft, BottomRight);
                SceneAs<Level>().ParticlesBG.Emit(P_Attack, pos);
                SceneAs<Level>().ParticlesBG.Emit(P_AtkBloom, pos);
            }
            base.Removed(scene);
        }
    }
    //generic attack type
    // User entity - similar to Boss update. Just starts a coroutine
    public abstract class Attack : Monocle.Component
    {
        public TriggerBoss Parent;
        public Player Player;
        /// <summary>
        /// The coroutine running Routine on the parent; Update polls it to learn when the attack is
        /// over.
        /// </summary>
        private Coroutine wrapped;
        public Attack(TriggerBoss parent, Player player) : base(active: true, visible: true)
        {
            Parent = parent;
            Player = player;
        }
        public override void Added(Entity entity)
        {
            // Re-adding this Attack later runs this again with a fresh Routine enumerator. The
            // coroutine's first step runs on a later update, so a Play call inside Routine, like
            // ATK_TIRED's "tired", overrides the "attack" animation started below.
            Parent.Add(wrapped = new Coroutine(Routine(Parent, Player), true));
            if (this is not ATK_FOLLOW)
            {
                Parent.sprite.Play("attack");
                Parent.SpawnAttackParticles();
            }
        }
        /// <summary>
        /// The method containing the bulk of the attack. Each attack begins by constructing the effect and telegraph.
        /// Afterwards, the attack releases a bunch of particles around the boss, indicating the attack to the player. Finally,
        /// The actual attack happens.
        /// Please use the SpawnAttackParticles() method right before the attack is actually made to properly warn the player.
        /// </summary>
        public abstract IEnumerator Routine(TriggerBoss boss, Player self);
        public override void Update()
        {
            if (wrapped != null && wrapped.Finished)
            {
                // Removing itself is the signal AttackRoutine.Update waits for.
                Parent.Remove(this);
            }
        }
    }

    //the glue that binds the list of attacks together
    public abstract class AttackRoutine : Monocle.Component
    {
        public TriggerBoss Parent;
        public Player Player;
        public Queue<Attack> Attacks;
        /// <summary>
        /// The attack attached to the parent; it is out of the queue while running.
        /// </summary>
        Attack currentAttack;

        public AttackRoutine(TriggerBoss parent, Player player) : base(active: true, visible: true)
        {
            Parent = parent;
            Player = player;
            // Parent and Player are assigned first so ConstructRoutine can use them; it must
            // return at least one attack, since Dequeue on an empty Queue throws
            // InvalidOperationException.
            Attacks = ConstructRoutine();
            currentAttack = Attacks.Dequeue();
            Parent.Add(currentAttack);
        }

        /// <summary>
        /// Builds the queue of attacks that the boss cycles through, in order, during the fight.
        /// TLDR: ConstructRoutine() is the protocol for the boss to use during the fight.
        /// </summary>
        public abstract Queue<Attack> ConstructRoutine();

        public override void Added(Entity entity)
        {
            base.Added(entity);
        }

        public override void Update()
        {
            base.Update();

            // The queue loops: the finished attack goes to the back and the front one starts, so
            // A,B,C runs A,B,C,A,…; a single attack repeats forever.
            if (!Parent.Components.Contains(currentAttack))
            {
                // Tweens from the finished attack are cancelled so they cannot steer the boss
                // during the next one.
                foreach(Coroutine tween in Parent.Tweens)
                {
                    Parent.Remove(tween);
                }
                Parent.Tweens.RemoveAll((t) => true);
                Attacks.Enqueue(currentAttack);
                currentAttack = Attacks.Dequeue();
                Parent.Add(currentAttack);
                // The next attack's Routine runs on a later update and may set Vulnerable again,
                // as ATK_TIRED does.
                Parent.Vulnerable = false;
            }
        }
    }
}

public class HealthDisplay : Entity
{
    private static SantasGifts25ModuleSession Session => SantasGifts25Module.Session;

    /// <summary>
    /// Keyed by SpritePath; a boss whose SpritePath is not a key makes the constructor throw
    /// KeyNotFoundException.
    /// </summary>
    private static Dictionary<string, string> HealthIconPaths = new()
    { { "SWMG_fire","Orange"}, { "SWMG_frost", "Teal" }, { "SWMG_wind", "Green" }, { "SWMG_space", "Blue" } };
    TriggerBoss Boss;
    public MTexture icon;
    public MTexture healthBg;
    public MTexture healthFg;
    public MTexture healthBar;
    private SineWave sineWave;
    
    float oldHealth;
    public HealthDisplay(TriggerBoss boss, Player self) : base(Vector2.Zero)
    {
        Tag = (int)TagsExt.SubHUD;
        this.Boss = boss;
        icon = GFX.Gui[$"SSC2025/grog/HealthBar/BossIcon_{HealthIconPaths[Boss.SpritePath]}"];
        healthBg = GFX.Gui[$"SSC2025/grog/HealthBar/HealthBar_Back"];
        healthFg = GFX.Gui[$"SSC2025/grog/HealthBar/HealthBar_Front"];
        healthBar = GFX.Gui[$"SSC2025/grog/HealthBar/HealthBar_Bar"];
        Add(sineWave = new(.5f, 1));
    }
    public override void Awake(Scene scene)
    {
        base.Awake(scene);
        // Hidden until the first Update copies the boss's visibility.
        Visible = false;
    }
    public override void Update()
    {
        base.Update();
        Visible = Boss.Visible;
        oldHealth = Session.PlayerHealth;
        // This is where health of exactly 0 kills the player; AttackObject.OnPlayer only kills
        // below 0.
        if (Session.PlayerHealth <= 0) { 
            Scene.Tracker.GetEntity<Player>()?.Die(Vector2.Zero);
            return;
        }
    }
    public override void Render()
    {
        base.Render();
        healthBg.Draw(new Vector2(1420,0));
        float i = 64;
        // Tiles segments from x offset 64 while below (front width - 50) * health / 100, so full
        // health fills the span and any health that puts the limit at 64 or less draws none.
        while(i < (healthFg.Width - 50) * (Session.PlayerHealth / 100))
        {
            healthBar.Draw(new(1420 + i, 0));
            i += healthBar.Width;
        }
        healthFg.Draw(new Vector2(1420,0));

        var pos = new Vector2(1770 -icon.Width * .5f + 100, 1080 - icon.Height * .5f + 50 - 100);
        // Ten half-scale icons are laid right to left; icon j is lit when boss health is at least
        // j, so at health 7 the seven leftmost are lit and the three rightmost stay black.
        for (int j = 10; j > 0; j--)
        {
            icon.Draw(pos, Vector2.Zero, Color.Black, .5f);
            if(Boss.health >= j)
                icon.Draw(pos, Vector2.Zero, Color.White, .5f);
            // While the boss can be damaged, every icon gets a pulsing red overlay.
            if(Boss.CanDamage)
                icon.Draw(pos, Vector2.Zero, Color.Red * .5f * (sineWave.Value + .5f), .5f);
            pos.X -= icon.Width * .5f;
        }
    }
}
