/*
 * Adds a custom player state in which the player swings around a Perch as if tethered at most 24
 * pixels from it. CodeHook subscribes to state registration, sprite updates and hair rendering. On
 * registration, each player gets this component, the "BlackbeakHook" state and the merged
 * animations. Each frame in that state, UpdateHook derives velocity from the change in position
 * since PreviousPos, applies the tether, gravity and steering, and may start a tangential dash
 * through PerchedDashCoroutine. OnEnd turns the swing into exit speed, and the sprite and hair
 * hooks replace normal drawing only while the player is in this state.
 */
using System;
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Entities.LilacIsle;

public class PerchComponent() : Component(true, false) {
    public int StPerch { get; private set; }

    /// <summary>
    /// Guards against subscribing or unsubscribing the hooks twice.
    /// </summary>
    private static bool _hooked;

    public static void CodeHook() {
        if (_hooked) {
            return;
        }
	
        Everest.Events.Player.OnRegisterStates += Player_OnRegisterStates;
        On.Celeste.Player.UpdateSprite += Player_UpdateSprite;
        On.Celeste.PlayerHair.Render += PlayerHair_Render;
        _hooked = true;
    }

    public static void CodeUnhook() {
        if (!_hooked) {
            return;
        }

        Everest.Events.Player.OnRegisterStates -= Player_OnRegisterStates;
        On.Celeste.Player.UpdateSprite -= Player_UpdateSprite;
        On.Celeste.PlayerHair.Render -= PlayerHair_Render;
        _hooked = false;
    }

    private static void PlayerHair_Render(On.Celeste.PlayerHair.orig_Render orig, PlayerHair self) {
        // The sentinels -1 and -2 differ, so a missing component or a non-player entity falls
        // through to the normal hair render.
        if ((self.Entity.Get<PerchComponent>()?.StPerch ?? -1) != ((self?.Entity as Player)?.StateMachine?.State ?? -2)) {
            orig(self);
            return;
        }
        RenderHair(self);
    }

    /// <summary>
    /// Redraws the hair using hair texture 1 for every node: an optional sprite outline, then a
    /// border pass, then the fill pass.
    /// </summary>
    public static void RenderHair(PlayerHair h) {
        PlayerSprite sprite = h.Sprite;
        if (!sprite.HasHair) {
            return;
        }

        // Passed as the origin argument of each Draw call below, centering each texture on its
        // node.
        Vector2 scale = new(5);
        Color color = h.Border * h.Alpha;
        // Draws the sprite four times, each offset by one pixel in the border colour, then
        // restores its colour and position.
        if (h.DrawPlayerSpriteOutline) {
            Color spriteColor = sprite.Color;
            Vector2 spritePosition = sprite.Position;
            sprite.Color = color;
            sprite.Position = spritePosition + new Vector2(0f, -1f);
            sprite.Render();
            sprite.Position = spritePosition + new Vector2(0f, 1f);
            sprite.Render();
            sprite.Position = spritePosition + new Vector2(-1f, 0f);
            sprite.Render();
            sprite.Position = spritePosition + new Vector2(1f, 0f);
            sprite.Render();
            sprite.Color = spriteColor;
            sprite.Position = spritePosition;
        }
        // Snaps the first node to whole pixels before drawing.
        h.Nodes[0] = Calc.Floor(h.Nodes[0]);
        if (color.A > 0) {
            for (int j = 0; j < sprite.HairCount; j++) {
                Monocle.MTexture tex = h.GetHairTexture(1);
                Vector2 hairscale = h.GetHairScale(j);
                tex.Draw(h.Nodes[j] + new Vector2(-1f, 0f), scale, color, hairscale);
                tex.Draw(h.Nodes[j] + new Vector2(1f, 0f), scale, color, hairscale);
                tex.Draw(h.Nodes[j] + new Vector2(0f, -1f), scale, color, hairscale);
                tex.Draw(h.Nodes[j] + new Vector2(0f, 1f), scale, color, hairscale);
            }
        }
        // Drawn from the last node to the first, so the node nearest the head ends up on top.
        for (int i = sprite.HairCount - 1; i >= 0; i--) {
            h.GetHairTexture(1).Draw(h.Nodes[i], scale, h.GetHairColor(i), h.GetHairScale(i));
        }
    }

