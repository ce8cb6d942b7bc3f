// Stand-in for Monocle's MInput and virtual inputs: the host holds keys and sets the stick; buttons read them.
using System;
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
    internal static readonly List<VirtualInput> VirtualInputs = new();

    public static void Update() {
        Keyboard.Update();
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

    public static implicit operator float(VirtualIntegerAxis axis) => axis.Value;
}
