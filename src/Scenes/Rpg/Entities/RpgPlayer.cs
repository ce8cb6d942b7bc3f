/*
 * Drives the player in a top-down roguelike scene: each frame it reads keyboard and mouse or
 * gamepad input, moves and faces the actor, eases a cursor-biased camera inside the room, and
 * fires mana-costing projectiles toward the cursor. Stats holds the live values next to Base
 * copies that ResetStats restores, and Update ticks the mana, attack, teleport and immunity timers
 * through UpdateAttacks. Awake must run before the first Update or Render, because it fetches the
 * Cursor that aiming, staff drawing and the camera read, and it starts the spawn coroutine that
 * adds the sprites and hitbox and clears Start. State changes asked for by ToggleCutsceneState or
 * ToggleIdleState wait on StateTimer and are applied in Update, where Cutscene stops all input
 * handling. Passive items are notified on firing, on the teleport button and on damage.
 */
using System;
using System.Collections;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.PlayerInventory;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Projectiles;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Monocle;
using MonoMod.Utils;
using Input = Celeste.Input;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities;

/// <summary>
/// Registers the type with the scene Tracker so Tracker lookups by type can find the player entity.
/// </summary>
[Tracked]
public class RpgPlayer : RoguelikeActor
{
    /// <summary>
    /// Drives both the animation choice and the axis and sign of the 48 px teleport step.
    /// </summary>
    public enum Direction
    {
        Up,
        Down,
        Left,
        Right
    }

    private enum PlayerStates
    {
        Idle,
        Walking,
        Cutscene,
        Talking
    }

    /// <summary>
    /// Each tunable has a live field and a Base twin; ResetStats copies every Base value into its
    /// live field but leaves the current Health and Mana untouched.
    /// </summary>
    public class Stats : RpgEntity
    {
        public float Damage = 4f;
        public float DamageMultiplier = 1f;
        public int MaxHealth = 4;
        public int Health = 4;
        public float SpeedMultiplier = 1f;
        
        public float ItemSpawnChance = 0.125f;
        
        /// <summary>
        /// Counted in 60 fps frames; TakeDamage divides by 60. BaseImmunityFrames is 24, so after
        /// ResetStats the window becomes 24 / 60 = 0.4 s.
        /// </summary>
        public float ImmunityFrames = 36f; // 0.6s
        /// <summary>
        /// In seconds, since TeleportCooldownTimer counts down by Engine.DeltaTime.
        /// </summary>
        public float TeleportCooldown = 4;

        public bool ShowMap;

        public int MaxMana = 12;
        public int Mana = 12;
        /// <summary>
        /// In 60 fps frames; RemoveMana and AddMana turn it into seconds, so 18 gives a 0.3 s base
        /// delay between regen ticks before the mana-level multiplier.
        /// </summary>
        public float ManaRegenFrames = 18f;
        public int BounceCount;
        
        /// <summary>
        /// In frames, since AttackCooldown drops by DeltaTime * 60; 12 frames is 0.2 s between
        /// shots.
        /// </summary>
        public int AttackRate = 12;
        

        public float ProjectileSpeed = 3f;
        public bool IsGreen;
        /// <summary>
        /// Handed straight to each LinearProjectile; the Base value starts unset, so ResetStats
        /// leaves this null unless an item sets the Base.
        /// </summary>
        public Func<LinearProjectile, Vector2> ProjectileMovement;
        public bool HasSilver;

        public float BaseDamage = 4f;
        public float BaseDamageMultiplier = 1f;
        public int BaseMaxHealth = 4;
        public int BaseMaxMana = 12;
        public float BaseManaRegenFrames = 18;
        public float BaseSpeedMultiplier = 1f;
        public float BaseItemSpawnChance = 0.125f;
        public float BaseImmunityFrames = 24f;
        public float BaseTeleportCooldown = 4f;
        public int BaseAttackRate = 12;
        public float BaseProjectileSpeed = 3f;

        public bool BaseIsGreen;
        public bool BaseShowMap;
        public int BaseBounceCount;
        public Func<LinearProjectile, Vector2> BaseProjectileMovement;
        public bool BaseHasSilver;

        /// <summary>
        /// Only the Base fields define the reset state, so a lasting upgrade has to change a Base
        /// field, or ResetStats will undo it.
        /// </summary>
        public void ResetStats()
        {
            Damage = BaseDamage;
            DamageMultiplier = BaseDamageMultiplier;
            MaxHealth = BaseMaxHealth;
            MaxMana = BaseMaxMana;
            ManaRegenFrames = BaseManaRegenFrames;
            SpeedMultiplier = BaseSpeedMultiplier;
            ItemSpawnChance = BaseItemSpawnChance;
            ImmunityFrames = BaseImmunityFrames;
            TeleportCooldown = BaseTeleportCooldown;
            ShowMap = BaseShowMap;
            AttackRate = BaseAttackRate;
            ProjectileSpeed = BaseProjectileSpeed;
            ProjectileMovement = BaseProjectileMovement;
            BounceCount = BaseBounceCount;
            IsGreen = BaseIsGreen;
            HasSilver = BaseHasSilver;
        }
    }
    
    public int MaxHealth => PlayerStats.MaxHealth;

    public int Health
    {
        get => PlayerStats.Health;
        set => PlayerStats.Health = value;
    }

