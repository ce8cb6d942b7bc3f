/*
 * Player state callbacks for a feather-like flight that carries the player along a Bezier curve.
 * The curve belongs to a BezierPlumage stored on the player through DynamicData, and each callback
 * returns early when none is found. Begin resets curve progress T, swaps in the star-fly hitbox,
 * bloom and sounds, and sets an intro one third of the flight time long. The coroutine holds the
 * curve's first node on the player during the intro, then launches the flight. Update advances T
 * and pins the player to the curve, handing off to jumps, climbs or dashes. End restores the
 * player and adds the plumage's momentum along the curve direction.
 */
using FMOD.Studio;
using Celeste.Mod;
using System;
using System.Collections;
using MonoMod.Utils;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Entities
{
    public static class BezierPlayerStates
    {
        /// <summary>
        /// Returns the next state: 0 for normal, 1 for climb, StartDash's result for a dash, or the
        /// Bezier state to keep flying.
        /// </summary>
        public static int BezierFlyUpdate(Player self)
        {
            var self_dyn = DynamicData.For(self);
            if (self_dyn.Get<BezierPlumage>("SantasGifts.BezierPlumage") is not BezierPlumage feather)
                return 0;

            self.starFlyBloom.Alpha = Calc.Approach(self.starFlyBloom.Alpha, 0.7f, 2f * Engine.DeltaTime);
            Input.Rumble(RumbleStrength.Climb, RumbleLength.Short);
            if (self.starFlyTransforming)
            {
                // While transforming, speed is zeroed once the intro timer falls to 20% of its
                // starting value, and kept before that.
                self.Speed *= ((feather.introTimer <= (feather.introMaxTime*0.2)) ? 0 : 1);
            }
            else
            {
                Vector2 desiredAngle = feather.GetNextFeatherDirection();
                Vector2 currAngle = Calc.SafeNormalize(self.Speed, Vector2.Zero);
                currAngle = self.starFlyLastDir = ((currAngle == Vector2.Zero) ? desiredAngle : Calc.RotateTowards(currAngle, Calc.Angle(desiredAngle), 50.585052f * Engine.DeltaTime));
                currAngle = desiredAngle;
                float spd_updt;
                // The speed lerp ramps toward 1 at 1 per second while the direction stays aligned
                // (dot ≥ 0.45), giving 140 → 190. Otherwise it resets to 140.
                if (currAngle != Vector2.Zero && Vector2.Dot(currAngle, desiredAngle) >= 0.45f)
                {
                    self.starFlySpeedLerp = Calc.Approach(self.starFlySpeedLerp, 1f, Engine.DeltaTime / 1f);
                    spd_updt = MathHelper.Lerp(140f, 190f, self.starFlySpeedLerp);
                }
                else
                {
                    self.starFlySpeedLerp = 0f;
                    spd_updt = 140f;
                }
                self.starFlyLoopSfx.Param("feather_speed", 1f);
                float num4 = Calc.Approach(self.Speed.Length(), spd_updt, 1000f * Engine.DeltaTime);
                // Speed is cleared because position comes straight from the curve at T, offset by
                // (-4, +4).
                self.Speed = Vector2.Zero;
                Vector2 ph = feather.GetPointOnCurve(feather.T);
               
                self.MoveToX(ph.X - 4, null);
                self.MoveToY(ph.Y + 4, null);

                if (self.level.OnInterval(0.02f))
                {
                    self.level.Particles.Emit(FlyFeather.P_Flying, 1, self.Center, Vector2.One * 2f, (-self.Speed).Angle());
                }
                // A jump press always ends the flight in the normal state. It is a ground jump
                // within 3 px of ground, otherwise a wall jump away from an adjacent wall,
                // otherwise a plain jump.
                if (Input.Jump.Pressed)
                {
                    if (self.OnGround(3))
                    {
                        self.Jump(true, true);
                        return 0;
                    }
                    if (self.WallJumpCheck(-1))
                    {
                        self.WallJump(1);
                        return 0;
                    }
                    if (self.WallJumpCheck(1))
                    {
                        self.WallJump(-1);
                        return 0;
                    }
                    self.Jump(true, true);
                    return 0;
                }
                if (Input.GrabCheck)
                {
                    bool flag2 = false;
                    int dir = 0;
                    // The player climbs toward a wall on either side unless holding away from it.
                    // The NoGrabbing assist fires ClimbTrigger instead of entering the climb
                    // state.
                    if (Input.MoveX.Value != -1 && self.ClimbCheck(1, 0))
                    {
                        self.Facing = Facings.Right;
                        dir = 1;
                        flag2 = true;
                    }
                    else if (Input.MoveX.Value != 1 && self.ClimbCheck(-1, 0))
                    {
                        self.Facing = Facings.Left;
                        dir = -1;
                        flag2 = true;
                    }
                    if (flag2)
                    {
                        if (SaveData.Instance.Assists.NoGrabbing)
                        {
                            self.Speed = Vector2.Zero;
                            self.ClimbTrigger(dir);
                            return 0;
                        }
                        return 1;
                    }
                }
                if (self.CanDash)
                {
                    return self.StartDash();
                }
                self.starFlyTimer -= Engine.DeltaTime;
                // T advances by dt over the flight time, so it reaches 1 as starFlyTimer runs out.
                // For example, a momentum length of 480 gives a 0.5 s flight, and T grows by 2·dt.
                feather.T += Engine.DeltaTime/GetTimer(self);
                // At the end of the flight, holding up sets Y to -100. Unless down is held, a 0.2
                // s variable jump continues at that speed. Downward speed is removed and
                // horizontal speed is capped at ±140.
                if(self.starFlyTimer <= 0f || feather.T >= 1f)
                {
                    if(Input.MoveY.Value == -1)
                    {
                        self.Speed.Y = -100f;
                    }
                    if(Input.MoveY.Value < 1)
                    {
                        self.varJumpSpeed = self.Speed.Y;
                        self.AutoJump = true;
                        self.AutoJumpTimer = 0f;
                        self.varJumpTimer = 0.2f;
                    }
                    if (self.Speed.Y > 0f)
                    {
                        self.Speed.Y = 0;
                    }
                    if (Math.Abs(self.Speed.X) > 140f)
                    {
                        self.Speed.X = 140f * Math.Sign(self.Speed.X);
                    }
                    Input.Rumble(RumbleStrength.Medium, RumbleLength.Medium);
                    return 0;
                }
                else if (self.starFlyTimer < 0.5f && self.Scene.OnInterval(0.05f))
                {
                    if(self.Sprite.Color == self.starFlyColor )
                    {
                        self.Sprite.Color = Player.NormalHairColor; 
                    }
                    else
                    {
                        self.Sprite.Color = self.starFlyColor;  
                    }
                }
            }
            return BezierPlumage.StBezierFly;
        }
        public static IEnumerator BezierFlyCoroutine(Player self)
        {
            var self_dyn = DynamicData.For(self);
            if (self_dyn.Get<BezierPlumage>("SantasGifts.BezierPlumage") is not BezierPlumage feather)
                yield break;

            // During the intro, the curve's first node follows the player, so the path starts
            // wherever the player is when the intro ends.
            while (feather.introTimer > 0)
            {
                feather.node0 = self.Center;
                feather.introTimer -= Engine.DeltaTime;

                yield return null;
            }

            feather.node0 = self.Center;

            yield return 0.1f;

            // After the intro and 0.1 s, the flight starts. The timer is reset so the full flight
            // time counts from this point, dash and stamina are refilled, and the player launches
            // at 250 along the curve's first direction.
            self.Sprite.Color = self.starFlyColor;
           
            self.Sprite.HairCount = 7;
            self.Hair.DrawPlayerSpriteOutline = true;
            self.level.Displacement.AddBurst(self.Center, 0.25f, 8f, 32f, 1f, null, null);
            self.starFlyTransforming = false;
            self.starFlyTimer = GetTimer(self);
            self.RefillDash();
            self.RefillStamina();
            Vector2 get_direction = feather.GetNextFeatherDirection();
            self.Speed = get_direction * 250f;
            self.starFlyLastDir = get_direction;

            self.level.Particles.Emit(FlyFeather.P_Boost, 12, self.Center, Vector2.One * 4f, (-get_direction).Angle());
            Input.Rumble(RumbleStrength.Strong, RumbleLength.Medium);
            self.level.DirectionalShake(self.starFlyLastDir, 0.3f);
            // Waits until 0.5 s remain, matching the colour flashing in Update, then plays the
            // warning.
            while (self.starFlyTimer > 0.5f)
            {
                yield return null;
            }
            self.starFlyWarningSfx.Play(SFX.game_06_feather_state_warning);
        }

        public static void BezierFlyBegin(Player self)
        {
            var self_dyn = DynamicData.For(self);
            if (self_dyn.Get<BezierPlumage>("SantasGifts.BezierPlumage") is not BezierPlumage feather)
                return;

            // Reset so each flight starts from the beginning of the curve.
            feather.T = 0;

            self.Sprite.Play("startStarFly");
            self.starFlyTransforming = true;
            self.starFlyTimer = GetTimer(self);

            // With a 0.5 s flight, the intro lasts about 0.167 s.
            feather.introTimer = GetTimer(self) / 3f;
            feather.introMaxTime = feather.introTimer;
            self.starFlySpeedLerp = 0f;
            self.jumpGraceTimer = 0f;
            if (self.starFlyBloom == null)
            {
                self.Add(self.starFlyBloom = new BloomPoint(new Vector2(0f, -6f), 0f, 16f));
            }
            self.starFlyBloom.Visible = true;
            self.starFlyBloom.Alpha = 0f;
            self.Collider = self.starFlyHitbox;
            self.hurtbox = self.starFlyHurtbox;
            // Both sound sources are created together once and reused, and they survive room
            // transitions.
            if (self.starFlyLoopSfx == null)
            {
                self.Add(self.starFlyLoopSfx = new SoundSource());
                self.starFlyLoopSfx.DisposeOnTransition = false;
                self.Add(self.starFlyWarningSfx= new SoundSource());
                self.starFlyWarningSfx.DisposeOnTransition = false;
            }
            self.starFlyLoopSfx.Play(SFX.game_06_feather_state_loop, "feather_speed", 1f);
            self.starFlyWarningSfx.Stop(true);
        }

        public static void BezierFlyEnd(Player self)
        {
            var self_dyn = DynamicData.For(self);
            if (self_dyn.Get<BezierPlumage>("SantasGifts.BezierPlumage") is not BezierPlumage feather)
                return;

            self.Play(SFX.game_06_feather_state_end);
            self.starFlyWarningSfx.Stop(true);
            self.starFlyLoopSfx.Stop(true);
            self.Hair.DrawPlayerSpriteOutline = false;
            self.Sprite.Color = Color.White;
            self.level.Displacement.AddBurst(self.Center, 0.25f, 8f, 32f, 1f, null, null);
            self.Sprite.HairCount = self.startHairCount;
            self.StarFlyReturnToNormalHitbox();
            // State 2 is the dash state, so boost particles appear only when the flight ends
            // without a dash.
            if (!(self.StateMachine.State == 2))
            {
                self.level.Particles.Emit(FlyFeather.P_Boost, 12, self.Center, Vector2.One * 4f, (-self.Speed).Angle());
            }
            // The boost has the magnitude of Momentum along the normalized next direction.
            // Direction (0, -1) with a momentum length of 240 adds -240 to Speed.Y.
            Vector2 boost_feather = feather.GetNextFeatherDirection();
            boost_feather.Normalize();
            Logger.Log(LogLevel.Info, "BP", self.Speed.Y.ToString());
            self.AutoJump = false;
            self.Speed.Y += (boost_feather * feather.Momentum.Length()).Y;
            self.Speed.X += (boost_feather * feather.Momentum.Length()).X;
            Logger.Log(LogLevel.Info, "BP", self.Speed.Y.ToString());
        }

        /// <summary>
        /// Flight time is 240 / momentum length, so a length of 240 gives 1 s and 480 gives 0.5 s.
        /// It is 0 when no plumage is stored.
        /// </summary>
        private static float GetTimer(Player self)
        {
            var self_dyn = DynamicData.For(self);
            if (self_dyn.Get<BezierPlumage>("SantasGifts.BezierPlumage") is not BezierPlumage feather)
                return 0f;

            return 1f / (feather.Momentum.Length() / 240f);
        }
    }
}
