// Stand-in for Monocle's MInput and virtual inputs: the host holds keys and sets the stick; buttons read them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Monocle;

public static class MInput {
    public static KeyboardData Keyboard { get; } = new();
    /// <summary>The left stick (or arrows) the host sets: x and y in -1..1.</summary>
    public static Vector2 Stick;
    public static bool Disabled;
    /// <summary>Game pads: none is plugged into the host, so they read as idle.</summary>
    public static GamePadData[] GamePads { get; } = Enumerable.Range(0, 4).Select(i => new GamePadData(i)).ToArray();
    public static MouseData Mouse { get; } = new();
    public static bool ControllerHasFocus => false;
    internal static readonly List<VirtualInput> VirtualInputs = new();

    public static void Update() {
        Keyboard.Update();
        Mouse.Update();
        foreach (VirtualInput input in VirtualInputs.ToArray()) input.Update();
    }

    public class KeyboardData {
        private readonly HashSet<Keys> held = new();
        private readonly HashSet<Keys> current = new();
        private readonly HashSet<Keys> previous = new();

        /// <summary>Holds or lets go of a key; it takes effect on the next frame's update.</summary>
        public void Hold(Keys key, bool down) {
            if (down) held.Add(key);
            else held.Remove(key);
        }

        internal void Update() {
            previous.Clear();
            previous.UnionWith(current);
            current.Clear();
            current.UnionWith(held);
        }

        public bool Check(Keys key) => !Disabled && current.Contains(key);
        public bool Pressed(Keys key) => !Disabled && current.Contains(key) && !previous.Contains(key);
        public bool Released(Keys key) => !Disabled && !current.Contains(key) && previous.Contains(key);
        public bool Check(Keys keyA, Keys keyB) => Check(keyA) || Check(keyB);
        public bool Pressed(Keys keyA, Keys keyB) => Pressed(keyA) || Pressed(keyB);
        public Keys[] PressedKeys => current.Where(k => !previous.Contains(k)).ToArray();
    }
}

/// <summary>A game pad that is not plugged in: no button is down, sticks and triggers rest at zero.</summary>
public class GamePadData {
    public int PlayerIndex;
    public bool Attached => false;
    public GamePadData(int playerIndex) => PlayerIndex = playerIndex;
    public bool Check(Buttons button) => false;
    public bool Pressed(Buttons button) => false;
    public bool Released(Buttons button) => false;
    public Vector2 GetLeftStick() => Vector2.Zero;
    public Vector2 GetRightStick() => Vector2.Zero;
    public float LeftStickHorizontal(float deadzone) => 0f;
    public float LeftStickVertical(float deadzone) => 0f;
    public float RightStickHorizontal(float deadzone) => 0f;
    public float RightStickVertical(float deadzone) => 0f;
    public bool LeftTriggerCheck(float threshold) => false;
    public bool RightTriggerCheck(float threshold) => false;
}

/// <summary>The host has no mouse: no button is down unless held through Hold (taking effect on the next frame's update).</summary>
public class MouseData {
    public Vector2 Position;
    private bool heldLeft, heldRight, left, right, prevLeft, prevRight;
    public void Hold(bool leftButton, bool rightButton) { heldLeft = leftButton; heldRight = rightButton; }
    internal void Update() { prevLeft = left; prevRight = right; left = heldLeft; right = heldRight; }
    public bool CheckLeftButton => !MInput.Disabled && left;
    public bool CheckRightButton => !MInput.Disabled && right;
    public bool PressedLeftButton => CheckLeftButton && !prevLeft;
    public bool PressedRightButton => CheckRightButton && !prevRight;
}

/// <summary>The keys and game pad buttons bound to one action.</summary>
public class Binding : IEnumerable {
    public List<Keys> Keyboard = new();
    public List<Buttons> Controller = new();

    public bool Add(params Keys[] keys) {
        bool added = false;
        foreach (Keys key in keys)
            if (!Keyboard.Contains(key)) { Keyboard.Add(key); added = true; }
        return added;
    }

    public bool Add(params Buttons[] buttons) {
        bool added = false;
        foreach (Buttons button in buttons)
            if (!Controller.Contains(button)) { Controller.Add(button); added = true; }
        return added;
    }

    public IEnumerator GetEnumerator() => Keyboard.Cast<object>().Concat(Controller.Cast<object>()).GetEnumerator();
}