    /// <summary>
    /// With a 1.5 multiplier this gives 1.75 * 1.5 = 2.625.
    /// </summary>
    public float Speed => 1.75f * PlayerStats.SpeedMultiplier;

    private PlayerStates State;
    public Stats PlayerStats;
    public bool CanInteract;
    public PassiveItem[] PassiveItems => Inventory.PassiveItems;
    public readonly Inventory Inventory;

    private float IFrames => PlayerStats.ImmunityFrames;
    public Direction FacingDirection = Direction.Down;

    /// <summary>
    /// These hold last frame's held directions so Update can tell a newly pressed direction from
    /// one still held.
    /// </summary>
    private bool prevRight; // Track the previous state of input
    private bool prevLeft;
    private bool prevUp;
    private bool prevDown;
    private Vector2 targetDirection;
    
    public readonly Sprite PlayerSprite;
    public readonly Sprite StaffSprite;
    /// <summary>
    /// True while the spawn animation is pending; Update skips all input until SpawnRoutine clears
    /// it.
    /// </summary>
    private bool Start;
    public int ShotTimer = 12;
    
    public Cursor Cursor;
    
    /// <summary>
    /// In seconds; while above zero, TakeDamage ignores hits.
    /// </summary>
    private float IFramesTimer;
    private readonly MTexture ShadowSprite;
    /// <summary>
    /// Stays false until SpawnRoutine runs, so the staff placement, shadow and hit outline are not
    /// drawn before the spawn beam.
    /// </summary>
    private bool ShouldRender;
    /// <summary>
    /// StateTimer counts down in seconds; once it goes below zero, Update copies PendingState into
    /// State on every frame until a later Toggle call sets it again.
    /// </summary>
    private float StateTimer;
    private PlayerStates PendingState;
    /// <summary>
    /// When true, Update skips UpdateCamera, so other code can move the camera without it being
    /// eased back.
    /// </summary>
    public bool CameraMoving;
    private bool TakingKnockback;
    /// <summary>
    /// When true, Render turns the player sprite a quarter turn.
    /// </summary>
    public bool GlitchedState;
    private float TeleportCooldownTimer;
    public float ManaRegenTimer;
    private float AttackCooldown;
    
    private bool CanUseTeleport => TeleportCooldownTimer <= 0;
    /// <summary>
    /// Runs from 1 just after a teleport down to 0; with a 4 s cooldown and 3 s left it reads 0.75.
    /// It can dip just below 0 because the timer is not clamped.
    /// </summary>
    public float TeleportCooldownProgress => TeleportCooldownTimer / PlayerStats.TeleportCooldown;

    /// <summary>
    /// Direction is set per teleport in TeleportRoutine before each emit.
    /// </summary>
    private readonly ParticleType BlinkParticles = new()
    {
        SpeedMax = 15,
        SpeedMin = 12,
        FadeMode = ParticleType.FadeModes.Linear,
        ColorMode = ParticleType.ColorModes.Blink,
        Friction = 0,
        Color = Color.White,
        LifeMax = 0.75f,
        LifeMin = 0.4f,
    };

    private bool HasMana => PlayerStats.Mana > 0;
    /// <summary>
    /// Edge flag so the ready sound plays once when the teleport cooldown runs out. Awake starts
    /// the timer full, so the first cooldown also ends with the sound.
    /// </summary>
    private bool WasOnTeleportCooldown = true;

    private float AttackRate => PlayerStats.AttackRate;
    private bool CanAttack => AttackCooldown <= 0;

    /// <summary>
    /// Direction is set to the hit direction in TakeDamage before the burst is emitted.
    /// </summary>
    private readonly ParticleType DeadParticles = new ParticleType
    {
        SpeedMax = 40,
        SpeedMin = 12,
        DirectionRange = MathHelper.PiOver4,
        FadeMode = ParticleType.FadeModes.Linear,
        ColorMode = ParticleType.ColorModes.Blink,
        Friction = 0,
        Color = "ffe577".HexToColor(),
        Color2 = "ffeec2".HexToColor(),
        LifeMax = 1.25f,
        LifeMin = 0.75f,
    };
    
    public Vector2 MovementLastFrame;
    /// <summary>
    /// Last firing direction from Attack; GetProjectileHitParticles reads it to throw hit sparks
    /// back along the shot.
    /// </summary>
    private Vector2 AdjustedAngle = Vector2.Zero;

    /// <summary>
    /// The position argument is ignored, because Position is then set to (152, 84). The sprites are
    /// built here but only added as components by SpawnRoutine.
    /// </summary>
    public RpgPlayer(Vector2 position, bool start) : base(position)
    {
        Depth = 0;
        Start = start;
        Position = new Vector2(152, 84);

        PlayerSprite = new Sprite(GFX.Game, "rpg/characters/player/");
        PlayerSprite.AddLoop("idleup", "idleup", 0.16f);
        PlayerSprite.AddLoop("idledown", "idledown", 0.16f);
        PlayerSprite.AddLoop("idlehorizontal", "idlehorizontal", 0.16f);
        PlayerSprite.AddLoop("idlehorizontall", "idlehorizontall", 0.16f);
        PlayerSprite.AddLoop("walkup", "walkup", 0.16f);
        PlayerSprite.AddLoop("walkdown", "walkdown", 0.16f);
        PlayerSprite.AddLoop("walkhorizontal", "walkhorizontal", 0.16f);
        PlayerSprite.AddLoop("walkhorizontall", "walkhorizontall", 0.16f);

        StaffSprite = new Sprite(GFX.Game, "rpg/objects/staff/");
        StaffSprite.AddLoop("idle", "staff", 0.16f);
        // Plays once when a shot is fired, then falls back to the idle loop.
        StaffSprite.Add("pulse", "pulse", 0.04f, "idle");
        
        ShadowSprite = GFX.Game["rpg/characters/player/shadow"];

        State = PlayerStates.Idle;
        PlayerSprite.Play("idledown");
        StaffSprite.Play("idle");
        PlayerStats = new Stats();
        // Inventory receives this instance, so PlayerStats is created first.
        Inventory = new Inventory(this);
        
        Add(new MirrorReflection());
    }
    
