// Stand-in for MonoMod's generated IL.Celeste hook events of the game's text, menu and cutscene classes: kept, never applied.
using MonoMod.Cil;

namespace IL.Celeste;

public static class TalkComponent {
    public static class TalkComponentUI {
        public static event ILContext.Manipulator Render;
    }
}
