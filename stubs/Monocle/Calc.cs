// Stand-in for Monocle's Calc: the maths helpers the module calls, really computed.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Monocle;

public static class Calc {
    public static Random Random = new();
    private static readonly Stack<Random> randomStack = new();

    public const float Right = 0f;
    public const float Up = -MathHelper.PiOver2;
    public const float Left = MathHelper.Pi;
    public const float Down = MathHelper.PiOver2;
    public const float DtR = MathHelper.Pi / 180f;
    public const float RtD = 180f / MathHelper.Pi;
    public const float DegToRad = MathHelper.Pi / 180f;
    public const float HalfPI = MathHelper.PiOver2;
    public const float TAU = MathHelper.TwoPi;

    public static void PushRandom(int seed) { randomStack.Push(Random); Random = new Random(seed); }
    public static void PushRandom(Random random) { randomStack.Push(Random); Random = random; }
    public static void PushRandom() { randomStack.Push(Random); Random = new Random(); }
    public static void PopRandom() => Random = randomStack.Pop();

    public static T Choose<T>(this Random random, params T[] choices) => choices[random.Next(choices.Length)];
    public static T Choose<T>(this Random random, List<T> choices) => choices[random.Next(choices.Count)];
    public static int Range(this Random random, int min, int max) => min + random.Next(max - min);
    public static float Range(this Random random, float min, float max) => min + random.NextFloat(max - min);
    public static Vector2 Range(this Random random, Vector2 min, Vector2 max) => min + new Vector2(random.NextFloat(max.X - min.X), random.NextFloat(max.Y - min.Y));
    public static float NextFloat(this Random random) => (float)random.NextDouble();
    public static float NextFloat(this Random random, float max) => random.NextFloat() * max;
    public static float NextAngle(this Random random) => random.NextFloat() * MathHelper.TwoPi;
    public static bool Chance(this Random random, float chance) => random.NextFloat() < chance;
    public static int Facing(this Random random) => random.Next(2) == 0 ? -1 : 1;
    /// <summary>A random step of -1, 0 or 1 on each axis, never both 0.</summary>
    public static Vector2 ShakeVector(this Random random) {
        Vector2 v;
        do v = new Vector2(random.Next(-1, 2), random.Next(-1, 2)); while (v == Vector2.Zero);
        return v;
    }

    public static float Approach(float val, float target, float maxMove) =>
        val <= target ? Math.Min(val + maxMove, target) : Math.Max(val - maxMove, target);
    public static Vector2 Approach(Vector2 val, Vector2 target, float maxMove) {
        if (maxMove == 0f || val == target) return val;
        Vector2 diff = target - val;
        if (diff.Length() < maxMove) return target;
        diff.Normalize();
        return val + diff * maxMove;
    }
    public static float AngleApproach(float val, float target, float maxMove) {
        float diff = AngleDiff(val, target);
        return Math.Abs(diff) < maxMove ? target : val + MathHelper.Clamp(diff, -maxMove, maxMove);
    }
    public static float AngleLerp(float from, float to, float t) => from + AngleDiff(from, to) * t;
    public static float AngleDiff(float radiansA, float radiansB) {
        float diff = radiansB - radiansA;
        while (diff > MathHelper.Pi) diff -= MathHelper.TwoPi;
        while (diff <= -MathHelper.Pi) diff += MathHelper.TwoPi;
        return diff;
    }
    public static float AbsAngleDiff(float radiansA, float radiansB) => Math.Abs(AngleDiff(radiansA, radiansB));
    public static float WrapAngle(float angle) => AngleDiff(0f, angle);

    public static float Clamp(float value, float min, float max) => Math.Min(Math.Max(value, min), max);
    public static int Clamp(int value, int min, int max) => Math.Min(Math.Max(value, min), max);
    public static Vector2 Clamp(this Vector2 val, float minX, float minY, float maxX, float maxY) =>
        new(Clamp(val.X, minX, maxX), Clamp(val.Y, minY, maxY));
    public static float Map(float val, float min, float max, float newMin = 0f, float newMax = 1f) =>
        (val - min) / (max - min) * (newMax - newMin) + newMin;
    public static float ClampedMap(float val, float min, float max, float newMin = 0f, float newMax = 1f) =>
        MathHelper.Clamp((val - min) / (max - min), 0f, 1f) * (newMax - newMin) + newMin;
    public static float LerpClamp(float value1, float value2, float lerp) => MathHelper.Lerp(value1, value2, MathHelper.Clamp(lerp, 0f, 1f));
    public static float YoYo(float value) => value <= 0.5f ? value * 2f : 1f - (value - 0.5f) * 2f;
    public static float Snap(float value, float increment) => (float)Math.Round(value / increment) * increment;
    public static int Sign(this int value) => Math.Sign(value);
    public static int Sign(this float value) => Math.Sign(value);
    public static Vector2 Sign(this Vector2 vec) => new(Math.Sign(vec.X), Math.Sign(vec.Y));
    public static float Max(params float[] values) => values.Max();
    public static float Min(params float[] values) => values.Min();
    public static int Max(params int[] values) => values.Max();
    public static int Min(params int[] values) => values.Min();