    /// <summary>
    /// Vector from the player's center to the cursor; it relies on Cursor, which is only set in
    /// Awake.
    /// </summary>
    private Vector2 Angle => Cursor.TrueCenter - Center;
    /// <summary>
    /// Width in pixels of the spawn beam drawn by Render; 0 means no beam.
    /// </summary>
    private float currentWidth;

    public override void Awake(Scene scene)
    {
        base.Awake(scene);
        // Placing the camera at once avoids the UpdateCamera lerp sweeping in from the scene's
        // previous camera position.
        SnapCameraToPlayer(Scene.Camera);
        Cursor = Tracker.GetEntity<Cursor>();
        Scene.Add(new PlayerHud(Vector2.Zero));
        Scene.Add(new HDPlayerHud(Vector2.Zero));
        Scene.Add(new MapMenu(Vector2.Zero));
        Add(new Coroutine(SpawnRoutine()));

        // The teleport starts on a full cooldown, so it can't be used right after spawning.
        TeleportCooldownTimer = PlayerStats.TeleportCooldown;
    }
    
    /// <summary>
    /// Waits 1 s, adds the sprites, grows the beam from 0 to 21 px over 0.1 s and shrinks it back
    /// over 0.4 s. Only then does it give the player a hitbox and clear Start, so input is locked
    /// for the whole sequence.
    /// </summary>
    private IEnumerator SpawnRoutine()
    {
        yield return 1f;
        
        var beamDuration = 0.1f;
        var beamWidth = 21;
        
        Add(PlayerSprite);
        Add(StaffSprite);
        
        for (float t = 0; t < beamDuration; t += Engine.DeltaTime)
        {
            ShouldRender = true;
            float p = t / beamDuration;
            currentWidth = beamWidth * p;
            yield return null;
        }
        
        beamDuration = 0.4f;
        for (float t = 0; t < beamDuration; t += Engine.DeltaTime)
        {
            ShouldRender = true;
            float p = t / beamDuration;
            currentWidth = beamWidth * (1-p);
            yield return null;
        }
        
        currentWidth = 0f;
        // Covers x 2 to 14 and y 9 to 17 relative to Position.
        Collider = new Hitbox(12, 8, 2, 9);
        Start = false;
    }

    private float SpriteMovementTimer;
    const float CycleMovementLength = 3f;

