// Stand-in for the game's Input: the virtual buttons and sticks, each bound to one keyboard key the host can hold.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Monocle;

namespace Celeste;

public static class Input {
    public static readonly VirtualButton Jump = new(0.08f, Keys.C);
    public static readonly VirtualButton Dash = new(0.08f, Keys.X);
    public static readonly VirtualButton Grab = new(0f, Keys.Z);
    public static readonly VirtualButton Talk = new(0.1f, Keys.T);
    public static readonly VirtualButton CrouchDash = new(0.08f, Keys.V);
    public static readonly VirtualButton Pause = new(0f, Keys.Enter);
    public static readonly VirtualButton ESC = new(0.1f, Keys.Escape);
    public static readonly VirtualButton QuickRestart = new(0f, Keys.R);
    public static readonly VirtualButton MenuConfirm = new(0f, Keys.Space);
    public static readonly VirtualButton MenuCancel = new(0f, Keys.Back);
    public static readonly VirtualButton MenuJournal = new(0f, Keys.Tab);
    public static readonly VirtualButton MenuUp = new(0f, Keys.Up);
    public static readonly VirtualButton MenuDown = new(0f, Keys.Down);
    public static readonly VirtualButton MenuLeft = new(0f, Keys.Left);
    public static readonly VirtualButton MenuRight = new(0f, Keys.Right);
    public static readonly VirtualIntegerAxis MoveX = new(false);
    public static readonly VirtualIntegerAxis MoveY = new(true);
    public static readonly VirtualJoystick Aim = new(true);
    public static readonly VirtualJoystick Feather = new(true);
    public static int Grab_Toggle => 0;

    public static bool GrabCheck => Grab.Check;
    public static bool DashPressed => Dash.Pressed;
    public static bool CrouchDashPressed => CrouchDash.Pressed;

    public static Vector2 GetAimVector(Facings defaultFacing = Facings.Right) =>
        Aim.Value == Vector2.Zero ? Vector2.UnitX * (int)defaultFacing : Aim.Value;

    public static void Rumble(RumbleStrength strength, RumbleLength length) { }
}

public enum RumbleStrength { Light, Medium, Strong, Climb }
public enum RumbleLength { Short, Medium, Long, FullSecond }
