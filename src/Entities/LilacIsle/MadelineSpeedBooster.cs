/*
 * Adds a run-to-charge speed boost and a stored, aimed super-dash state to the player through
 * Everest hooks and IL patches. CodeHook installs the hooks once and CodeUnhook removes them. When
 * the player registers its states, one instance is created per player, registered as a custom
 * state with update, coroutine, begin and end callbacks, and attached as a component. Each frame,
 * Update moves that instance through None, Boosting and Stored: running far enough on the ground
 * boosts, ducking or a ground crouch dash while boosting stores, and a neutral jump while stored
 * enters the custom state. The static hooks reach the same instance through Player.Get to raise
 * run speed, pick sprites, count the custom state as dash attacking and treat it as the red-dash
 * state during vertical transitions.
 */
using Celeste.Mod.Backdrops;
using Celeste.Mod.MaxHelpingHand.Entities;
using Celeste.Mod.SantasGifts25.Entities.LilacIsle;
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod;
using MonoMod.Cil;
using MonoMod.RuntimeDetour;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using static Celeste.Mod.SantasGifts25.Entities.LilacIsle.PerchComponent;

namespace Celeste.Mod.SantasGifts25.Entities.LilacIsle;

/// <summary>
/// Component owned by one player: its instance fields hold that player's charge, boost and
/// shinespark progress, and s is the player it was built for.
/// </summary>
public class MadelineSpeedBooster : Component
{
    /// <summary>
    /// Charge progression: None while building distance, Boosting once the run charge completes,
    /// Stored after ducking or crouch-dashing while boosting; entering the custom state sets
    /// Boosting again.
    /// </summary>
    private enum ChargeStatus
    {
        None,
        Boosting,
        Stored,
    }

    /// <summary>
    /// Guards CodeHook and CodeUnhook so each hook is added and removed at most once.
    /// </summary>
    private static bool _hooked;
    /// <summary>
    /// Kept so CodeUnhook can dispose these getter hooks, which have no event to unsubscribe from.
    /// </summary>
    private static ILHook IL_Player_DashAttacking;
    private static ILHook IL_Player_CanUnDuck;

    /// <summary>
    /// Seconds left in Stored: Store sets it to STORE_TIME, and it drains in TryShineSpark and in
    /// the non-normal-state branch of Update. GetPlayerCanUnDuck reads it to keep the player ducked
    /// for the first 0.2 seconds.
    /// </summary>
    private float store_timer;
    private const float STORE_TIME = 5f;

    /// <summary>
    /// Time the charge distance survives after the charging conditions stop holding; each charging
    /// frame refills it to CHARGE_GRACE.
    /// </summary>
    private float charge_grace;
    private const float CHARGE_GRACE = 0.1f;

    /// <summary>
    /// Last frame's dist_charged, copied at the end of Update, so TryChargeBooster can play the
    /// charge sound once when the total crosses 135.
    /// </summary>
    private float prev_charge;
    /// <summary>
    /// Horizontal distance run on the ground toward Facing; going past CHARGE_DIST triggers Boost.
    /// At a steady 90 px/s this takes just over two seconds.
    /// </summary>
    private float dist_charged;
    private const float CHARGE_DIST = 180f;

    /// <summary>
    /// Time a boost survives while its conditions fail. It is set to BOOST_GRACE normally, to 0.5
    /// after wall jumps, and to BOOST_GRACE * 5 after custom-state jumps.
    /// </summary>
    private float boosting_grace;
    private const float BOOST_GRACE = 0.1f;

    /// <summary>
    /// Read by SpeedBoostRoutine: the collide callbacks set it to 0.15, which is above
    /// HIT_TIME_MAX, so the next frame spent touching a solid ends the spark.
    /// </summary>
    private float hit_timer;
    private const float HIT_TIME_MAX = 0.05f;

    /// <summary>
    /// Launch speed of the custom state; the constant below is the horizontal speed of the super
    /// jump out of it.
    /// </summary>
    public const float SHINESPARK_SPEED = 500f;
    public const float SHINEJUMP_SPEED = 450f;

    /// <summary>
    /// Pink tints of vanilla particle types, built per instance in the constructor.
    /// </summary>
    public ParticleType P_BoostPink;
    public ParticleType P_DashPink;
    /// <summary>
    /// Started in ShinesparkBegin; its value stretches and squashes the spinning sprite in
    /// Player_UpdateSprite.
    /// </summary>
    private Wiggler zoom_jiggle;

    /// <summary>
    /// Looping move sound attached to the player; it plays during the zoom and stops in
    /// ShinesparkEnd.
    /// </summary>
    private SoundSource Loop;

    /// <summary>
    /// Index returned by AddState; -1 stands for no registered state, so comparisons against the
    /// current state fail before registration.
    /// </summary>
    public int StShinespark { get; private set; } = -1;

    private ChargeStatus status = ChargeStatus.None;
    private Player s;

    #region Init/Update/Hooks

