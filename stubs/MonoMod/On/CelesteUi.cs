// Stand-in for MonoMod's generated On.Celeste hook events of the game's text, menu and cutscene classes.
using MonoMod;
using G = Celeste;

namespace On.Celeste;

public static class Textbox {
    public delegate void orig_Update(G.Textbox self);
    public delegate void hook_Update(orig_Update orig, G.Textbox self);
    public static readonly HookList<orig_Update, hook_Update> UpdateHooks = new(s => s.orig_Update());
    public static event hook_Update Update { add => UpdateHooks.Add(value); remove => UpdateHooks.Remove(value); }
}
