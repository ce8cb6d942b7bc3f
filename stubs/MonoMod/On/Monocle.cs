// Stand-in for MonoMod's generated On.Monocle hook events.
using MonoMod;
using E = Monocle;

namespace On.Monocle;

public static class Component {
    public delegate void orig_Removed(E.Component self, E.Entity entity);
    public delegate void hook_Removed(orig_Removed orig, E.Component self, E.Entity entity);
    public static readonly HookList<orig_Removed, hook_Removed> RemovedHooks = new((s, e) => s.orig_Removed(e));
    public static event hook_Removed Removed { add => RemovedHooks.Add(value); remove => RemovedHooks.Remove(value); }

    public delegate void orig_EntityRemoved(E.Component self, E.Scene scene);
    public delegate void hook_EntityRemoved(orig_EntityRemoved orig, E.Component self, E.Scene scene);
    public static readonly HookList<orig_EntityRemoved, hook_EntityRemoved> EntityRemovedHooks = new((s, sc) => s.orig_EntityRemoved(sc));
    public static event hook_EntityRemoved EntityRemoved { add => EntityRemovedHooks.Add(value); remove => EntityRemovedHooks.Remove(value); }
}

public static class Coroutine {
    public delegate void orig_Cancel(E.Coroutine self);
    public delegate void hook_Cancel(orig_Cancel orig, E.Coroutine self);
    public static readonly HookList<orig_Cancel, hook_Cancel> CancelHooks = new(s => s.orig_Cancel());
    public static event hook_Cancel Cancel { add => CancelHooks.Add(value); remove => CancelHooks.Remove(value); }
}
