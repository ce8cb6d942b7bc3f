// Stand-in for the game's small effects: Dust and SlashFx bursts, trails, speed rings, debris and summit confetti.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste;

/// <summary>Puffs of dust emitted into the level's particle systems.</summary>
public static class Dust {
    public static void Burst(Vector2 position, float direction, int count = 1, ParticleType particleType = null) {
        if (Engine.Scene is Level level && level.Particles != null)
            level.Particles.Emit(particleType ?? ParticleTypes.Dust, count, position, Vector2.One * 4f, direction);
    }

    public static void BurstFG(Vector2 position, float direction, int count = 1, float range = 4f, ParticleType particleType = null) {
        if (Engine.Scene is Level level && level.ParticlesFG != null)
            level.ParticlesFG.Emit(particleType ?? ParticleTypes.Dust, count, position, Vector2.One * range, direction);
    }
}

/// <summary>A short slash streak left where something was cut through.</summary>
public class SlashFx : Entity {
    public Vector2 Direction;
    public float life = 0.2f;

    public static SlashFx Burst(Vector2 position, float direction) {
        var fx = new SlashFx { Position = position, Direction = Calc.AngleToVector(direction, 1f), Depth = -100 };
        Engine.Scene?.Add(fx);
        return fx;
    }

    public override void Update() {
        base.Update();
        if ((life -= Engine.DeltaTime) <= 0f) RemoveSelf();
    }
}

/// <summary>After-images of moving entities; drawing them is the renderer's, so nothing is kept.</summary>
public static class TrailManager {
    public static void Add(Entity entity, Color color, float duration = 1f, bool frozenUpdate = false, bool useRawDeltaTime = false) { }
    public static void Add(Entity entity, Vector2 scale, Color color, float duration = 1f) { }
}

/// <summary>A ring that flashes where something reaches high speed, then goes.</summary>
[Pooled]
[Tracked]
public class SpeedRing : Entity {
    public float Angle;
    public Color Color;
    public float life;

    public SpeedRing Init(Vector2 position, float angle, Color color) {
        Position = position;
        Angle = angle;
        Color = color;
        life = 0.5f;
        Active = Visible = true;
        return this;
    }

    public override void Update() {
        base.Update();
        if ((life -= Engine.DeltaTime) <= 0f) RemoveSelf();
    }
}

/// <summary>A chunk of broken tile that flies off, falls and disappears.</summary>
[Pooled]
public class Debris : Actor {
    public char tileset;
    public Vector2 speed;
    public float lifeTimer;

    public Debris() : base(Vector2.Zero) => Collider = new Hitbox(4f, 4f, -2f, -2f);

    /// <summary>
    /// playSound is ignored here, and only position, speed and lifetime are set; in the game, Init
    /// also picks the chunk's image and its impact sound from the tileset character.
    /// </summary>
    public Debris Init(Vector2 pos, char tileset, bool playSound = true) {
        Position = pos;
        this.tileset = tileset;
        speed = Vector2.Zero;
        lifeTimer = Calc.Random.Range(0.6f, 2.6f);
        return this;
    }

    public Debris BlastFrom(Vector2 from) {
        float length = Calc.Random.Range(30, 40);
        speed = (Position - from).SafeNormalize(length);
        speed = Calc.Rotate(speed, Calc.Random.Range(-MathHelper.Pi / 12f, MathHelper.Pi / 12f));
        return this;
    }

    public override void Update() {
        base.Update();
        speed.Y = Calc.Approach(speed.Y, 100f, 400f * Engine.DeltaTime);
        MoveH(speed.X * Engine.DeltaTime, _ => speed.X *= -0.8f);
        MoveV(speed.Y * Engine.DeltaTime, _ => speed.Y *= -0.6f);
        if ((lifeTimer -= Engine.DeltaTime) <= 0f) RemoveSelf();
    }
}

/// <summary>The summit checkpoint; its confetti is borrowed as a celebration effect.</summary>
public class SummitCheckpoint : Entity {
    /// <summary>A burst of confetti pieces that fly up, fall and fade over a few seconds.</summary>
    public class ConfettiRenderer : Entity {
        public struct Particle {
            public Vector2 Position;
            public Vector2 Speed;
            public Color Color;
            public float Timer;
            public float Duration;
        }

        public static readonly Color[] confettiColors = { Calc.HexToColor("fe2074"), Calc.HexToColor("205efe"), Calc.HexToColor("cefe20") };
        public Particle[] particles = new Particle[30];

        public ConfettiRenderer(Vector2 position) : base(position) {
            Depth = -10010;
            for (int i = 0; i < particles.Length; i++) {
                particles[i].Position = Position + new Vector2(Calc.Random.Range(-3f, 3f), Calc.Random.Range(-3f, 3f));
                particles[i].Color = confettiColors[Calc.Random.Next(confettiColors.Length)];
                particles[i].Speed = Calc.AngleToVector(-MathHelper.PiOver2 + Calc.Random.Range(-0.5f, 0.5f), Calc.Random.Range(140f, 220f));
                particles[i].Duration = Calc.Random.Range(2f, 4f);
            }
        }

        public override void Update() {
            base.Update();
            bool alive = false;
            for (int i = 0; i < particles.Length; i++) {
                particles[i].Position += particles[i].Speed * Engine.DeltaTime;
                particles[i].Speed.X = Calc.Approach(particles[i].Speed.X, 0f, 80f * Engine.DeltaTime);
                particles[i].Speed.Y = Calc.Approach(particles[i].Speed.Y, 20f, 500f * Engine.DeltaTime);
                particles[i].Timer += Engine.DeltaTime;
                alive |= particles[i].Timer < particles[i].Duration;
            }
            if (!alive) RemoveSelf();
        }
    }
}
