// Stand-in for MonoMod's generated On.Celeste hook events of the game's map entities.
using MonoMod;
using G = Celeste;

namespace On.Celeste;

public static class Spikes {
    public delegate void orig_OnCollide(G.Spikes self, G.Player player);
    public delegate void hook_OnCollide(orig_OnCollide orig, G.Spikes self, G.Player player);
    public static readonly HookList<orig_OnCollide, hook_OnCollide> OnCollideHooks = new((s, p) => s.orig_OnCollide(p));
    public static event hook_OnCollide OnCollide { add => OnCollideHooks.Add(value); remove => OnCollideHooks.Remove(value); }
}

public static class CrystalStaticSpinner {
    public delegate void orig_OnPlayer(G.CrystalStaticSpinner self, G.Player player);
    public delegate void hook_OnPlayer(orig_OnPlayer orig, G.CrystalStaticSpinner self, G.Player player);
    public static readonly HookList<orig_OnPlayer, hook_OnPlayer> OnPlayerHooks = new((s, p) => s.orig_OnPlayer(p));
    public static event hook_OnPlayer OnPlayer { add => OnPlayerHooks.Add(value); remove => OnPlayerHooks.Remove(value); }
}

public static class TrackSpinner {
    public delegate void orig_Awake(G.TrackSpinner self, global::Monocle.Scene scene);
    public delegate void hook_Awake(orig_Awake orig, G.TrackSpinner self, global::Monocle.Scene scene);
    public static readonly HookList<orig_Awake, hook_Awake> AwakeHooks = new((s, sc) => s.orig_Awake(sc));
    public static event hook_Awake Awake { add => AwakeHooks.Add(value); remove => AwakeHooks.Remove(value); }
}

public static class RotateSpinner {
    public delegate void orig_Awake(G.RotateSpinner self, global::Monocle.Scene scene);
    public delegate void hook_Awake(orig_Awake orig, G.RotateSpinner self, global::Monocle.Scene scene);
    public static readonly HookList<orig_Awake, hook_Awake> AwakeHooks = new((s, sc) => s.orig_Awake(sc));
    public static event hook_Awake Awake { add => AwakeHooks.Add(value); remove => AwakeHooks.Remove(value); }
}

public static class Key {
    public delegate void orig_RegisterUsed(G.Key self);
    public delegate void hook_RegisterUsed(orig_RegisterUsed orig, G.Key self);
    public static readonly HookList<orig_RegisterUsed, hook_RegisterUsed> RegisterUsedHooks = new(s => s.orig_RegisterUsed());
    public static event hook_RegisterUsed RegisterUsed { add => RegisterUsedHooks.Add(value); remove => RegisterUsedHooks.Remove(value); }
}

public static class Strawberry {
    public delegate void orig_OnCollect(G.Strawberry self);
    public delegate void hook_OnCollect(orig_OnCollect orig, G.Strawberry self);
    public static readonly HookList<orig_OnCollect, hook_OnCollect> OnCollectHooks = new(s => s.orig_OnCollect());
    public static event hook_OnCollect OnCollect { add => OnCollectHooks.Add(value); remove => OnCollectHooks.Remove(value); }
}