    public static float Angle(this Vector2 vector) => (float)Math.Atan2(vector.Y, vector.X);
    public static float Angle(Vector2 from, Vector2 to) => (float)Math.Atan2(to.Y - from.Y, to.X - from.X);
    public static Vector2 AngleToVector(float angleRadians, float length) =>
        new((float)Math.Cos(angleRadians) * length, (float)Math.Sin(angleRadians) * length);
    public static Vector2 Rotate(this Vector2 vec, float angleRadians) => AngleToVector(vec.Angle() + angleRadians, vec.Length());
    public static Vector2 RotateTowards(this Vector2 vec, float targetAngleRadians, float maxMoveRadians) =>
        AngleToVector(AngleApproach(vec.Angle(), targetAngleRadians, maxMoveRadians), vec.Length());
    public static Vector2 SafeNormalize(this Vector2 vec) => SafeNormalize(vec, Vector2.Zero);
    public static Vector2 SafeNormalize(this Vector2 vec, float length) => SafeNormalize(vec, Vector2.Zero, length);
    public static Vector2 SafeNormalize(this Vector2 vec, Vector2 ifZero, float length = 1f) =>
        vec == Vector2.Zero ? ifZero * length : Vector2.Normalize(vec) * length;
    public static Vector2 Perpendicular(this Vector2 vector) => new(-vector.Y, vector.X);
    public static Vector2 XComp(this Vector2 vec) => new(vec.X, 0f);
    public static Vector2 Floor(this Vector2 val) => new((float)Math.Floor(val.X), (float)Math.Floor(val.Y));
    public static Vector2 Ceiling(this Vector2 val) => new((float)Math.Ceiling(val.X), (float)Math.Ceiling(val.Y));
    public static Vector2 Round(this Vector2 val) => new((float)Math.Round(val.X), (float)Math.Round(val.Y));
    public static Vector2 Abs(this Vector2 val) => new(Math.Abs(val.X), Math.Abs(val.Y));
    public static Vector2 FourWayNormal(this Vector2 vec) {
        if (vec == Vector2.Zero) return vec;
        vec = AngleToVector((float)Math.Round(vec.Angle() / MathHelper.PiOver2) * MathHelper.PiOver2, 1f);
        return new Vector2((float)Math.Round(vec.X), (float)Math.Round(vec.Y));
    }
    public static Vector2 EightWayNormal(this Vector2 vec) {
        if (vec == Vector2.Zero) return vec;
        vec = AngleToVector((float)Math.Round(vec.Angle() / MathHelper.PiOver4) * MathHelper.PiOver4, 1f);
        return new Vector2((float)Math.Round(vec.X, 4), (float)Math.Round(vec.Y, 4));
    }
    public static Vector2 ClosestPointOnLine(Vector2 lineA, Vector2 lineB, Vector2 closestTo) {
        Vector2 v = lineB - lineA;
        float t = MathHelper.Clamp(Vector2.Dot(closestTo - lineA, v) / Vector2.Dot(v, v), 0f, 1f);
        return lineA + v * t;
    }
    public static float ToRad(this float f) => f * DtR;
    public static float ToDeg(this float f) => f * RtD;

    public static byte HexToByte(char c) => (byte)"0123456789ABCDEF".IndexOf(char.ToUpperInvariant(c));
    public static Color HexToColor(string hex) {
        int offset = hex.Length >= 1 && hex[0] == '#' ? 1 : 0;
        if (hex.Length - offset < 6) return Color.White;
        int r = HexToByte(hex[offset]) * 16 + HexToByte(hex[offset + 1]);
        int g = HexToByte(hex[offset + 2]) * 16 + HexToByte(hex[offset + 3]);
        int b = HexToByte(hex[offset + 4]) * 16 + HexToByte(hex[offset + 5]);
        return new Color(r, g, b);
    }
    public static Color HexToColor(int hex) => new((hex >> 16) & 0xFF, (hex >> 8) & 0xFF, hex & 0xFF);
    public static Color HexToColorWithAlpha(string hex) {
        int offset = hex.Length >= 1 && hex[0] == '#' ? 1 : 0;
        int Byte(int i) => HexToByte(hex[offset + i]) * 16 + HexToByte(hex[offset + i + 1]);
        return (hex.Length - offset) switch {
            2 => new Color(Byte(0), Byte(0), Byte(0), Byte(0)),
            6 => new Color(Byte(0), Byte(2), Byte(4)),
            8 => new Color(Byte(0), Byte(2), Byte(4), Byte(6)),
            _ => Color.White,
        };
    }
    public static string ShortHash(this int number) => number.ToString("x");

    /// <summary>
    /// Prints each value to the console here; Monocle's Log writes each value through
    /// System.Diagnostics.Debug instead, so this output appears in a different place.
    /// </summary>
    public static void Log(params object[] obj) {
        foreach (object o in obj) Console.WriteLine(o?.ToString() ?? "null");
    }
}