public abstract class VirtualInput {
    protected VirtualInput() => MInput.VirtualInputs.Add(this);
    public void Deregister() => MInput.VirtualInputs.Remove(this);
    public abstract void Update();
}

/// <summary>A button bound to keys: checked while any of them is held, pressed on the frame one goes down (kept for BufferTime).</summary>
public class VirtualButton : VirtualInput {
    public List<Keys> Keys = new();
    public float BufferTime;
    public bool Repeating;
    private float bufferCounter;
    private bool consumed;

    public VirtualButton(float bufferTime = 0f) => BufferTime = bufferTime;
    public VirtualButton(float bufferTime, params Keys[] keys) : this(bufferTime) => Keys.AddRange(keys);
    /// <summary>A button read from a binding's keys (the list is shared, so later changes to the binding count).</summary>
    public VirtualButton(Binding binding, int gamepadIndex, float bufferTime, float triggerThreshold) : this(bufferTime) => Keys = binding.Keyboard;

    public override void Update() {
        consumed = false;
        bufferCounter -= Engine.DeltaTime;
        if (Keys.Any(k => MInput.Keyboard.Pressed(k))) bufferCounter = BufferTime;
        else if (!Check) bufferCounter = 0f;
    }

    public bool Check => !MInput.Disabled && Keys.Any(k => MInput.Keyboard.Check(k));
    public bool Pressed => !MInput.Disabled && !consumed && (bufferCounter > 0f || Keys.Any(k => MInput.Keyboard.Pressed(k)));
    public bool Released => !MInput.Disabled && Keys.Any(k => MInput.Keyboard.Released(k));

    public void ConsumeBuffer() => bufferCounter = 0f;
    public void ConsumePress() { bufferCounter = 0f; consumed = true; }
    public void SetRepeat(float repeatTime) => Repeating = true;
    public void SetRepeat(float firstRepeatTime, float multiRepeatTime) => Repeating = true;

    public static implicit operator bool(VirtualButton button) => button.Check;
}

/// <summary>A stick read from MInput.Stick.</summary>
public class VirtualJoystick : VirtualInput {
    public Vector2 Value { get; private set; }
    public Vector2 PreviousValue { get; private set; }
    public bool Normalized;
    public bool InvertedX;
    public bool InvertedY;

    public VirtualJoystick(bool normalized = false) => Normalized = normalized;

    public override void Update() {
        PreviousValue = Value;
        Vector2 v = MInput.Disabled ? Vector2.Zero : MInput.Stick;
        if (InvertedX) v.X = -v.X;
        if (InvertedY) v.Y = -v.Y;
        Value = Normalized ? v.SafeNormalize() : v;
    }

    /// <summary>One direction of the stick: checked past a threshold, pressed on the frame it gets there.</summary>
    public class Direction {
        private readonly VirtualJoystick stick;
        private readonly Vector2 dir;
        internal Direction(VirtualJoystick stick, Vector2 dir) { this.stick = stick; this.dir = dir; }
        public bool Check(int gamepadIndex, float threshold) => Vector2.Dot(stick.Value, dir) >= threshold;
        public bool Pressed(int gamepadIndex, float threshold) =>
            Vector2.Dot(stick.Value, dir) >= threshold && Vector2.Dot(stick.PreviousValue, dir) < threshold;
    }

    public Direction Left => new(this, -Vector2.UnitX);
    public Direction Right => new(this, Vector2.UnitX);
    public Direction Up => new(this, -Vector2.UnitY);
    public Direction Down => new(this, Vector2.UnitY);

    public static implicit operator Vector2(VirtualJoystick joystick) => joystick.Value;
}

/// <summary>One axis of MInput.Stick as -1, 0 or 1.</summary>
public class VirtualIntegerAxis : VirtualInput {
    public bool Vertical;
    public bool Inverted;
    public int Value;
    public int PreviousValue;

    public VirtualIntegerAxis(bool vertical = false) => Vertical = vertical;

    public override void Update() {
        PreviousValue = Value;
        float v = MInput.Disabled ? 0f : Vertical ? MInput.Stick.Y : MInput.Stick.X;
        Value = Math.Sign(Math.Abs(v) < 0.3f ? 0f : v) * (Inverted ? -1 : 1);
    }

    public static implicit operator int(VirtualIntegerAxis axis) => axis.Value;
}