    /// <summary>
    /// Subscribes the state-registration event plus the On and IL hooks, and builds ILHooks on the
    /// DashAttacking and CanUnDuck properties, taking the first accessor returned for each.
    /// </summary>
    public static void CodeHook()
    {
        if (_hooked)
        {
            return;
        }

        Everest.Events.Player.OnRegisterStates += Player_OnRegisterStates;
        IL.Celeste.Player.NormalUpdate += Player_NormalUpdate;
        On.Celeste.Player.DashUpdate += Player_DashUpdate;
        On.Celeste.Player.WallJump += Player_WallJump;

        On.Celeste.Player.UpdateSprite += Player_UpdateSprite;
        IL.Celeste.Player.BeforeDownTransition += Player_BeforeDownTransition;
        IL.Celeste.Player.BeforeUpTransition += Player_BeforeUpTransition;

        IL_Player_DashAttacking = new ILHook(
            typeof(Player).GetProperty("DashAttacking").GetAccessors()[0],
            Player_DashAttacking);

        IL_Player_CanUnDuck = new ILHook(
            typeof(Player).GetProperty("CanUnDuck").GetAccessors()[0],
            Player_CanUnDuck);

        _hooked = true;
    }

    /// <summary>
    /// Reverses CodeHook for the same set of hooks; disposing the ILHooks restores the getters.
    /// </summary>
    public static void CodeUnhook()
    {
        if (!_hooked)
        {
            return;
        }

        Everest.Events.Player.OnRegisterStates -= Player_OnRegisterStates;
        IL.Celeste.Player.NormalUpdate -= Player_NormalUpdate;
        On.Celeste.Player.DashUpdate -= Player_DashUpdate;
        On.Celeste.Player.WallJump -= Player_WallJump;

        On.Celeste.Player.UpdateSprite -= Player_UpdateSprite;
        IL.Celeste.Player.BeforeDownTransition -= Player_BeforeDownTransition;
        IL.Celeste.Player.BeforeUpTransition -= Player_BeforeUpTransition;

        IL_Player_DashAttacking.Dispose();
        IL_Player_DashAttacking = null;

        IL_Player_CanUnDuck.Dispose();
        IL_Player_CanUnDuck = null;

        _hooked = false;
    }

    /// <summary>
    /// Runs per player when states are registered. The instance is created before AddState so its
    /// methods can be passed as the update, coroutine, begin and end callbacks. It is then added as
    /// a component so its Update runs and Player.Get finds it.
    /// </summary>
    private static void Player_OnRegisterStates(Player player)
    {
        MadelineSpeedBooster b = new(player);
        b.StShinespark = player.StateMachine.AddState("Speed Booster", b.ShinesparkUpdate, b.SpeedBoostRoutine, b.ShinesparkBegin, b.ShinesparkEnd);

        player.Add(b);

        player.onCollideH += b.ShinesparkCollideH;
        player.onCollideV += b.ShinesparkCollideV;

        // Plays a surface footstep on frame 0 of the boost run animations, using the platform just
        // below the player; this is skipped while the player has no scene.
        player.Sprite.OnFrameChange += (string anim) =>
        {
            int frame = player.Sprite.CurrentAnimationFrame;

            if ((anim == "run_boost" || anim == "run_boost_carry") && frame == 0)
            {
                if (player.Scene is null)
                {
                    return;
                }

                Platform platformByPriority = SurfaceIndex.GetPlatformByPriority(player.CollideAll<Platform>(player.Position + Vector2.UnitY));
                if (platformByPriority != null)
                {
                    player.Play($"{SurfaceIndex.GetPathFromIndex(platformByPriority.GetStepSoundIndex(player))}/footstep", "surface_index", SurfaceIndex.GetSoundParamFromIndex(platformByPriority.GetStepSoundIndex(player)));
                }
            }
        };

        MergeAnimationsFromIDToSprite(player.Sprite);
    }

    /// <summary>
    /// Post-filter for the DashAttacking getter: it keeps a true result and otherwise reports true
    /// while the player is in the custom state.
    /// </summary>
    private static bool GetPlayerDashing(bool dashAttacking, Player player)
    {
        if (dashAttacking)
        {
            return true;
        }

        MadelineSpeedBooster booster = player.Get<MadelineSpeedBooster>();
        int shinespark = booster?.StShinespark ?? -1;

        return player.StateMachine.State == shinespark;
    }

    /// <summary>
    /// Inserts the player and a call to GetPlayerDashing just before the getter's first return, so
    /// the bool already on the stack passes through it.
    /// </summary>
    private static void Player_DashAttacking(ILContext il)
    {
        ILCursor c = new(il);

        c.GotoNext(next => next.MatchRet());

        c.EmitLdarg0();
        c.EmitDelegate<Func<bool, Player, bool>>(GetPlayerDashing);
    }

