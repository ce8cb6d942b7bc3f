// Stand-in for the game's Input: the virtual buttons and sticks, each bound to one keyboard key the host can hold.
using System.Linq;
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
    public enum PrefixMode { Latest, Attached }
    /// <summary>The index of the gamepad the game reads (the host plays on the keyboard; it stays 0).</summary>
    public static int gamepad;
    public static int Gamepad { get => gamepad; set => gamepad = value; }

    public static bool GrabCheck => Grab.Check;
    public static bool DashPressed => Dash.Pressed;
    public static bool CrouchDashPressed => CrouchDash.Pressed;

    public static Vector2 GetAimVector(Facings defaultFacing = Facings.Right) =>
        Aim.Value == Vector2.Zero ? Vector2.UnitX * (int)defaultFacing : Aim.Value;

    public static void Rumble(RumbleStrength strength, RumbleLength length) { }

    /// <summary>Whether prompts show controller buttons (the controller has focus).</summary>
    public static bool GuiInputController(PrefixMode mode = PrefixMode.Latest) => MInput.ControllerHasFocus;

    /// <summary>The first key a button is bound to.</summary>
    public static Keys FirstKey(VirtualButton button) => button.Keys.FirstOrDefault();

    /// <summary>The prompt icon of a button's key, or the fallback icon when it has none.</summary>
    public static MTexture GuiButton(VirtualButton button, string fallback = "controls/keyboard/oemquestion") =>
        GuiButton(button, PrefixMode.Latest, fallback);
    public static MTexture GuiButton(VirtualButton button, PrefixMode mode, string fallback = "controls/keyboard/oemquestion") =>
        button.Keys.Count == 0 ? GFX.Gui[fallback] : GFX.Gui["controls/keyboard/" + FirstKey(button).ToString().ToLowerInvariant()];

}

public enum RumbleStrength { Light, Medium, Strong, Climb }
public enum RumbleLength { Short, Medium, Long, FullSecond }
