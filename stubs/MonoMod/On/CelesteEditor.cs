// Stand-in for MonoMod's generated On.Celeste.Editor hook events (the debug map editor).
using Microsoft.Xna.Framework;
using MonoMod;
using G = Celeste.Editor;

namespace On.Celeste.Editor;

public static class MapEditor {
    public delegate void orig_LoadLevel(G.MapEditor self, G.LevelTemplate level, Vector2 at);
    public delegate void hook_LoadLevel(orig_LoadLevel orig, G.MapEditor self, G.LevelTemplate level, Vector2 at);
    public static readonly HookList<orig_LoadLevel, hook_LoadLevel> LoadLevelHooks = new((s, l, at) => s.orig_LoadLevel(l, at));
    public static event hook_LoadLevel LoadLevel { add => LoadLevelHooks.Add(value); remove => LoadLevelHooks.Remove(value); }
}
