// Stand-in for MonoMod's generated IL.Celeste hook events of the player, level and solids: each keeps its handlers, never applied.
using MonoMod.Cil;

namespace IL.Celeste;

public static class Player {
    public static event ILContext.Manipulator BeforeDownTransition;
    public static event ILContext.Manipulator BeforeUpTransition;
    public static event ILContext.Manipulator DashUpdate;
    public static event ILContext.Manipulator HiccupJump;
    public static event ILContext.Manipulator NormalUpdate;
    public static event ILContext.Manipulator OnCollideH;
    public static event ILContext.Manipulator OnCollideV;
    public static event ILContext.Manipulator Render;
    public static event ILContext.Manipulator SwimUpdate;
    public static event ILContext.Manipulator UpdateHair;
    public static event ILContext.Manipulator UpdateSprite;
}

public static class Level {
    public static event ILContext.Manipulator Render;
}

public static class Solid {
    public static event ILContext.Manipulator MoveVExact;
}
