/*
 * Installs IL hooks on Solid.MoveVExact, Player.SwimUpdate, Player.orig_UpdateSprite and
 * Player.DashUpdate. Load and Unload must be paired so every hook is removed again. Each injected
 * delegate acts only when the player overlaps a controller whose matching option is enabled, so
 * vanilla behaviour is kept elsewhere. With the underwater option, swimming players are not
 * carried by vertically moving solids, and a swimmer resting on a moving solid loses vertical swim
 * input, swim rising and the swim animation. With the final-room option, a horizontal dash toward
 * a non-tile solid, made from below its center, lifts the player a little each dash frame.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Celeste.Mod.Entities;
using Celeste.Mod.Helpers;
using Celeste.Mod.SantasGifts25.Utils;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Monocle;
using MonoMod.Cil;
using MonoMod.RuntimeDetour;

namespace Celeste.Mod.SantasGifts25.Entities;

[CustomEntity("SantasGifts25/StarfallCoveJankController"), Tracked(false)]
public class StarfallCoveJankController : Entity
{
    private readonly bool enableUnderwaterFallingBlockStuff;
    private readonly bool enableFinalRoomLeniencyStuff;

    private static ILHook ilHook_Player_orig_UpdateSprite;

    public StarfallCoveJankController(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        // The hitbox is the area the helpers test with CollideFirst, so the effects apply only
        // inside this rectangle.
        Collider = new Hitbox(data.Width, data.Height);
        enableUnderwaterFallingBlockStuff = data.Bool("enableUnderwaterFallingBlockStuff", false);
        enableFinalRoomLeniencyStuff = data.Bool("enableFinalRoomLeniencyStuff", false);
    }

    internal static void Load()
    {
        IL.Celeste.Solid.MoveVExact += IL_Solid_MoveVExact;

        IL.Celeste.Player.SwimUpdate += IL_Player_SwimUpdate;

        // orig_UpdateSprite is non-public, so it is found by reflection and hooked manually; the
        // handle is kept so Unload can dispose it.
        ilHook_Player_orig_UpdateSprite = new ILHook(typeof(Player).GetMethod("orig_UpdateSprite", BindingFlags.NonPublic | BindingFlags.Instance), IL_Player_UpdateSprite);

        IL.Celeste.Player.DashUpdate += IL_Player_DashUpdate;
    }

    internal static void Unload()
    {
        IL.Celeste.Solid.MoveVExact -= IL_Solid_MoveVExact;
        IL.Celeste.Player.SwimUpdate -= IL_Player_SwimUpdate;
        HookHelper.DisposeAndSetNull(ref ilHook_Player_orig_UpdateSprite);
        IL.Celeste.Player.DashUpdate -= IL_Player_DashUpdate;
    }

    private static bool IsAffectedSwimmingPlayer(Actor actor)
    {
        if (actor is Player player && player.StateMachine is { State: Player.StSwim } &&
            player.CollideFirst<StarfallCoveJankController>() is { enableUnderwaterFallingBlockStuff: true })
            return true;

        return false;
    }

    /// <summary>
    /// A nonzero LiftSpeed means the player is on something moving; the one-pixel-down probe checks
    /// that a Solid or SolidTiles is directly underneath.
    /// </summary>
    private static bool HasLiftSpeedAndAboveAffectedSolid(Player player) =>
        player.CollideFirst<StarfallCoveJankController>() is { enableUnderwaterFallingBlockStuff: true } &&
        player.LiftSpeed != Vector2.Zero &&
        player.CollideCheck<Solid, SolidTiles>(player.Position + Vector2.UnitY);

    private static void IL_Solid_MoveVExact(ILContext il)
    {
        // Index -1 puts the cursor at the end, so the backward search finds the last
        // riders.Contains call.
        var cursor = new ILCursor(il)
        {
            Index = -1,
        };

        // Find `Solid.riders.Contains(actor)`:
        var actorLocal = 3;
        if (!cursor.TryGotoPrevBestFit(MoveType.After,
            instr => instr.MatchLdsfld<Solid>(nameof(Solid.riders)),
            instr => instr.MatchLdloc(out actorLocal),
            instr => instr.MatchCallOrCallvirt<HashSet<Actor>>(nameof(HashSet<Actor>.Contains))))
        {
            throw new HookHelper.HookException(il, $"Unable to find `{nameof(Solid)}.{nameof(Solid.riders)}.{nameof(HashSet<Actor>.Contains)}(actor)` check to modify.");
        }

        // The Contains result is still on the stack; passing it with the actor and returning false
        // for affected swimmers makes MoveVExact treat them as non-riders, so they are not
        // carried.
        bool IgnoreUnderwaterRiders(bool isRider, Actor actor) => isRider && !IsAffectedSwimmingPlayer(actor);

        cursor.EmitLdloc(actorLocal);
        cursor.EmitDelegate(IgnoreUnderwaterRiders);
    }
    
    private static void IL_Player_SwimUpdate(ILContext il)
    {
        var cursor = new ILCursor(il);

        // Right after SafeNormalize of local 1, the normalized movement vector is on the stack for
        // the delegate to rewrite.
        if (!cursor.TryGotoNext(MoveType.After,
            instr => instr.MatchLdloc1(),
            instr => instr.MatchCall(typeof(Calc), nameof(Calc.SafeNormalize))))
        {
            throw new HookHelper.HookException(il, "Unable to find underwater movement vector to modify.");
        }

        cursor.EmitLdarg0(); // arg: player
        cursor.EmitDelegate<Func<Vector2, Player, Vector2>>(BypassVerticalMovementOnGround);

        if (!cursor.TryGotoNext(MoveType.After,
            instr => instr.MatchCallOrCallvirt<Player>(nameof(Player.SwimRiseCheck))))
        {
            throw new HookHelper.HookException(il, $"Unable to find `{nameof(Player.SwimRiseCheck)}()` check to modify.");
        }

        cursor.EmitLdarg0(); // arg: player
        cursor.EmitDelegate<Func<bool, Player, bool>>(BypassSwimRiseCheckOnGround);

        Vector2 BypassVerticalMovementOnGround(Vector2 moveVector, Player player)
        {
            if (HasLiftSpeedAndAboveAffectedSolid(player))
            {
                // The component-wise product clears Y, e.g. (0.7, -0.7) becomes (0.7, 0), so only
                // horizontal swimming remains.
                return Vector2.UnitX * moveVector;
            }

            return moveVector;
        }

        // Returning false keeps SwimUpdate from letting the player rise while they stand on the
        // moving solid.
        bool BypassSwimRiseCheckOnGround(bool swimRiseCheck, Player player) => swimRiseCheck && !HasLiftSpeedAndAboveAffectedSolid(player);
    }

    private static void IL_Player_UpdateSprite(ILContext il)
    {
        var cursor = new ILCursor(il);

        if (!cursor.TryGotoNext(MoveType.After,
            instr => instr.MatchCallOrCallvirt<StateMachine>($"get_{nameof(StateMachine.State)}"),
            instr => instr.MatchLdcI4(Player.StSwim)))
        {
            throw new HookHelper.HookException(il, "Unable to find sprite logic for `StSwim`.");
        }

        cursor.EmitLdarg0(); // arg: player
        cursor.EmitDelegate<Func<int, Player, int>>(BypassSwimAnimationOnGround);

        // Replaces the StSwim constant being compared with the current state, so the swim sprite
        // branch is skipped on a moving solid.
        int BypassSwimAnimationOnGround(int origRequiredState, Player player)
        {
            if (HasLiftSpeedAndAboveAffectedSolid(player))
            {
                // Compare against a state the player can never be in
                return -1;
            }

            return origRequiredState;
        }
    }

    private static bool IsDashingTowardsAffectedSolid(Player player, out float speedY)
    {
        speedY = default;
        // XComp keeps only the horizontal dash direction: a right dash (1, 0) probes 24 px right,
        // while a diagonal (0.707, 0.707) probes about 17 px. Tile solids are excluded, and the
        // player's center must be below the solid's center.
        if (player.CollideFirst<StarfallCoveJankController>() is { enableFinalRoomLeniencyStuff: true } &&
            player.CollideFirst<Solid>(player.Position + Calc.XComp(player.DashDir) * 24f) is { } solid and not SolidTiles &&
            player.Center.Y > solid.Center.Y)
        {
            speedY = -160f;
            return true;
        }

        return false;
    }

    private static void IL_Player_DashUpdate(ILContext il)
    {
        var cursor = new ILCursor(il);

        // MoveType.Before places the injected call ahead of the JumpThru lookup in DashUpdate, so
        // the lift runs before the JumpThru snapping.
        if (!cursor.TryGotoNextBestFit(MoveType.Before,
            instr => instr.MatchLdarg0(),
            instr => instr.MatchCallOrCallvirt<Entity>($"get_{nameof(Entity.Scene)}"),
            instr => instr.MatchCallOrCallvirt<Scene>($"get_{nameof(Scene.Tracker)}"),
            instr => instr.MatchCallOrCallvirt(typeof(Tracker).GetMethod(nameof(Tracker.GetEntities), BindingFlags.Public | BindingFlags.Instance).MakeGenericMethod(typeof(JumpThru)))))
        {
            throw new HookHelper.HookException(il, "Unable to find JumpThru snapping to modify.");
        }

        void FollowTargettedSolid(Player player)
        {
            if (IsDashingTowardsAffectedSolid(player, out var speedY))
            {
                // Scaled by frame time, so at 60 fps −160 moves about 2.67 px up per frame; MoveV
                // still stops at collisions.
                player.MoveV(speedY * Engine.DeltaTime);
            }
        }

        cursor.EmitLdarg0(); // arg: player
        cursor.EmitDelegate(FollowTargettedSolid);
    }
}
