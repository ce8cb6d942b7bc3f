// Stand-in for MonoMod's generated On.Celeste hook events.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using MonoMod;
using G = Celeste;

namespace On.Celeste;

/// <summary>
/// Unlike MonoMod's generated On events, which detour the game method itself so that every call of
/// it runs the hooks, adding a handler here only records it in the matching HookList field. The
/// hooks run only when that list's Invoke delegate is called. MonoMod's own On classes also have no
/// such public HookList fields.
/// </summary>
public static class Player {
    public delegate void orig_Jump(G.Player self, bool particles, bool playSfx);
    public delegate void hook_Jump(orig_Jump orig, G.Player self, bool particles, bool playSfx);
    public static readonly HookList<orig_Jump, hook_Jump> JumpHooks = new((s, p, sfx) => s.orig_Jump(p, sfx));
    public static event hook_Jump Jump { add => JumpHooks.Add(value); remove => JumpHooks.Remove(value); }

    public delegate bool orig_RefillDash(G.Player self);
    public delegate bool hook_RefillDash(orig_RefillDash orig, G.Player self);
    public static readonly HookList<orig_RefillDash, hook_RefillDash> RefillDashHooks = new(s => s.orig_RefillDash());
    public static event hook_RefillDash RefillDash { add => RefillDashHooks.Add(value); remove => RefillDashHooks.Remove(value); }

    public delegate G.PlayerDeadBody orig_Die(G.Player self, Vector2 direction, bool evenIfInvincible, bool registerDeathInStats);
    public delegate G.PlayerDeadBody hook_Die(orig_Die orig, G.Player self, Vector2 direction, bool evenIfInvincible, bool registerDeathInStats);
    public static readonly HookList<orig_Die, hook_Die> DieHooks = new((s, d, e, r) => s.orig_Die(d, e, r));
    public static event hook_Die Die { add => DieHooks.Add(value); remove => DieHooks.Remove(value); }

    public delegate void orig_Throw(G.Player self);
    public delegate void hook_Throw(orig_Throw orig, G.Player self);
    public static readonly HookList<orig_Throw, hook_Throw> ThrowHooks = new(s => s.orig_Throw());
    public static event hook_Throw Throw { add => ThrowHooks.Add(value); remove => ThrowHooks.Remove(value); }

    public delegate bool orig_ClimbCheck(G.Player self, int dir, int yAdd);
    public delegate bool hook_ClimbCheck(orig_ClimbCheck orig, G.Player self, int dir, int yAdd);
    public static readonly HookList<orig_ClimbCheck, hook_ClimbCheck> ClimbCheckHooks = new((s, d0, y1) => s.orig_ClimbCheck(d0, y1));
    public static event hook_ClimbCheck ClimbCheck { add => ClimbCheckHooks.Add(value); remove => ClimbCheckHooks.Remove(value); }

    public delegate bool orig_ClimbHopBlockedCheck(G.Player self);
    public delegate bool hook_ClimbHopBlockedCheck(orig_ClimbHopBlockedCheck orig, G.Player self);
    public static readonly HookList<orig_ClimbHopBlockedCheck, hook_ClimbHopBlockedCheck> ClimbHopBlockedCheckHooks = new(s => s.orig_ClimbHopBlockedCheck());
    public static event hook_ClimbHopBlockedCheck ClimbHopBlockedCheck { add => ClimbHopBlockedCheckHooks.Add(value); remove => ClimbHopBlockedCheckHooks.Remove(value); }

    public delegate bool orig_WallJumpCheck(G.Player self, int dir);
    public delegate bool hook_WallJumpCheck(orig_WallJumpCheck orig, G.Player self, int dir);
    public static readonly HookList<orig_WallJumpCheck, hook_WallJumpCheck> WallJumpCheckHooks = new((s, d0) => s.orig_WallJumpCheck(d0));
    public static event hook_WallJumpCheck WallJumpCheck { add => WallJumpCheckHooks.Add(value); remove => WallJumpCheckHooks.Remove(value); }

