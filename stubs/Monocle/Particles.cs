// Stand-in for Monocle's ParticleType, Particle and ParticleSystem: particles really move, age and die; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Monocle;

/// <summary>How a kind of particle starts (colour, speed, direction, life, size, spin) and changes as it ages.</summary>
public class ParticleType {
    public enum ColorModes { Static, Choose, Blink, Fade }
    public enum FadeModes { None, Linear, Late, InAndOut }
    public enum RotationModes { None, Random, SameAsDirection }

    public MTexture Source;
    public Chooser<MTexture> SourceChooser;
    public Color Color = Color.White;
    public Color Color2 = Color.White;
    public ColorModes ColorMode;
    public FadeModes FadeMode;
    public float SpeedMin;
    public float SpeedMax;
    public float SpeedMultiplier = 1f;
    public Vector2 Acceleration;
    public float Friction;
    public float Direction;
    public float DirectionRange;
    public float LifeMin;
    public float LifeMax;
    public float Size = 2f;
    public float SizeRange;
    public float SpinMin;
    public float SpinMax;
    public bool SpinFlippedChance;
    public RotationModes RotationMode;
    public bool ScaleOut;
    public bool UseActualDeltaTime;

    public ParticleType() { }

    public ParticleType(ParticleType copy) {
        Source = copy.Source;
        SourceChooser = copy.SourceChooser;
        Color = copy.Color;
        Color2 = copy.Color2;
        ColorMode = copy.ColorMode;
        FadeMode = copy.FadeMode;
        SpeedMin = copy.SpeedMin;
        SpeedMax = copy.SpeedMax;
        SpeedMultiplier = copy.SpeedMultiplier;
        Acceleration = copy.Acceleration;
        Friction = copy.Friction;
        Direction = copy.Direction;
        DirectionRange = copy.DirectionRange;
        LifeMin = copy.LifeMin;
        LifeMax = copy.LifeMax;
        Size = copy.Size;
        SizeRange = copy.SizeRange;
        SpinMin = copy.SpinMin;
        SpinMax = copy.SpinMax;
        SpinFlippedChance = copy.SpinFlippedChance;
        RotationMode = copy.RotationMode;
        ScaleOut = copy.ScaleOut;
        UseActualDeltaTime = copy.UseActualDeltaTime;
    }

    /// <summary>Fills a particle at a position, moving in a direction (radians) within DirectionRange.</summary>
    public Particle Create(ref Particle particle, Vector2 position, Color color, float direction) {
        particle.Type = this;
        particle.Active = true;
        particle.Position = position;
        particle.Source = SourceChooser != null ? SourceChooser.Choose() : Source ?? Draw.Pixel;
        particle.Size = SizeRange != 0f ? Size - SizeRange / 2f + Calc.Random.NextFloat(SizeRange) : Size;
        particle.StartSize = particle.Size;
        particle.StartColor = particle.Color = ColorMode == ColorModes.Choose && Calc.Random.Next(2) == 0 ? Color2 : color;
        float angle = direction - DirectionRange / 2f + Calc.Random.NextFloat() * DirectionRange;
        particle.Speed = Calc.AngleToVector(angle, Calc.Random.Range(SpeedMin, SpeedMax));
        particle.StartLife = particle.Life = Calc.Random.Range(LifeMin, LifeMax);
        particle.Rotation = RotationMode switch {
            RotationModes.Random => Calc.Random.NextAngle(),
            RotationModes.SameAsDirection => angle,
            _ => 0f,
        };
        particle.Spin = Calc.Random.Range(SpinMin, SpinMax);
        if (SpinFlippedChance) particle.Spin *= Calc.Random.Facing();
        particle.ColorSwitchTimer = 0f;
        particle.ColorSwitch = false;
        return particle;
    }

    public Particle Create(ref Particle particle, Vector2 position) => Create(ref particle, position, Color, Direction);
    public Particle Create(ref Particle particle, Vector2 position, float direction) => Create(ref particle, position, Color, direction);
    public Particle Create(ref Particle particle, Vector2 position, Color color) => Create(ref particle, position, color, Direction);
}

/// <summary>One live particle: it moves by Speed, slows by Friction, speeds by Acceleration, and dies when its Life runs out.</summary>
public struct Particle {
    public ParticleType Type;
    public MTexture Source;
    public bool Active;
    public Color Color;
    public Color StartColor;
    public Vector2 Position;
    public Vector2 Speed;
    public float Size;
    public float StartSize;
    public float Life;
    public float StartLife;
    public float ColorSwitchTimer;
    public bool ColorSwitch;
    public float Rotation;
    public float Spin;

