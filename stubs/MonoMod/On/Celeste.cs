// Stand-in for MonoMod's generated On.Celeste hook events.
using MonoMod;
using G = Celeste;

namespace On.Celeste;

public static class Player {
    public delegate void orig_Jump(G.Player self, bool particles, bool playSfx);
    public delegate void hook_Jump(orig_Jump orig, G.Player self, bool particles, bool playSfx);
    public static readonly HookList<orig_Jump, hook_Jump> JumpHooks = new((s, p, sfx) => s.orig_Jump(p, sfx));
    public static event hook_Jump Jump { add => JumpHooks.Add(value); remove => JumpHooks.Remove(value); }

    public delegate bool orig_RefillDash(G.Player self);
    public delegate bool hook_RefillDash(orig_RefillDash orig, G.Player self);
    public static readonly HookList<orig_RefillDash, hook_RefillDash> RefillDashHooks = new(s => s.orig_RefillDash());
    public static event hook_RefillDash RefillDash { add => RefillDashHooks.Add(value); remove => RefillDashHooks.Remove(value); }

    public delegate G.PlayerDeadBody orig_Die(G.Player self, Microsoft.Xna.Framework.Vector2 direction, bool evenIfInvincible, bool registerDeathInStats);
    public delegate G.PlayerDeadBody hook_Die(orig_Die orig, G.Player self, Microsoft.Xna.Framework.Vector2 direction, bool evenIfInvincible, bool registerDeathInStats);
    public static readonly HookList<orig_Die, hook_Die> DieHooks = new((s, d, e, r) => s.orig_Die(d, e, r));
    public static event hook_Die Die { add => DieHooks.Add(value); remove => DieHooks.Remove(value); }
}