    public delegate void orig_WallJump(G.Player self, int dir);
    public delegate void hook_WallJump(orig_WallJump orig, G.Player self, int dir);
    public static readonly HookList<orig_WallJump, hook_WallJump> WallJumpHooks = new((s, d0) => s.orig_WallJump(d0));
    public static event hook_WallJump WallJump { add => WallJumpHooks.Add(value); remove => WallJumpHooks.Remove(value); }

    public delegate int orig_DashUpdate(G.Player self);
    public delegate int hook_DashUpdate(orig_DashUpdate orig, G.Player self);
    public static readonly HookList<orig_DashUpdate, hook_DashUpdate> DashUpdateHooks = new(s => s.orig_DashUpdate());
    public static event hook_DashUpdate DashUpdate { add => DashUpdateHooks.Add(value); remove => DashUpdateHooks.Remove(value); }

    public delegate void orig_StartCassetteFly(G.Player self, Vector2 targetPosition, Vector2 control);
    public delegate void hook_StartCassetteFly(orig_StartCassetteFly orig, G.Player self, Vector2 targetPosition, Vector2 control);
    public static readonly HookList<orig_StartCassetteFly, hook_StartCassetteFly> StartCassetteFlyHooks = new((s, t0, c1) => s.orig_StartCassetteFly(t0, c1));
    public static event hook_StartCassetteFly StartCassetteFly { add => StartCassetteFlyHooks.Add(value); remove => StartCassetteFlyHooks.Remove(value); }

    public delegate void orig_UpdateSprite(G.Player self);
    public delegate void hook_UpdateSprite(orig_UpdateSprite orig, G.Player self);
    public static readonly HookList<orig_UpdateSprite, hook_UpdateSprite> UpdateSpriteHooks = new(s => s.orig_UpdateSprite());
    public static event hook_UpdateSprite UpdateSprite { add => UpdateSpriteHooks.Add(value); remove => UpdateSpriteHooks.Remove(value); }
}

public static class Holdable {
    public delegate bool orig_Check(G.Holdable self, G.Player player);
    public delegate bool hook_Check(orig_Check orig, G.Holdable self, G.Player player);
    public static readonly HookList<orig_Check, hook_Check> CheckHooks = new((s, p0) => s.orig_Check(p0));
    public static event hook_Check Check { add => CheckHooks.Add(value); remove => CheckHooks.Remove(value); }
}

public static class Level {
    public delegate void orig_UnloadEntities(G.Level self, List<global::Monocle.Entity> entities);
    public delegate void hook_UnloadEntities(orig_UnloadEntities orig, G.Level self, List<global::Monocle.Entity> entities);
    public static readonly HookList<orig_UnloadEntities, hook_UnloadEntities> UnloadEntitiesHooks = new((s, e0) => s.orig_UnloadEntities(e0));
    public static event hook_UnloadEntities UnloadEntities { add => UnloadEntitiesHooks.Add(value); remove => UnloadEntitiesHooks.Remove(value); }
}

public static class PlayerHair {
    public delegate void orig_Render(G.PlayerHair self);
    public delegate void hook_Render(orig_Render orig, G.PlayerHair self);
    public static readonly HookList<orig_Render, hook_Render> RenderHooks = new(s => s.orig_Render());
    public static event hook_Render Render { add => RenderHooks.Add(value); remove => RenderHooks.Remove(value); }
}

public static class PlayerSprite {
    public delegate void orig_Render(G.PlayerSprite self);
    public delegate void hook_Render(orig_Render orig, G.PlayerSprite self);
    public static readonly HookList<orig_Render, hook_Render> RenderHooks = new(s => s.orig_Render());
    public static event hook_Render Render { add => RenderHooks.Add(value); remove => RenderHooks.Remove(value); }
}