    public void Update(float? delta = null) {
        float dt = delta ?? (Type.UseActualDeltaTime ? Engine.RawDeltaTime : Engine.DeltaTime);
        Life -= dt;
        if (Life <= 0f) {
            Active = false;
            return;
        }
        float ease = StartLife > 0f ? Life / StartLife : 0f;
        if (Type.RotationMode == ParticleType.RotationModes.SameAsDirection) {
            if (Speed != Vector2.Zero) Rotation = Speed.Angle();
        } else Rotation += Spin * dt;
        float alpha = Type.FadeMode switch {
            ParticleType.FadeModes.Linear => ease,
            ParticleType.FadeModes.Late => Math.Min(1f, ease / 0.25f),
            ParticleType.FadeModes.InAndOut => ease > 0.75f ? 1f - (ease - 0.75f) / 0.25f : ease < 0.25f ? ease / 0.25f : 1f,
            _ => 1f,
        };
        if (Type.ColorMode == ParticleType.ColorModes.Blink) {
            ColorSwitchTimer -= dt;
            if (ColorSwitchTimer <= 0f) {
                ColorSwitchTimer += 0.1f;
                ColorSwitch = !ColorSwitch;
            }
            Color = (ColorSwitch ? Type.Color : Type.Color2) * alpha;
        } else if (Type.ColorMode == ParticleType.ColorModes.Fade) {
            Color = Color.Lerp(Type.Color2, StartColor, ease) * alpha;
        } else Color = StartColor * alpha;
        Position += Speed * dt;
        Speed += Type.Acceleration * dt;
        Speed = Calc.Approach(Speed, Vector2.Zero, Type.Friction * dt);
        if (Type.SpeedMultiplier != 1f) Speed *= (float)Math.Pow(Type.SpeedMultiplier, dt);
        if (Type.ScaleOut) Size = StartSize * Ease.CubeOut(ease);
    }

    /// <summary>
    /// Drawing a particle does nothing in this stub; Monocle's Particle.Render draws its Source at
    /// Position with its Color, Rotation and Size.
    /// </summary>
    public void Render() { }
}

/// <summary>Keeps up to a number of particles; Emit starts them (the oldest slot is reused when full), Update ages them.</summary>
public class ParticleSystem : Entity {
    public Particle[] particles;
    private int nextSlot;

    public ParticleSystem(int depth, int maxParticles) {
        particles = new Particle[maxParticles];
        Depth = depth;
    }

    /// <summary>How many particles are alive.</summary>
    public int ActiveCount => particles.Count(p => p.Active);

    public void Clear() {
        for (int i = 0; i < particles.Length; i++) particles[i].Active = false;
    }

    public override void Update() {
        for (int i = 0; i < particles.Length; i++)
            if (particles[i].Active) particles[i].Update();
    }

    /// <summary>
    /// Nothing is drawn in this stub; Monocle's ParticleSystem.Render renders each active particle,
    /// so here particles only move, age and die through Update.
    /// </summary>
    public override void Render() { }

    private ref Particle Slot() {
        ref Particle p = ref particles[nextSlot];
        nextSlot = (nextSlot + 1) % particles.Length;
        return ref p;
    }

    private static Vector2 Spread(Vector2 position, Vector2 positionRange) =>
        position + new Vector2(Calc.Random.Range(-positionRange.X, positionRange.X), Calc.Random.Range(-positionRange.Y, positionRange.Y));

    public void Emit(ParticleType type, Vector2 position) => type.Create(ref Slot(), position);
    public void Emit(ParticleType type, Vector2 position, float direction) => type.Create(ref Slot(), position, direction);
    public void Emit(ParticleType type, Vector2 position, Color color) => type.Create(ref Slot(), position, color);
    public void Emit(ParticleType type, Vector2 position, Color color, float direction) => type.Create(ref Slot(), position, color, direction);

    public void Emit(ParticleType type, int amount, Vector2 position, Vector2 positionRange) {
        for (int i = 0; i < amount; i++) Emit(type, Spread(position, positionRange));
    }
    public void Emit(ParticleType type, int amount, Vector2 position, Vector2 positionRange, float direction) {
        for (int i = 0; i < amount; i++) Emit(type, Spread(position, positionRange), direction);
    }
    public void Emit(ParticleType type, int amount, Vector2 position, Vector2 positionRange, Color color) {
        for (int i = 0; i < amount; i++) Emit(type, Spread(position, positionRange), color);
    }
    public void Emit(ParticleType type, int amount, Vector2 position, Vector2 positionRange, Color color, float direction) {
        for (int i = 0; i < amount; i++) Emit(type, Spread(position, positionRange), color, direction);
    }
}