    /// <summary>
    /// The beam is drawn even before ShouldRender is set; the staff is posed here and drawn by
    /// base.Render along with the other components.
    /// </summary>
    public override void Render()
    {
        if (currentWidth > 0)
        {
            // Centred on x = 160, half of the 320 px screen width used by LockToScreen.
            Draw.Rect(new(160 - currentWidth/2, 0), currentWidth, 100, Color.White);
        }
        PlayerSprite.Color = PlayerStats.IsGreen ? Color.Green : Color.White;
        if (ShouldRender)
        {
            PlayerSprite.Rotation = this.GlitchedState ? MathF.PI/2 : 0;
            // Puts the staff 8 px from the point (8, 8) toward the cursor; with the cursor
            // straight right it sits at (16, 8).
            var angleOffset = Calc.SafeNormalize(Angle) * 8; 
            angleOffset.X += 8;
            angleOffset.Y += 8;
            var angleToCursor = Calc.Angle(Angle);
            // Rotating past a quarter turn would draw the staff upside down, so flipping Y when
            // the cursor is to the left keeps it upright.
            var flip = Angle.X < 0 ? new(1, -1) : Vector2.One;
            var origin = new Vector2(4, 4);
            StaffSprite.Position = angleOffset;
            StaffSprite.Rotation = angleToCursor;
            StaffSprite.Scale = flip;
            StaffSprite.Origin = origin;
            
            ShadowSprite.Draw(Position + new Vector2(2, 11));
            // Hit outline: the sprite is drawn four times, one pixel off in each axis direction,
            // through the white shader, and then once normally on top.
            if (TakingKnockback)
            {
                Effect effect = SantasGifts25GFX.WhiteEffect;
                effect?.Parameters["Dimensions"]?.SetValue(new Vector2(RpgBuffers.Gameplay.Width, RpgBuffers.Gameplay.Height));
                var spriteBatch = Draw.SpriteBatch;

                var origPos = PlayerSprite.Position;
                spriteBatch.End();
                // The shader is bound when the batch begins, so the batch has to be ended and
                // begun again to switch it in.
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, effect, Scene.Camera.Matrix);
                PlayerSprite.Position = origPos + new Vector2(-1, 0);
                PlayerSprite.Render();
                PlayerSprite.Position = origPos + new Vector2(0, -1);
                PlayerSprite.Render();
                PlayerSprite.Position = origPos + new Vector2(1, 0);
                PlayerSprite.Render();
                PlayerSprite.Position = origPos + new Vector2(0, 1);
                PlayerSprite.Render();
                spriteBatch.End();
                // Begins the batch again without the effect so that later draws in this pass look
                // normal.
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, null, Scene.Camera.Matrix);
                PlayerSprite.Position = origPos;
                PlayerSprite.Render();
            }
        }
        base.Render();
    }
    
    /// <summary>
    /// This checks a held button, not a press, so holding it fires again each time AttackCooldown
    /// runs out.
    /// </summary>
    public static bool AttackButtonCheck()
    {
        return MInput.Mouse.CheckLeftButton || MInput.ControllerHasFocus && MInput.GamePads[Input.Gamepad].RightTriggerCheck(0.3f);
    }
    
    /// <summary>
    /// Mouse and keyboard are checked first; gamepad inputs count only while the controller has
    /// focus. The left trigger is a held check, so while it is held the teleport fires as soon as
    /// the cooldown allows.
    /// </summary>
    public static bool TeleportCheck()
    {
        if (MInput.Mouse.PressedRightButton || MInput.Keyboard.Pressed(Keys.Space)) return true;
        if (!MInput.ControllerHasFocus) return false;
        var pad = MInput.GamePads[Input.Gamepad];
        return pad.LeftTriggerCheck(0.3f) || pad.Pressed(Buttons.B) || pad.Pressed(Buttons.LeftStick);
    }
    
    public static bool ExplosionCheck()
    { 
        if (MInput.Keyboard.Pressed(Keys.V)) return true;
        if (!MInput.ControllerHasFocus) return false;
        var pad = MInput.GamePads[Input.Gamepad];
        return pad.Pressed(Buttons.Y);
    }
    
    public static bool GrabItemCheck()
    { 
        if (MInput.Keyboard.Pressed(Keys.F)) return true;
        if (!MInput.ControllerHasFocus) return false;
        var pad = MInput.GamePads[Input.Gamepad];
        return pad.Pressed(Buttons.A);
    }
    
    /// <summary>
    /// Order matters: timers and the pending state are handled before the Start and cutscene early
    /// return, so delayed state changes and the camera still work while input is locked.
    /// </summary>
    public override void Update()
    {
        base.Update();

        // This runs before the Start and cutscene checks, so it works at any time and costs no
        // mana.
        if (ExplosionCheck())
        {
            Scene.Add(new Explosion(Center));
        }
        
        SpriteMovementTimer += Engine.DeltaTime;
        // A sine bob with a 3 s period moves the sprite between Y = -3 and Y = -1.
        float offset = (float)Math.Sin((2f * (float)Math.PI * SpriteMovementTimer) / CycleMovementLength);
        PlayerSprite.Position.Y = offset - 2f;

        if (!CameraMoving)
            UpdateCamera();

        if (IFramesTimer > 0) 
            IFramesTimer -= Engine.DeltaTime;
        if (StateTimer > 0) 
            StateTimer -= Engine.DeltaTime;
        // With the default 0.01 s delay at 60 fps the timer reaches about -0.0067 on the first
        // frame and the pending state takes effect.
        if (StateTimer < 0)
            State = PendingState;

        // A pending Idle is replaced below by Walking or Idle from input, while Cutscene holds
        // here until ToggleIdleState.
        if (Start || State == PlayerStates.Cutscene) return;

        var speed = Player.Speed;
        Vector2 movement = Vector2.Zero;
        var moveLeft = false;
        var moveRight = false;
        var moveUp = false;
        var moveDown = false;

        bool isMoving;
        if (MInput.ControllerHasFocus)
        {
            var aim = Input.Aim.Value;
            movement += aim * speed;
            
            if (movement != Vector2.Zero)
            {
                // Screen Y points down, so negative angles mean up. The sector edges are
                // inclusive, so an exact diagonal such as aim (0.7, -0.7), at angle -π/4, sets
                // both moveRight and moveUp.
                float angle = Calc.Angle(Calc.SafeNormalize(aim));
                moveRight = angle is <= MathHelper.PiOver4 and >= -MathHelper.PiOver4;
                moveLeft = angle is <= -3*MathHelper.PiOver4 or >= 3*MathHelper.PiOver4;
                moveUp = angle is >= -3*MathHelper.PiOver4 and <= -MathHelper.PiOver4;
                moveDown = angle is >= MathHelper.PiOver4 and <= 3*MathHelper.PiOver4;
            }
        }
        else
        {
            // Opposite keys cancel to zero movement but leave both flags set, which isMoving then
            // reports as standing still.
            moveUp = MInput.Keyboard.Check(Keys.W);
            moveDown = MInput.Keyboard.Check(Keys.S);
            moveLeft = MInput.Keyboard.Check(Keys.A);
            moveRight = MInput.Keyboard.Check(Keys.D);
            if (moveRight) movement.X += speed;
            if (moveLeft) movement.X -= speed;
            if (moveUp) movement.Y -= speed;
            if (moveDown) movement.Y += speed;
        }
                         
        isMoving = movement != Vector2.Zero;
        
        // Change facing only on the first input of a new direction
        if (moveRight && !prevRight)
        {
            FacingDirection = Direction.Right;
        }
        else if (moveLeft && !prevLeft)
        {
            FacingDirection = Direction.Left;
        }
        else if (moveUp && !prevUp)
        {
            FacingDirection = Direction.Up;
        }
        else if (moveDown && !prevDown)
        {
            FacingDirection = Direction.Down;
        }

        // Keeps the current facing while its direction is still held. Holding right and then
        // adding up keeps Right; letting go of right while up is held makes shouldSwitch false.
        bool shouldSwitch = false;
        switch (FacingDirection)
        {
            case Direction.Right:
                shouldSwitch = moveRight;
                break;
            case Direction.Left:
                shouldSwitch = moveLeft;
                break;
            case Direction.Up:
                shouldSwitch = moveUp;
                break;
            case Direction.Down:
                shouldSwitch = moveDown;
                break;
        }

        // If the facing direction is no longer held, it falls to the first held direction in the
        // order right, left, up, down.
        if (!shouldSwitch && isMoving)
        {
            if (moveRight) 
            {
                FacingDirection = Direction.Right;
            }
            else if (moveLeft) 
            {
                FacingDirection = Direction.Left;
            }
            else if (moveUp) 
            {
                FacingDirection = Direction.Up;
            }
            else if (moveDown) 
            {
                FacingDirection = Direction.Down;
            }
        }
        // Update states

        prevRight = moveRight;
        prevLeft = moveLeft;
        prevUp = moveUp;
        prevDown = moveDown;
        
        // Input decides between Walking and Idle every frame, which also overwrites an Idle that
        // came from PendingState.
        var stateToBe = isMoving ? PlayerStates.Walking : PlayerStates.Idle;
        var stateChanged = State != stateToBe;
        State = stateToBe;
        
        // Handle animations based on state
        if (stateChanged || isMoving)
        {
            HandleAnimationStates();
        }
        
        // Move the player
        if (!Scene.Transitioning)
        {
            MoveH(movement.X);
            MoveV(movement.Y);
        }

        MovementLastFrame = movement;
        UpdateAttacks();
    }

    /// <summary>
    /// Ticks mana regen, the attack and teleport cooldowns, and the inventory, then handles the
    /// fire and teleport buttons in that order.
    /// </summary>
    private void UpdateAttacks()
    {
        // AddMana resets ManaRegenTimer on every call, so this fires once per regen delay and not
        // on every frame.
        if (ManaRegenTimer <= 0)
        {
            AddMana(1);
        }
        
        if (AttackCooldown > 0)
        {
            // Counts down in frames: DeltaTime * 60 is 1 per frame at 60 fps.
            AttackCooldown -= Engine.DeltaTime * 60;
        }
        if (TeleportCooldownTimer > 0)
        {
            TeleportCooldownTimer -= Engine.DeltaTime;
            WasOnTeleportCooldown = false;
        }
        else if (!WasOnTeleportCooldown)
        {
            WasOnTeleportCooldown = true;
            Audio.Play(SFX.game_gen_seed_pulse, "count", 3.45f);
        }
        
        if (ManaRegenTimer > 0)
        {
            ManaRegenTimer -= Engine.DeltaTime;
        }

        Inventory.Update();

        // Aim is taken from the player's center toward the cursor; Attack works out its own aim
        // again from the spawn point.
        var direction = Calc.SafeNormalize(Angle);
        if (AttackButtonCheck() && CanAttack)
        {
            if (HasMana)
            {
                // Items see each shot before the main projectile spawns; TryAttack can't fail here
                // because CanAttack was just checked.
                foreach (var item in PassiveItems)
                {
                    item?.OnWeaponFire(direction);
                }
                TryAttack(direction);
                float maxMana = PlayerStats.MaxMana;
                float mana = PlayerStats.Mana;
                // Worked out before RemoveMana, so full mana (12 of 12) gives pitch 1.0 and 6 of
                // 12 gives 0.75.
                float p = mana / maxMana;
                float newPitch = 0.5f + 0.5f * p;
                Audio.Play("event:/snowy_ssc4/sfx/magicattack", "manapercent", newPitch);
                Audio.Play("event:/char/badeline/handhold");
                StaffSprite.Play("pulse");
                RemoveMana(1);
            }
            else
            {
                // Setting the attack cooldown spaces out the empty-mana shake and stops it
                // repeating on every frame while the button is held.
                Scene.ShakeMana();
                AttackCooldown = AttackRate;
            }
        }

        if (TeleportCheck())
        {
            // Items are told about the button press even when the teleport is on cooldown or there
            // is too little mana.
            foreach (var item in PassiveItems)
            {
                item?.OnRightClick();
            }
            if (!CanUseTeleport)
            {
                // This ends UpdateAttacks early; it is the last step, so nothing else is skipped.
                return;
            }
            // A teleport costs 2 mana, so the mana check in RemoveMana can't drive mana below zero
            // on this path.
            if (PlayerStats.Mana >= 2)
            {
                RemoveMana(2);
                TeleportCooldownTimer = PlayerStats.TeleportCooldown;
                Add(new Coroutine(TeleportRoutine()));
            }
            else
            {
                Scene.ShakeMana();
                // Blocks attacks for one attack interval too, matching the failed-shot feedback.
                AttackCooldown = AttackRate;
            }
        }
    }

    /// <summary>
    /// Returns false and spawns nothing while on cooldown; with changeCooldown false an extra shot
    /// leaves the cooldown untouched.
    /// </summary>
    public bool TryAttack(Vector2 direction, bool changeCooldown = true, Func<Sprite> getSprite = null, string getColor = "ff965f", bool oppositeDirection = false, bool trueDirection = false)
    {
        if (!CanAttack) 
            return false;
        Attack(direction, getSprite, getColor, oppositeDirection, trueDirection);
        if (changeCooldown) 
            AttackCooldown = AttackRate;
        return true;
    }
    
    /// <summary>
    /// The spawn point is 6 px along direction from Position, shifted by (8, 8); the aim is then
    /// taken from that point to the cursor unless trueDirection keeps the given vector, and
    /// oppositeDirection reverses whichever is chosen.
    /// </summary>
    private void Attack(Vector2 direction, Func<Sprite> getSprite = null, string getColor = "ff965f", bool oppositeDirection = false, bool trueDirection = false)
    {
        var pos = Position + direction * 6;
        getSprite ??= GetProjectileSprite;

        pos.X += 8;
        pos.Y += 8;
        var angle = trueDirection ? direction : Calc.SafeNormalize(Cursor.TruePosition - pos);
        if (oppositeDirection)
        {
            angle = -angle;
        }

        AdjustedAngle = angle;

        // The cast truncates: 4 * 1.5 = 6, while 4 * 1.3 = 5.2 becomes 5.
        var damage = (int)(PlayerStats.Damage * PlayerStats.DamageMultiplier);
        var p = new LinearProjectile(pos, angle, PlayerStats.ProjectileSpeed, damage, true, getSprite, GetProjectileHitParticles, getColor.HexToColor(), PlayerStats.ProjectileMovement)
        {
            BounceCount = PlayerStats.BounceCount
        };
        p.Center = pos;
        Scene.Add(p);
    }
    
    /// <summary>
    /// Subtracts only when mana is above zero, then restarts the regen delay using the new mana
    /// fraction.
    /// </summary>
    private void RemoveMana(int amount)
    {
        if (PlayerStats.Mana > 0)
            PlayerStats.Mana -= amount;
        float manaDelayMultiplier = 1f;
        float manaPercent = (float)PlayerStats.Mana / (float)PlayerStats.MaxMana; 
        // Below 25 % the delay is 1.5x and above 50 % it is 0.75x. With 12 max mana, 2 left gives
        // 18 / 60 * 1.5 = 0.45 s, and 8 left gives 0.225 s.
        manaDelayMultiplier = manaPercent switch
        {
            < 0.25f => 1.5f,
            > 0.5f => 0.75f,
            _ => manaDelayMultiplier
        };
        ManaRegenTimer = (PlayerStats.ManaRegenFrames / 60f) * manaDelayMultiplier;
    }
    
    /// <summary>
    /// Adds only when below MaxMana, yet it always restarts the delay, so at full mana the timer
    /// keeps cycling without adding anything.
    /// </summary>
    private void AddMana(int amount)
    {
        if (PlayerStats.Mana < PlayerStats.MaxMana)
            PlayerStats.Mana += amount;
        float manaDelayMultiplier = 1f;
        float manaPercent = (float)PlayerStats.Mana / (float)PlayerStats.MaxMana; 
        manaDelayMultiplier = manaPercent switch
        {
            < 0.25f => 1.5f,
            > 0.5f => 0.75f,
            _ => manaDelayMultiplier
        };
        ManaRegenTimer = (PlayerStats.ManaRegenFrames / 60f) * manaDelayMultiplier;
    }


    /// <summary>
    /// Hits are ignored while IFramesTimer is above zero; a hit sets it to ImmunityFrames / 60, for
    /// example 36 / 60 = 0.6 s.
    /// </summary>
    public void TakeDamage(int amount, Vector2 directionHitFrom, float knockbackStrength = 40f)
    {
        if (IFramesTimer > 0)
            return;
        Health -= amount;
        IFramesTimer = IFrames / 60;
        Scene.HitsTaken++;
        
        // for particles
        float direction = directionHitFrom.Angle();
        DeadParticles.Direction = direction;
        // Briefly freezes the game for 0.05 s as hit feedback.
        Celeste.Freeze(0.05f);
        Scene.Shake();
        Audio.Play("event:/snowy_ssc4/sfx/playerhit");
        Add(new Coroutine(KnockbackRoutine(directionHitFrom, knockbackStrength)));
        ParticlesBG.Emit(DeadParticles, 12, Center, Vector2.Zero);
        foreach (var item in PassiveItems)
        {
            item?.OnPlayerDamaged(amount);
        }
        
        // On death every component is turned off, which includes running coroutines such as the
        // knockback. Clearing the collider drops the hitbox, and the cutscene state then blocks
        // input.
        if (Health <= 0)
        {
            ParticlesBG.Emit(DeadParticles, 12, Center, Vector2.Zero);
            Cursor.Add(new Coroutine(Cursor.DeadRoutine()));
            Visible = false;
            foreach (var component  in Components)
            {
                component.Visible = false;
                component.Active = false;
            }
            Collider = null;
            ToggleCutsceneState();
        }
    }

    /// <summary>
    /// Speed falls linearly from full to zero over 0.2 s, so a strength of 40 moves the player
    /// about 40 * 0.2 / 2 = 4 px in total. TakingKnockback drives the white outline in Render.
    /// </summary>
    private IEnumerator KnockbackRoutine(Vector2 knockbackDirection, float knockbackStrength = 40f)
    {
        const float knockbackDuration = 0.2f;
        TakingKnockback = true;
        Vector2 knockbackVelocity = Calc.SafeNormalize(knockbackDirection) * knockbackStrength;

        for (float t = 0; t < knockbackDuration; t += Engine.DeltaTime)
        {
            var percent = 1f - t / knockbackDuration;
            var motion = knockbackVelocity * percent * Engine.DeltaTime;
            MoveH(motion.X);
            MoveV(motion.Y);
            yield return null;
        }
        TakingKnockback = false;
    }

    /// <summary>
    /// Projectiles are cleared both before and after the 2 s pause, which catches any spawned
    /// during it.
    /// </summary>
    public IEnumerator WinRoutine()
    {
        foreach (var entity in Tracker.GetEntities<Projectile>())
        {
            var p = entity as Projectile;
            p?.Add(new Coroutine(p.Die()));
        }
        yield return 2f;
        foreach (var entity in Tracker.GetEntities<Projectile>())
        {
            var p = entity as Projectile;
            p?.Add(new Coroutine(p.Die()));
        }

        var roomPosition = new Vector2(CurrentRoomData.X, CurrentRoomData.Y);
        // Over 3 s a confetti burst with a sound plays every 0.1 s, about 30 in all, at random
        // points within 320 x 192 of the room origin.
        for (float i = 0; i < 3; i += Engine.DeltaTime)
        {
            var random = new Vector2(Calc.Random.Next(0, 320), Calc.Random.Next(0, 192));
            if (Scene.OnInterval(1.0f / 10.0f))
            {
                Audio.Play("event:/game/07_summit/checkpoint_confetti");
                Scene.Add(new SummitCheckpoint.ConfettiRenderer(roomPosition + random));
            }
            yield return null;
        }
        // Locks input and shows the end menu.
        ToggleCutsceneState();
        Scene.Add(new EndMenu(new Vector2(0, -1080), true));
        Audio.Play(SFX.ui_game_memorial_text_in);
        yield return null;
    }
    
    /// <summary>
    /// Cutscene and Talking play nothing, so the sprite keeps its last animation.
    /// </summary>
    private void HandleAnimationStates()
    {
        switch (State)
        {
            case PlayerStates.Idle:
                PlayIdleAnimation();
                break;
            case PlayerStates.Walking:
                PlayWalkingAnimation();
                break;
        }
    }

    /// <summary>
    /// Maps FacingDirection to one of the loops registered in the constructor.
    /// </summary>
    private void PlayWalkingAnimation()
    {
        switch (FacingDirection)
        { 
            case Direction.Up: 
                PlayerSprite.Play("idleup");
                break;
            case Direction.Down: 
                PlayerSprite.Play("idledown");
                break;
            case Direction.Left: 
                PlayerSprite.Play("idlehorizontall"); 
                break;
            case Direction.Right: 
                PlayerSprite.Play("idlehorizontal");
                break;
        }
    }
    
    /// <summary>
    /// Same direction-to-loop mapping as PlayWalkingAnimation.
    /// </summary>
    private void PlayIdleAnimation()
    { 
        switch (FacingDirection)
        {
            case Direction.Up: 
                PlayerSprite.Play("idleup");
                break;
            case Direction.Down: 
                PlayerSprite.Play("idledown");
                break;
            case Direction.Left: 
                PlayerSprite.Play("idlehorizontall"); 
                break;
            case Direction.Right: 
                PlayerSprite.Play("idlehorizontal");
                break;
        }
    }
    
    /// <summary>
    /// Aims at the player's center pushed toward the cursor, then eases there and clamps to the
    /// room.
    /// </summary>
    private void UpdateCamera()
    {
        var camera = Scene.Camera;

        Vector2 center = new Vector2(camera.Viewport.Width / 2f, camera.Viewport.Height / 2f);
        
        Vector2 tilePos = Position + new Vector2(8, 8);

        // Past a 16 px dead zone, X adds 0.3 per pixel, capped at ±48. Y starts counting from 12
        // px, adds 0.6 per pixel and is capped at ±64. An offset of (116, 76) gives a bias of (30,
        // 38.4).
        var playerOffsetFromMouse = Cursor.Position - center;
        var bias = Vector2.Zero;

        if (Math.Abs(playerOffsetFromMouse.X) > 16f)
        {
            var direction = Math.Sign(playerOffsetFromMouse.X);
            var distance = Math.Abs(playerOffsetFromMouse.X) - 16;
            bias.X = distance * direction * 0.3f;
            bias.X = Math.Clamp(bias.X, -48, 48);
        }
        if (Math.Abs(playerOffsetFromMouse.Y) > 16f)
        {
            var direction = Math.Sign(playerOffsetFromMouse.Y);
            var distance = Math.Abs(playerOffsetFromMouse.Y) - 12;
            bias.Y = distance * direction * 0.6f;
            bias.Y = Math.Clamp(bias.Y, -64, 64);
        }
        
        // Focus point between player and cursor
        Vector2 focus = tilePos + bias;

        // Calculate target position and clamp
        Vector2 target = focus - center;

        // At 60 fps the camera covers about 8 / 60 ≈ 13 % of the remaining distance each frame.
        camera.Position = Vector2.Lerp(camera.Position, target, 8 * Engine.DeltaTime);
        camera.Position = LockToScreen(camera.Position);
    }
    
    /// <summary>
    /// Keeps the 320 x 180 view inside the room's solids layer of 16 px cells; a room 40 cells wide
    /// lets X range from the room's X to that value plus 640 - 320 = 320.
    /// </summary>
    private Vector2 LockToScreen(Vector2 cameraPos)
    {
        var min = 0 + CurrentRoomData.X;
        var minY = 0 + CurrentRoomData.Y;
        var xMax = CurrentRoomData.TileLayerData["solids"].CellsX * 16 - 320 + CurrentRoomData.X;
        var yMax = CurrentRoomData.TileLayerData["solids"].CellsY * 16 - 180 + CurrentRoomData.Y;

        return Calc.Clamp(cameraPos, min, minY, xMax, yMax);
    }
    
    /// <summary>
    /// Places the camera at once with no easing or room clamp.
    /// </summary>
    public void SnapCameraToPlayer(Camera camera)
    {
        camera.Position = Center - new Vector2(camera.Viewport.Width / 2f, camera.Viewport.Height / 2f);
    }

    /// <summary>
    /// Despite the name this doesn't toggle; it schedules Cutscene to take effect once StateTimer
    /// drops below zero in Update.
    /// </summary>
    public void ToggleCutsceneState(float delay = 0.01f)
    {
        StateTimer = delay;
        PendingState = PlayerStates.Cutscene;
    }
    
    /// <summary>
    /// Schedules Idle; Update replaces it with Walking or Idle from input on the same frame it
    /// applies.
    /// </summary>
    public void ToggleIdleState(float delay = 0.01f)
    {
        StateTimer = delay;
        PendingState = PlayerStates.Idle;
    }
    
    
    /// <summary>
    /// Hides the player for 0.1 s with a particle puff aimed in the facing direction, then steps 48
    /// px that way and adds brief immunity.
    /// </summary>
    private IEnumerator TeleportRoutine()
    {
        Visible = false;
        Audio.Play(SFX.game_gen_seed_poof);
        float motionX = 0;
        float motionY = 0;
        float direction = 0;
        switch (FacingDirection)
        {
            case Direction.Left:
                motionX = -48;
                direction = MathHelper.Pi;
                break;
            case Direction.Right:
                motionX = 48;
                direction = 0;
                break;
            case Direction.Up:
                motionY = -48;
                // With screen Y pointing down, 3π/2 points the particles up.
                direction = 3 * MathHelper.PiOver2;
                break;
            case Direction.Down:
                motionY = 48;
                direction = MathHelper.PiOver2;
                break;
        }
        BlinkParticles.Direction = direction;
        Particles.Emit(BlinkParticles, 6, Center, Vector2.One * 8f);
        yield return 0.1f;
        MoveH(motionX);
        MoveV(motionY);
        Visible = true;
        AddTeleportIFrames();
    }

    /// <summary>
    /// Adds 0.2 s to IFramesTimer on the object reached through Player, on top of any time already
    /// left.
    /// </summary>
    private void AddTeleportIFrames()
    {
        this.Player.IFramesTimer += 0.2f;
    }
    
    /// <summary>
    /// Locks input while the dialog runs, then schedules the return to Idle.
    /// </summary>
    public IEnumerator ControlsEnumerator()
    {
        ToggleCutsceneState();
        yield return Textbox.Say("ssc2025_bunnerfly_test");
        ToggleIdleState();
    }
    
    /// <summary>
    /// Starts the glitch at 0.75 and lowers it by 4 per real second, so it reaches zero in about
    /// 0.19 s. RawDeltaTime keeps the fade running through freezes.
    /// </summary>
    public IEnumerator GlitchRoutine()
    {
        Scene.SetGlitch(0.75f);
        while (GlitchDotCsButTalveLinDoesntHaveAForcefulCrashForUsingItInANonLevelScene.Value > 0.0f)
        {
            Scene.SetGlitch(Calc.Approach(GlitchDotCsButTalveLinDoesntHaveAForcefulCrashForUsingItInANonLevelScene.Value, 0.0f, Engine.RawDeltaTime * 4f));
            yield return null;
        }
    }
    
    /// <summary>
    /// A fresh sprite is built on each call, so every projectile gets its own.
    /// </summary>
    private Sprite GetProjectileSprite()
    {
        var sprite = new Sprite(GFX.Game, $"rpg/projectiles/orb/safe/");
        sprite.AddLoop("idle", "orb", 0.32f);
        sprite.Play("idle");
        return sprite; 
    }

    /// <summary>
    /// Sparks fly back along the last shot, opposite AdjustedAngle, with a spread of π/2, and pick
    /// one of two colors at random.
    /// </summary>
    private ParticleType GetProjectileHitParticles()
    {
        return new ParticleType
        {
            Color = "ff965f".HexToColor(),
            Color2 = "ffe091".HexToColor(),
            ColorMode = ParticleType.ColorModes.Choose,
            Direction = AdjustedAngle.Angle() + MathF.PI,
            DirectionRange = MathHelper.PiOver2,
            FadeMode = ParticleType.FadeModes.Linear,
            SpeedMin = 60f,
            SpeedMax = 80f,
            LifeMax = 0.25f,
            LifeMin = 0.1f
        };
    }
    public bool IsCutsceneState() => State == PlayerStates.Cutscene;
}