    private static void Player_UpdateSprite(On.Celeste.Player.orig_UpdateSprite orig, Player self) {
        PerchComponent perch = self.Get<PerchComponent>();
        // A missing component gives null here, which never equals a state, so the normal sprite
        // update runs.
        if (perch?.StPerch != self.StateMachine.State) {
            orig(self);
            return;
        }

        // Eases any squash or stretch back to scale 1 at 1.75 per second.
        self.Sprite.Scale.X = Calc.Approach(self.Sprite.Scale.X, 1f, 1.75f * Engine.DeltaTime);
        self.Sprite.Scale.Y = Calc.Approach(self.Sprite.Scale.Y, 1f, 1.75f * Engine.DeltaTime);
        self.Sprite.Stop();
        // Picks one of six frames from the tangential swing speed relative to facing, one frame
        // per 30 px/s, centred on frame 3. For example, AlongSpeed 65 facing right gives
        // floor(2.17)+3=5, and -40 gives floor(-1.33)+3=1. The perch animation therefore needs at
        // least six frames.
        int f = (int) Math.Clamp(MathF.Floor(perch.AlongSpeed*(int)self.Facing/30f) + 3, 0, 5);
        self.Sprite.Texture = perch.Perch[f];
    }

    private static void Player_OnRegisterStates(Player player) {
        PerchComponent c = new();
        player.Add(c);
        // AddState returns the new state's index, which every check against StPerch relies on. It
        // registers an update, no coroutine, and begin and end callbacks.
        c.StPerch = player.StateMachine.AddState("BlackbeakHook", c.UpdateHook, null, c.OnStart, c.OnEnd);
        MergeAnimationsFromIDToSprite(player.Sprite);
        // Read after the merge, so the "perch" animation may come from the merged sprite.
        c.Perch = player.Sprite.Animations["perch"].Frames;
        c.CenterOffset = Vector2.UnitY * -4f;
    }

    public static void MergeAnimationsFromIDToSprite(PlayerSprite sprite) {
        Sprite newsprite = GFX.SpriteBank.Create("SSC2025_LilacIsle_player_no_backpack");
        // Builds the PlayerSprite frame metadata for this sprite ID before its animations are
        // used.
        PlayerSprite.CreateFramesMetadata("SSC2025_LilacIsle_player_no_backpack");
        foreach (string animation in newsprite.animations.Keys) {
            AddAnimationToSprite(animation, sprite, newsprite);
        }
    }

    private static void AddAnimationToSprite(string animation, Sprite toSprite, Sprite fromSprite) {
        // Animations the player sprite already has keep priority; merging never overwrites them.
        if (toSprite.Animations.ContainsKey(animation)) {
            return;
        }

        toSprite.Animations.Add(animation, fromSprite.Animations[animation]);
    }

    public override void Added(Entity entity) {
        base.Added(entity);
        this.s = entity as Player;
    }

    private Player s;
    private Vector2 PreviousPos;
    public Perch ActiveHook;
    public Coroutine DashRoutine;
    public Vector2 ExactCenter => s.ExactPosition + CenterOffset;
    private float AlongSpeed;

    private Monocle.MTexture[] Perch;
    private Vector2 CenterOffset;
    public void OnStart() {
        s.Sprite.Play("perch");
        // Subtracting one frame of travel from the tethered centre makes the first UpdateHook
        // derive a velocity equal to the entry speed.
        PreviousPos = ClampDist(24f, ActiveHook.Position, ExactCenter) - s.Speed * Engine.DeltaTime;
    }