    /// <summary>
    /// Post-filter for CanUnDuck. A false result stays false. When true, unducking is allowed while
    /// dash attacking, or once store_timer has fallen to 4.8 or below, so right after Store sets 5
    /// the player stays ducked for 0.2 seconds. Without a booster, the -1 fallback allows it.
    /// </summary>
    private static bool GetPlayerCanUnDuck(bool no_collide, Player player)
    {
        if (!no_collide)
        {
            return false;
        }

        if (player.DashAttacking)
        {
            return true;
        }

        MadelineSpeedBooster booster = player.Get<MadelineSpeedBooster>();
        if ((booster?.store_timer ?? -1f) <= STORE_TIME - 0.2f)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Skips past the first return and inserts before the second, passing the bool returned there
    /// through GetPlayerCanUnDuck.
    /// </summary>
    private static void Player_CanUnDuck(ILContext il)
    {
        ILCursor c = new(il);

        c.GotoNext(next => next.MatchRet());
        c.Index++;
        c.GotoNext(next => next.MatchRet());

        c.EmitLdarg0();
        c.EmitDelegate<Func<bool, Player, bool>>(GetPlayerCanUnDuck);
    }

    /// <summary>
    /// Returns 250 in place of the given value only while Boosting and facing the boost direction;
    /// otherwise the value passes through unchanged.
    /// </summary>
    private static float GetPlayerRunSpeed(float current, Player player)
    {
        MadelineSpeedBooster booster = player.Get<MadelineSpeedBooster>();
        if (booster?.status != ChargeStatus.Boosting || player.Facing != booster.boosting_dir)
        {
            return current;
        }

        return 250f;
    }

    /// <summary>
    /// Finds the 90 constant, then the following short unsigned branch, and steps back one
    /// instruction, so local 6 is rewritten through GetPlayerRunSpeed before that instruction runs.
    /// </summary>
    private static void Player_NormalUpdate(ILContext il)
    {
        ILCursor c = new ILCursor(il);

        c.GotoNext(next => next.MatchLdcR4(90f));
        c.GotoNext(next => next.OpCode == Mono.Cecil.Cil.OpCodes.Ble_Un_S);
        c.Index--;

        c.EmitLdloc(6);
        c.EmitLdarg0();
        c.EmitDelegate<Func<float, Player, float>>(GetPlayerRunSpeed);
        c.EmitStloc(6);
    }

    /// <summary>
    /// A crouch dash started on the ground with no vertical component while Boosting stores the
    /// charge before the vanilla dash update runs.
    /// </summary>
    private static int Player_DashUpdate(On.Celeste.Player.orig_DashUpdate orig, Player self)
    {
        if (!self.demoDashed || !self.onGround || self.DashDir.Y != 0)
        {
            return orig(self);
        }

        MadelineSpeedBooster booster = self.Get<MadelineSpeedBooster>();
        if (booster is null || booster.status != ChargeStatus.Boosting)
        {
            return orig(self);
        }

        booster.Store();
        return orig(self);
    }

    /// <summary>
    /// After a wall jump while Boosting, the boost follows the jump direction and gets 0.5 seconds
    /// of grace so it outlasts the airtime.
    /// </summary>
    private static void Player_WallJump(On.Celeste.Player.orig_WallJump orig, Player self, int dir)
    {
        orig(self, dir);

        MadelineSpeedBooster booster = self.Get<MadelineSpeedBooster>();
        if (booster is null || booster.status != ChargeStatus.Boosting)
        {
            return;
        }

        booster.boosting_dir = (Facings)dir;
        booster.boosting_grace = 0.5f;
    }

    /// <summary>
    /// Takes over sprite choice in these cases: summit launch swaps in a different launch
    /// animation, the store animation only eases scale back, and the boosted normal state and the
    /// custom state pick boost animations. The vanilla update runs only in the remaining cases.
    /// </summary>
    private static void Player_UpdateSprite(On.Celeste.Player.orig_UpdateSprite orig, Player self)
    {
        if (self.StateMachine.State == Player.StSummitLaunch)
        {
            self.Sprite.Scale.X = Calc.Approach(self.Sprite.Scale.X, 1f, 1.75f * Engine.DeltaTime);
            self.Sprite.Scale.Y = Calc.Approach(self.Sprite.Scale.Y, 1f, 1.75f * Engine.DeltaTime);

            if (self.Sprite.CurrentAnimationID == "launch")
            {
                self.Sprite.Play("alex_launch");
            }
            return;
        }

        // While the store animation plays, the vanilla update is skipped so that animation is not
        // replaced.
        string store = self.DashAttacking ? "store_boost_dash" : "store_boost";
        if (self.Sprite.CurrentAnimationID == store)
        {
            self.Sprite.Scale.X = Calc.Approach(self.Sprite.Scale.X, 1f, 1.75f * Engine.DeltaTime);
            self.Sprite.Scale.Y = Calc.Approach(self.Sprite.Scale.Y, 1f, 1.75f * Engine.DeltaTime);
            return;
        }

        MadelineSpeedBooster booster = self.Get<MadelineSpeedBooster>();
        // && binds tighter than ||, so this matches boosting in the normal state, or being in the
        // custom state whatever the status.
        if (booster != null && (self.StateMachine.State == Player.StNormal && booster.status == ChargeStatus.Boosting || self.StateMachine.State == booster.StShinespark))
        {
            if (self.StateMachine.State == Player.StNormal)
            {
                if (self.level.InSpace)
                {
                    // Space levels halve the animation rate.
                    self.Sprite.Rate = 0.5f;
                }
                else
                {
                    self.Sprite.Rate = 1f;
                }

                self.Sprite.Scale.X = Calc.Approach(self.Sprite.Scale.X, 1f, 1.75f * Engine.DeltaTime);
                self.Sprite.Scale.Y = Calc.Approach(self.Sprite.Scale.Y, 1f, 1.75f * Engine.DeltaTime);

                if (self.InControl && self.Sprite.CurrentAnimationID != "throw")
                {
                    if (self.Ducking)
                    {
                        self.Sprite.Play("duck");
                    }
                    else if (self.onGround)
                    {
                        // Pushing into a solid on the ground with nothing held, unless the wall
                        // edge is climb-blocked.
                        if (self.Holding is null && self.moveX != 0 && self.CollideCheck<Solid>(self.Position + (Vector2.UnitX * self.moveX)) && !ClimbBlocker.EdgeCheck(self.level, self, self.moveX))
                        {
                            self.Sprite.Play("push");
                        }
                        else if (self.Holding is not null)
                        {
                            self.Sprite.Play("run_boost_carry");
                        }
                        else if (self.Sprite.CurrentAnimationID != "run_boost")
                        {
                            self.Sprite.Play("run_boost");
                        }
                    }
                    else if (self.wallSlideDir != 0 && self.Holding is null)
                    {
                        self.Sprite.Play("wallslide");
                    }
                    else if (self.Speed.Y < 0f)
                    {
                        if (self.Holding is not null)
                        {
                            self.Sprite.Play("jump_boost_carry");
                        }
                        else
                        {
                            self.Sprite.Play("jump_boost");
                        }
                    }
                    else if (self.Holding is not null)
                    {
                        self.Sprite.Play("fall_boost_carry");
                    }
                    else if (self.Sprite.CurrentAnimationID != "fall_boost")
                    {
                        self.Sprite.Play("fall_boost");
                    }
                }
            }
            else
            {
                self.Sprite.Scale.X = Calc.Approach(self.Sprite.Scale.X, 1f, 1.75f * Engine.DeltaTime);
                self.Sprite.Scale.Y = Calc.Approach(self.Sprite.Scale.Y, 1f, 1.75f * Engine.DeltaTime);

                if (self.Sprite.CurrentAnimationID == "pink_booster_appear")
                {
                    // During the appear animation the sprite is offset by pre_zoom_wiggle_dir
                    // scaled by 1 - BigBackOut(progress). It starts displaced along the entry
                    // speed and settles at zero with an overshoot.
                    self.Sprite.Position = booster.pre_zoom_wiggle_dir * (1 - Ease.BigBackOut(self.Sprite.CurrentAnimationFrame / (float)self.Sprite.CurrentAnimationTotalFrames));
                }
                else
                {
                    self.Sprite.Position = Vector2.Zero;
                }

                if (booster.pre_zoom)
                {
                    if (self.Sprite.CurrentAnimationID != "pink_booster_spin")
                    {
                        self.Sprite.Play("pink_booster_appear");
                    }
                }
                else
                {
                    float jigg = booster.zoom_jiggle.Value;
                    // With the wiggler at rest the sprite is stretched to 1.1 by 0.9; the wiggle
                    // swings the two axes by up to 0.2 in opposite directions.
                    self.Sprite.Scale = new(1.1f + jigg * 0.2f, 0.9f + jigg * -0.2f);
                    // Rotates the sprite along the velocity; when facing left, π is added because
                    // the sprite is mirrored.
                    self.Sprite.Rotation = self.Facing == Facings.Right
                        ? Calc.Angle(self.Speed)
                        : (float)Math.PI + Calc.Angle(self.Speed);

                    self.Sprite.Position.Y = -6f;
                    self.Sprite.Play("pink_booster_spin");
                }
            }
            return;
        }

        orig(self);
    }

    /// <summary>
    /// Before each of the first two loads of the red-dash state constant, the int already on the
    /// stack goes through _is_player_shinesparking, so the custom state compares as if it were the
    /// red-dash state.
    /// </summary>
    private static void Player_BeforeUpTransition(ILContext il)
    {
        ILCursor c = new ILCursor(il);

        c.GotoNext(next => next.MatchLdcI4(Player.StRedDash));

        c.EmitLdarg0();
        c.EmitDelegate<Func<int, Player, int>>(_is_player_shinesparking);

        // Moves past the matched constant so the second search finds the next occurrence.
        c.Index++;
        c.GotoNext(next => next.MatchLdcI4(Player.StRedDash));

        c.EmitLdarg0();
        c.EmitDelegate<Func<int, Player, int>>(_is_player_shinesparking);
    }

    /// <summary>
    /// Applies the same mapping to the first red-dash comparison in downward transitions.
    /// </summary>
    private static void Player_BeforeDownTransition(ILContext il)
    {
        ILCursor c = new ILCursor(il);

        c.GotoNext(next => next.MatchLdcI4(Player.StRedDash));

        c.EmitLdarg0();
        c.EmitDelegate<Func<int, Player, int>>(_is_player_shinesparking);
    }

    /// <summary>
    /// Maps the custom state to StRedDash and returns any other state unchanged.
    /// </summary>
    private static int _is_player_shinesparking(int s, Player p)
    {
        if (s == Player.StRedDash)
        {
            return Player.StRedDash;
        }

        MadelineSpeedBooster booster = p.Get<MadelineSpeedBooster>();
        int shinespark = booster?.StShinespark ?? -1;
        if (s == shinespark)
        {
            return Player.StRedDash;
        }

        return s;
    }

    #endregion Init/Update/Hooks

    #region PreShinespark

    /// <summary>
    /// base(true, false) makes the component active, so Update runs, and not visible. The loop
    /// sound is added to the player and survives room transitions.
    /// </summary>
    public MadelineSpeedBooster(Player s) : base(true, false)
    {
        this.s = s;

        P_BoostPink = new(Booster.P_Burst)
        {
            Color = Calc.HexToColor("ffb3e2"),
        };

        P_DashPink = new(Player.P_DashA)
        {
            Color = Calc.HexToColor("ffb3e2"),
            Color2 = Calc.HexToColor("b24e8c"),
        };

        zoom_jiggle = Wiggler.Create(1.5f, 8f, null);

        s.Add(Loop = new SoundSource()
        {
            DisposeOnTransition = false,
        });
    }

    /// <summary>
    /// In the normal state, the status decides between charging, boosting and waiting to spark.
    /// Dash and pickup clear the charge, and other states only drain the matching grace or store
    /// timer. Boost effects follow, and prev_charge is recorded last for the next frame's sound
    /// check.
    /// </summary>
    public override void Update()
    {
        zoom_jiggle?.Update();

        switch (s.StateMachine.State)
        {
            case Player.StNormal:
                switch (status)
                {
                    case ChargeStatus.None:
                        TryChargeBooster();
                        break;
                    case ChargeStatus.Boosting:
                        TryBoost();
                        break;
                    case ChargeStatus.Stored:
                        // Stored shows sparks and still charges, and TryShineSpark decides whether
                        // to launch or expire.
                        base.SceneAs<Level>().ParticlesBG.Emit(LightningBreakerBox.P_Sparks, 4, s.Center, new(10, 10), Color.Purple);
                        TryChargeBooster();
                        TryShineSpark();
                        break;
                }
                break;
            case Player.StDash:
            case Player.StPickup:
                dist_charged = 0f;
                break;
            default:
                switch (status)
                {
                    case ChargeStatus.None:
                        // Outside the normal state, the charge is kept only for the remaining
                        // charge grace.
                        charge_grace -= Engine.DeltaTime;
                        if (charge_grace <= 0f)
                        {
                            dist_charged = 0f;
                        }
                        break;
                    case ChargeStatus.Boosting:
                        boosting_grace -= Engine.DeltaTime;
                        if (boosting_grace <= 0f)
                        {
                            status = ChargeStatus.None;
                        }
                        break;
                    case ChargeStatus.Stored:
                        store_timer -= Engine.DeltaTime;
                        if (store_timer <= 0f)
                        {
                            status = ChargeStatus.None;
                        }
                        break;
                }
                break;
        }

        // While boosting: a trail every 0.1 s, a speed ring every 0.2 s, and pink dash particles
        // every 0.02 s while moving.
        if (status == ChargeStatus.Boosting)
        {
            if (s.level.OnInterval(0.1f))
            {
                TrailManager.Add(s, s.Sprite.Scale * new Vector2((int)s.Facing, 1f), P_BoostPink.Color);
            }

            if (s.level.OnInterval(0.2f))
            {
                s.level.Add(Engine.Pooler.Create<SpeedRing>().Init(s.Center, s.Speed.Angle(), Color.White));
            }

            if (s.Speed != Vector2.Zero && s.level.OnInterval(0.02f))
            {
                s.level.ParticlesFG.Emit(P_DashPink, s.Center + (Calc.Range(Calc.Random, Vector2.One * -4f, Vector2.One * 4)), s.DashDir.Angle());
            }
        }

        prev_charge = dist_charged;
    }

    /// <summary>
    /// Charges only on the ground, moving the way the player faces, not already boosting and not
    /// against a wall. Distance grows by |Speed.X| * dt, so 90 px/s over a 1/60 s frame adds 1.5
    /// px. Turning around zeroes the distance, because boosting_dir also serves as the charge
    /// direction.
    /// </summary>
    public void TryChargeBooster()
    {
        if (s.onGround && Math.Sign(s.Speed.X) == (int)s.Facing && status != ChargeStatus.Boosting && !s.CollideCheck<Solid>(s.Position + Vector2.UnitX * (int)s.Facing))
        {
            dist_charged += Math.Abs(s.Speed.X) * Engine.DeltaTime;
            charge_grace = CHARGE_GRACE;

            if (dist_charged > CHARGE_DIST)
            {
                Boost();
            }

            // Runs after Boost, which has already matched boosting_dir to Facing, so a fresh boost
            // is not cleared here.
            if (boosting_dir != s.Facing)
            {
                dist_charged = 0f;
                boosting_dir = s.Facing;
            }
        }
        else if (charge_grace <= 0)
        {
            dist_charged = 0f;
        }
        else
        {
            charge_grace -= Engine.DeltaTime;
        }

        // Plays the charge sound on the single frame the distance crosses 135, three quarters of
        // CHARGE_DIST.
        if (Math.Abs(prev_charge) < 135f && Math.Abs(dist_charged) > 135f)
        {
            Audio.Play("event:/char/badeline/boss_laser_charge", s.Position).setPitch(2f);
        }
    }

    /// <summary>
    /// Ducking on the ground stores the boost and stops horizontal motion. On the ground, reversing
    /// or stopping ends the boost at once, while a wall ahead only drains the grace. In the air, a
    /// wall ahead or a changed facing drains it. Grace reaching zero resets.
    /// </summary>
    public void TryBoost()
    {
        bool hit_wall = s.CollideCheck<Solid>(s.Position + Vector2.UnitX * (int)boosting_dir);
        bool moving_with_dir = Math.Sign(s.Speed.X) == (int)s.Facing;

        if (s.onGround && s.Ducking)
        {
            Store();
            s.Speed.X = 0f;
        }
        else if (s.onGround)
        {
            if (moving_with_dir && !hit_wall)
            {
                boosting_grace = BOOST_GRACE;
            }
            else
            {
                boosting_grace -= Engine.DeltaTime;
            }

            if (boosting_dir != s.Facing || !moving_with_dir)
            {
                s.Sprite.Rate = 1;
                Reset();
            }

            // Kicks up a dust puff on each grounded boosting frame.
            Dust.BurstFG(s.Position, 0f - (float)Math.PI / 2f, 1);
        }
        else
        {
            s.Sprite.Rate = 1;

            if (hit_wall || boosting_dir != s.Facing)
            {
                boosting_grace -= Engine.DeltaTime;
            }
            else
            {
                boosting_grace = BOOST_GRACE;
            }
        }

        if (boosting_grace <= 0)
        {
            Reset();
        }
    }

    /// <summary>
    /// Drains the store. A jump with no horizontal input enters the custom state and marks the
    /// status Boosting; otherwise the store expires once the timer drops below zero.
    /// </summary>
    public void TryShineSpark()
    {
        store_timer -= Engine.DeltaTime;

        if ((int)Input.MoveX == 0 && Input.Jump.Pressed)
        {
            s.StateMachine.State = StShinespark;
            store_timer = 0f;
            status = ChargeStatus.Boosting;
        }
        else if (store_timer < 0f)
        {
            status = ChargeStatus.None;
            store_timer = 0;
        }
    }

    /// <summary>
    /// Direction of the current boost or charge; it also aims the boost that continues after wall
    /// jumps and custom-state jumps.
    /// </summary>
    private Facings boosting_dir = Facings.Right;
    /// <summary>
    /// Starts a boost from a full charge: clears every counter, sets the grace, flashes the hair
    /// for at least 0.5 s and adds a screen displacement burst.
    /// </summary>
    private void Boost()
    {
        Audio.Play("event:/char/badeline/appear", s.Position);
        status = ChargeStatus.Boosting;
        boosting_grace = BOOST_GRACE;
        boosting_dir = s.Facing;

        dist_charged = 0f;
        charge_grace = 0f;
        store_timer = 0f;

        s.hairFlashTimer = Math.Max(s.hairFlashTimer, 0.5f);
        s.level.Displacement.AddBurst(s.Center, 0.5f, 0, 80, 0.666f, Ease.QuadOut, Ease.QuadOut);
    }

    /// <summary>
    /// Enters Stored with STORE_TIME seconds; the animation chosen here is the one
    /// Player_UpdateSprite leaves untouched while it plays.
    /// </summary>
    private void Store()
    {
        Audio.Play("event:/new_content/game/10_farewell/cafe_computer_on", s.Position);
        Audio.Play("event:/game/general/diamond_touch", s.Position).setPitch(0.5f);
        Audio.Play("event:/game/06_reflection/feather_bubble_renew", s.Position).setPitch(0.5f);

        s.Sprite.Play(s.DashAttacking ? "store_boost_dash" : "store_boost");

        status = ChargeStatus.Stored;
        store_timer = STORE_TIME;

        Input.Rumble(RumbleStrength.Medium, RumbleLength.Medium);
        Celeste.Freeze(0.1f);
        s.level.DirectionalShake(Vector2.UnitY, 0.1f);
    }

    /// <summary>
    /// Returns to None with distance and store cleared. boosting_dir is left as is, so
    /// TryChargeBooster's direction check still compares against it.
    /// </summary>
    private void Reset()
    {
        status = ChargeStatus.None;
        dist_charged = 0f;
        store_timer = 0f;
    }

    #endregion PreShinespark

    #region Shinespark

    private bool pre_zoom = true;
    private Vector2 pre_zoom_wiggle_dir = Vector2.Zero;

    /// <summary>
    /// Coroutine of the custom state. After waiting up to 0.25 s for a dash press, ShinesparkPrep
    /// stops motion, and one frame later the player launches along the corrected last aim at
    /// SHINESPARK_SPEED. The spark ends on a solid hit flagged by the collide callbacks or once
    /// speed drops below 495, returning to the normal state.
    /// </summary>
    public IEnumerator SpeedBoostRoutine()
    {
        // we no longer have control, so we stop the player's movement
        s.Speed = Vector2.Zero;

        // give a little (0.25f) window for the player to input dash direction before we boost
        for (float time = 0.25f; time > 0f; time -= Engine.DeltaTime)
        {
            if (Input.Dash.Pressed)
            {
                break;
            }

            yield return null;
        }

        // play boosting loop (and the initial noise)
        Audio.Play("event:/game/05_mirror_temple/redbooster_dash", s.Position).setPitch(1.2f);
        // Clears pre_zoom, so the sprite switches from the appear animation to the spin.
        ShinesparkPrep();
        yield return null;

        Loop.Play("event:/game/05_mirror_temple/redbooster_move").instance.setPitch(1.2f);

        // The aim held at launch sets the path; boosting_dir changes only when that aim has a
        // horizontal part.
        Vector2 dir = s.CorrectDashPrecision(s.lastAim);
        s.Speed = dir * SHINESPARK_SPEED;
        boosting_dir = dir.X == 0f ? boosting_dir : (Facings)Math.Sign(dir.X);
        s.gliderBoostDir = s.DashDir = s.lastAim;

        Level level = SceneAs<Level>();

        level.DirectionalShake(s.DashDir, 0.3f);
        if (s.DashDir.X != 0)
        {
            s.Facing = (Facings)Math.Sign(s.DashDir.X);
        }

        // Fires dash events once the launch is set; ShinesparkPrep cleared calledDashEvents so
        // this call goes through.
        s.CallDashEvents();

        float angle = Calc.Angle(-dir);
        while (true)
        {
            if (Scene.OnInterval(0.02f))
            {
                (Scene as Level).ParticlesBG.Emit(P_BoostPink, 2, s.Center - (dir * 3) + (new Vector2(0, -2)), new(3, 3), angle);
            }

            // hit_timer is 0.15 only after a collide callback flagged a hit, so adding any frame's
            // delta passes 0.05 and ends the loop. An unflagged contact resets it instead.
            if (s.CollideCheck<Solid>(s.Position + (dir * 2)))
            {
                hit_timer += Engine.DeltaTime;
                if (hit_timer > HIT_TIME_MAX)
                {
                    break;
                }

                hit_timer = 0f;
            }

            // Compared squared to avoid a square root: stopping or slowing below 495 px/s ends the
            // spark.
            if (s.Speed.LengthSquared() < (SHINESPARK_SPEED - 5f) * (SHINESPARK_SPEED - 5f))
            {
                break;
            }

            yield return null;
        }

        // Leaving the custom state here runs ShinesparkEnd.
        s.StateMachine.State = Player.StNormal;
        dist_charged = 0f;
        store_timer = 0f;

        // A horizontal spark rebounds off what it hit unless grab is held.
        if (dir.X != 0f && !Input.GrabCheck)
        {
            s.Rebound((int)-dir.X);
        }
    }

    /// <summary>
    /// Entry callback: keeps the entry speed divided by 60 as the appear offset (120 px/s right
    /// becomes 2 px), then stops the player, drops any held item and starts the jiggle.
    /// </summary>
    public void ShinesparkBegin()
    {
        hit_timer = 0f;
        pre_zoom = true;
        pre_zoom_wiggle_dir = s.Speed / 60f;
        zoom_jiggle.Start();

        s.Speed = Vector2.Zero;
        
        if (s.Holding != null)
        {
            s.Drop();
        }

        Audio.Play("event:/game/05_mirror_temple/redbooster_enter", s.Position).setPitch(1.2f);
    }

    /// <summary>
    /// Repeats the dash setup: cooldowns, dash attack and glider boost timers, dash assist, freeze
    /// and effects. Speed and DashDir are zeroed until the coroutine sets the launch.
    /// </summary>
    public void ShinesparkPrep()
    {
        pre_zoom = false;

        s.calledDashEvents = false;
        s.dashStartedOnGround = s.onGround;
        Celeste.Freeze(HIT_TIME_MAX);
        Dust.Burst(s.Position, Calc.Angle(-s.DashDir), 8);
        s.dashCooldownTimer = 0.2f;
        s.dashRefillCooldownTimer = 0.1f;
        s.StartedDashing = true;

        s.level.Displacement.AddBurst(s.Center, 0.5f, 0f, 80f, 0.666f, Ease.QuadOut, Ease.QuadOut);
        Input.Rumble(RumbleStrength.Medium, RumbleLength.Medium);
        s.dashAttackTimer = 0.3f;
        s.gliderBoostTimer = 0.55f;

        s.DashDir = s.Speed = Vector2.Zero;

        if (!s.onGround && s.CanUnDuck)
        {
            s.Ducking = false;
        }

        s.DashAssistInit();
    }

    /// <summary>
    /// Exit callback: stops the loop and fires dash events. It leaves a popping booster sprite in a
    /// separate entity that removes itself when the animation finishes, and resets the rotation,
    /// offset and origin the spin changed.
    /// </summary>
    public void ShinesparkEnd()
    {
        Loop.Stop();

        Audio.Play("event:/game/05_mirror_temple/redbooster_end", s.Position).setPitch(1.2f);
        s.CallDashEvents();

        Entity dummy = new(s.Center);
        Sprite sprite = GFX.SpriteBank.Create("boosterRed");
        sprite.Play("pop");
        sprite.OnFinish += _ => dummy.RemoveSelf();
        dummy.Add(sprite);

        Scene.Add(dummy);

        s.Sprite.Rotation = 0f;
        s.Sprite.Position = Vector2.Zero;
        s.Sprite.Origin = new Vector2(16f, 32f);
    }

    /// <summary>
    /// While Boosting, dash blocks break on contact and nothing else happens. In the custom state,
    /// a grounded spark ducks into free space, and a flat horizontal spark tries corner correction.
    /// Other hits flag hit_timer unless grab is held or the block was a dash block.
    /// </summary>
    public void ShinesparkCollideH(CollisionData data)
    {
        if (status == ChargeStatus.Boosting)
        {
            if (data.Hit is DashBlock db)
            {
                db.Break(s.Center, s.Speed, true);
            }

            return;
        }
        else if (s.StateMachine.State == StShinespark)
        {
            if (s.onGround && s.DuckFreeAt(s.Position + Vector2.UnitX * Math.Sign(s.Speed.X)))
            {
                s.Ducking = true;
                return;
            }
            else if (s.Speed.Y == 0f && s.Speed.X != 0f)
            {
                // Tries offsets of 1 to 4 px, at each size first +Y then -Y. It moves into the
                // first free spot whose neighbour one step back is solid and for which
                // DashCorrectCheck is false.
                for (int i = 1; i <= 4; i++)
                {
                    for (int j = 1; j >= -1; j -= 2)
                    {
                        Vector2 offset = new Vector2((float)Math.Sign(s.Speed.X), (float)(i * j));

                        if (!s.CollideCheck<Solid>(s.Position + offset) && s.CollideCheck<Solid>(s.Position + offset - Vector2.UnitY * (float)j) && !s.DashCorrectCheck(offset))
                        {
                            s.MoveVExact(i * j);
                            s.MoveHExact(Math.Sign(s.Speed.X));
                            return;
                        }
                    }
                }
            }
        }

        if (!Input.GrabCheck && data.Hit is not DashBlock)
        {
            hit_timer = 0.15f;
        }
    }

    /// <summary>
    /// While Boosting, dash blocks break and a vertical hit extends jump grace to at least 0.1 s. A
    /// custom-state spark not started on the ground steps up to 4 px sideways to the first spot
    /// without ground below, then drops 1 px. It tries leftward if not moving right and rightward
    /// if not moving left.
    /// </summary>
    public void ShinesparkCollideV(CollisionData data)
    {
        if (status == ChargeStatus.Boosting)
        {
            if (data.Hit is DashBlock db)
            {
                db.Break(s.Center, s.Speed, true);
            }

            s.jumpGraceTimer = Math.Max(0.1f, s.jumpGraceTimer);
            return;
        }

        if (s.StateMachine.State == StShinespark && !s.dashStartedOnGround)
        {
            if (s.Speed.X <= 0.01f)
            {
                for (int i = -1; i >= -4; i--)
                {
                    if (!s.OnGround(s.Position + new Vector2(i, 0f)))
                    {
                        s.MoveHExact(i);
                        s.MoveVExact(1);
                        return;
                    }
                }
            }

            if (s.Speed.X >= -0.01f)
            {
                for (int j = 1; j <= 4; j++)
                {
                    if (!s.OnGround(s.Position + new Vector2(j, 0f)))
                    {
                        s.MoveHExact(j);
                        s.MoveVExact(1);
                        return;
                    }
                }
            }
        }

        // Any collision except an upward one flags hit_timer, unless the block was a dash block.
        if (data.Direction.Y > -1 && data.Hit is not DashBlock)
        {
            hit_timer = 0.15f;
        }
    }

    /// <summary>
    /// Update callback returning the next state. Before launch, it turns toward held horizontal
    /// input. After launch, a dash allowed by CanDash takes over, and holding forward and down
    /// during a horizontal spark re-arms the boost. Otherwise horizontal sparks can super jump, and
    /// wall contact gives super wall jumps or plain wall and climb jumps.
    /// </summary>
    private int ShinesparkUpdate()
    {
        s.StartedDashing = false;
        s.gliderBoostTimer = 0.05f;

        if (pre_zoom)
        {
            s.Facing = boosting_dir = (int)Input.MoveX != 0
                ? Input.MoveX == -1 ? Facings.Left : Facings.Right
                : s.Facing;
        }
        else if (s.CanDash)
        {
            if ((int)Input.MoveX == (int)boosting_dir && (int)Input.MoveY == 1 && s.DashDir.X != 0f)
            {
                status = ChargeStatus.Boosting;
                boosting_grace = 0.5f;
            }
            return s.StartDash();
        }
        else
        {
            if (s.DashDir.Y == 0f)
            {
                // Snaps the player up onto any jumpthru it overlaps by 6 px or less, so a
                // horizontal spark rides over it.
                foreach (JumpThru jumpThru in base.Scene.Tracker.GetEntities<JumpThru>())
                {
                    if (s.CollideCheck(jumpThru) && s.Bottom - jumpThru.Top <= 6f)
                    {
                        s.MoveVExact((int)(jumpThru.Top - s.Bottom));
                    }
                }

                // Jumping from a horizontal spark with jump grace becomes a super jump carried at
                // 450 px/s with 0.5 s of boost grace.
                if (s.CanUnDuck && Input.Jump.Pressed && s.jumpGraceTimer > 0f)
                {
                    s.SuperJump();
                    s.Speed.X = SHINEJUMP_SPEED * (int)s.Facing;
                    boosting_dir = s.Facing;
                    boosting_grace = BOOST_GRACE * 5f;
                    status = ChargeStatus.Boosting;
                    return Player.StNormal;
                }
            }

            if (s.SuperWallJumpAngleCheck)
            {
                if (Input.Jump.Pressed && s.CanUnDuck)
                {
                    if (s.WallJumpCheck(1))
                    {
                        s.SuperWallJump(-1);
                        // Both super wall jumps force a 450 px/s upward speed and keep a boost
                        // toward the jump direction.
                        s.varJumpSpeed = s.Speed.Y = -450f;
                        boosting_dir = Facings.Left;
                        boosting_grace = BOOST_GRACE * 5f;
                        status = ChargeStatus.Boosting;
                        return Player.StNormal;
                    }

                    if (s.WallJumpCheck(-1))
                    {
                        s.SuperWallJump(1);
                        s.varJumpSpeed = s.Speed.Y = -450f;
                        boosting_dir = Facings.Right;
                        boosting_grace = BOOST_GRACE * 5f;
                        status = ChargeStatus.Boosting;
                        return Player.StNormal;
                    }
                }
            }
            else if (Input.Jump.Pressed && s.CanUnDuck)
            {
                if (s.WallJumpCheck(1))
                {
                    if (s.Facing == Facings.Right && Input.GrabCheck && s.Stamina > 0f && s.Holding is null && !ClimbBlocker.Check(base.Scene, s, s.Position + Vector2.UnitX * 3f))
                    {
                        s.ClimbJump();
                    }
                    else
                    {
                        s.WallJump(-1);
                    }

                    // Plain wall and climb jumps drop the charge entirely.
                    dist_charged = 0f;
                    status = ChargeStatus.None;

                    return Player.StNormal;
                }

                if (s.WallJumpCheck(-1))
                {
                    if ((int)s.Facing == -1 && Input.GrabCheck && s.Stamina > 0f && s.Holding is null && !ClimbBlocker.Check(base.Scene, s, s.Position + Vector2.UnitX * -3f))
                    {
                        s.ClimbJump();
                    }
                    else
                    {
                        s.WallJump(1);
                    }

                    dist_charged = 0f;
                    status = ChargeStatus.None;

                    return Player.StNormal;
                }
            }
        }

        // With no exit taken, the player stays in the custom state for another frame.
        return StShinespark;
    }

    #endregion Shinespark
}