    public void OnEnd() {
        // Rounds the exit angle to the nearest multiple of PI/8. For example, 0.5 radians is 1.27
        // steps, which rounds to 1 step, or 0.39 radians.
        float snappedAngle = MathF.Round(Calc.Angle(s.Speed) / (MathF.PI * 0.125f)) * (MathF.PI * 0.125f);
        // Without a dash, leaving more than 20 pixels from the perch boosts speed by 10 percent
        // and leaving closer keeps it. After a perched dash, the exit speed is fixed at 360.
        if (DashRoutine == null && (ExactCenter - ActiveHook.Position).Length() > 20) {
            s.Speed = Calc.AngleToVector(snappedAngle, s.Speed.Length() * 1.1f);
        } else if (DashRoutine != null) {
            s.Speed = Calc.AngleToVector(snappedAngle, 360);
        }
        DashRoutine = null;
        ActiveHook = null;
        s.Sprite.Rotation = 0;
        s.Sprite.Position = Vector2.Zero;
    }
    public int UpdateHook() {
        // Returning 0 drops the player into Celeste's normal state when grab is released or the
        // hook is gone or inactive.
        if (!Input.GrabCheck || !(ActiveHook?.Active ?? false)) {
            return 0;
        }

        // Rotates the sprite so its feet point away from the perch.
        s.Sprite.Rotation = Calc.Angle(ActiveHook.Position, ExactCenter) - Calc.HalfPI;
        // Offsets the drawn sprite 8 pixels toward the perch along the rope direction, plus the
        // centre offset.
        s.Sprite.Position = Calc.AngleToVector(s.Sprite.Rotation + Calc.HalfPI, -8) + CenterOffset;
        // The tether only pulls inward: a centre within 24 pixels of the perch stays put, and a
        // farther one is pulled onto the 24-pixel circle.
        Vector2 center = ClampDist(24, ActiveHook.Position, ExactCenter);

        s.MoveToX(center.X - CenterOffset.X);
        s.MoveToY(center.Y - CenterOffset.Y);

        Vector2 wasSpeed = s.Speed;
        float len = s.Speed.Length();
        // Velocity is the displacement since PreviousPos, so the tether, gravity and steering all
        // act by moving PreviousPos.
        s.Speed = (center - PreviousPos) / Engine.DeltaTime;

        if (len > 0) {
            // Speed magnitude decays by at most 1200 px/s per second but never drops below the
            // displacement-derived speed, while the direction comes from the displacement.
            len = MathF.Max(len - 1200f * Engine.DeltaTime, s.Speed.Length());
            Vector2 perp = Calc.Perpendicular(Calc.SafeNormalize(ExactCenter - ActiveHook.Position));
            AlongSpeed = Vector2.Dot(wasSpeed, perp);
            if (s.Speed.LengthSquared() > 0) {
                s.Speed = Calc.SafeNormalize(s.Speed, len);
            } else {
                // When the displacement is zero, momentum continues along the tangent in the
                // direction of the previous motion; zero tangential speed gives zero.
                s.Speed = perp * len * MathF.Sign(AlongSpeed);
            }
        }
        
        // Stores 5 percent of the player's offset on the perch; for example, 24 pixels away gives
        // 1.2.
        ActiveHook.Hit = (ExactCenter - ActiveHook.Position) * 0.05f;
        PreviousPos = center;
        // Acts as gravity: lowering PreviousPos.Y adds 10 px/s of downward speed per frame to the
        // next derived velocity.
        PreviousPos.Y -= 10 * Engine.DeltaTime;

        if (DashRoutine == null) {
            // Steering strength grows with distance from the perch, capped at 15.
            float wind = MathF.Min(15f, (ExactCenter - ActiveHook.Position).Length());
            if (s.moveX != 0) {
                // Horizontal input shifts PreviousPos against the input direction, scaled by a
                // factor between 0.05 and 1.5 from the horizontal speed. At full strength that is
                // 15*1.5=22.5 px/s added per frame.
                PreviousPos.X -= wind * Engine.DeltaTime * s.moveX * MathF.Max(0.05f, MathF.Min(MathF.Abs(s.Speed.X), 1.5f));
            }
            if (Input.MoveY.Value != 0) {
                // Vertical input steers far more weakly, scaled by 0.01 times the square root of
                // the horizontal speed.
                PreviousPos.Y -= wind * Engine.DeltaTime * Input.MoveY.Value * 0.01f * MathF.Sqrt(MathF.Abs(s.Speed.X));
            }
        }

        // Counts down the trail timer set by PerchedDashCoroutine, creating a trail each time it
        // expires until dashTrailCounter runs out.
        if (s.dashTrailTimer > 0f) {
            s.dashTrailTimer -= Engine.DeltaTime;
            if (s.dashTrailTimer <= 0f) {
                s.CreateTrail();
                s.dashTrailCounter--;
                if (s.dashTrailCounter > 0) {
                    s.dashTrailTimer = 0.1f;
                }
            }
        }

        if (DashRoutine != null) {
            // The dash coroutine is created with new Coroutine and stepped here each frame; once
            // it finishes it is cleared, so a new dash becomes possible.
            if (DashRoutine.Active) {
                DashRoutine.Update();
                if (s.Speed != Vector2.Zero && s.level.OnInterval(0.02f)) {
                    ParticleType type = (s.wasDashB) ? ((s.Sprite.Mode != PlayerSpriteMode.MadelineAsBadeline) ? Player.P_DashB : Player.P_DashBadB) : Player.P_DashA;
                    s.level.ParticlesFG.Emit(type, s.Center + Calc.Range(Calc.Random, Vector2.One * -2f, Vector2.One * 2f), Calc.Angle(s.DashDir));
                }
            } else {
                DashRoutine = null;
            }
        } else if (s.CanDash && Input.DashPressed) {
            // Consumes the press so the same input does not trigger another dash.
            Input.Dash.ConsumePress();
            s.DashBegin();
            // Spending the dash is clamped so the count never goes below zero.
            s.Dashes = Math.Max(0, s.Dashes - 1);
            DashRoutine = new Coroutine(PerchedDashCoroutine());
            // Puts the player exactly 24 pixels from the perch so the dash starts on the tether
            // circle.
            Vector2 newCenter = ActiveHook.Position + Calc.SafeNormalize(ExactCenter - ActiveHook.Position) * 24;
            s.MoveToX(newCenter.X - CenterOffset.X);
            s.MoveToY(newCenter.Y - CenterOffset.Y);
        }
        return StPerch;
    }
    public IEnumerator PerchedDashCoroutine() {
        // Waits one frame before launching.
        yield return null;
        if (SaveData.Instance.Assists.DashAssist) {
            Input.Rumble(RumbleStrength.Strong, RumbleLength.Medium);
        }
        s.level.Displacement.AddBurst(s.Center, 0.4f, 8f, 64f, 0.5f, Ease.QuadOut, Ease.QuadOut);
        Vector2 target = s.lastAim;
        Vector2 perp = Calc.Perpendicular(Calc.SafeNormalize(ExactCenter - ActiveHook.Position));
        // The dash always runs along the tangent closest to the last aim; an aim exactly along the
        // rope (dot 0) picks -perp.
        if (Vector2.Dot(target, perp) > 0) {
            target = perp;
        } else {
            target = -perp;
        }
        Vector2 launchSpeed = target * 240;
        // A faster pre-dash horizontal speed in the same direction is kept instead of the 240
        // launch speed.
        if (Math.Sign(s.beforeDashSpeed.X) == Math.Sign(launchSpeed.X) && Math.Abs(s.beforeDashSpeed.X) > Math.Abs(launchSpeed.X)) {
            launchSpeed.X = s.beforeDashSpeed.X;
        }
        s.Speed = launchSpeed;
        if (s.CollideCheck<Water>()) {
            s.Speed *= 0.75f;
        }
        s.gliderBoostDir = s.DashDir = target;
        SceneAs<Level>().DirectionalShake(s.DashDir, 0.2f);
        if (s.DashDir.X != 0f) {
            s.Facing = (Facings)Math.Sign(s.DashDir.X);
        }
        s.CallDashEvents();
        SlashFx.Burst(s.Center, Calc.Angle(s.DashDir));
        s.CreateTrail();
        if (SaveData.Instance.Assists.SuperDashing) {
            s.dashTrailTimer = 0.1f;
            s.dashTrailCounter = 2;
        } else {
            s.dashTrailTimer = 0.08f;
            s.dashTrailCounter = 1;
        }
        // Resets PreviousPos so the next UpdateHook derives the launch velocity from position,
        // rather than letting the tether step overwrite it.
        PreviousPos = ExactCenter - s.Speed * Engine.DeltaTime;
        if (SaveData.Instance.Assists.SuperDashing) {
            // The dash lasts 0.3 seconds with the super-dashing assist on, otherwise 0.15.
            yield return 0.3f;
        } else {
            yield return 0.15f;
        }
        s.CreateTrail();
        // Arms an auto jump that ends immediately after the dash.
        s.AutoJump = true;
        s.AutoJumpTimer = 0f;
        yield break;
    }

    /// <summary>
    /// Returns free unchanged if it lies within dist of anchor or if dist is negative; otherwise it
    /// scales the offset onto the circle. For example, anchor (0,0), free (30,40) and dist 24 give
    /// length 50 and a result of (14.4,19.2).
    /// </summary>
    public static Vector2 ClampDist(float dist, Vector2 anchor, Vector2 free) {
        float mag = (anchor - free).LengthSquared();
        if (mag < dist*dist || dist < 0) { return free; }
        return anchor + (free - anchor) * (dist / MathF.Sqrt(mag));
    }
}
