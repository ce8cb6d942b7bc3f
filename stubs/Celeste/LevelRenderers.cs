// Stand-in for the level's DisplacementRenderer (keeps the heat-haze bursts and runs them out) and GameplayBuffers (its render targets, no GPU).
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste;

public class DisplacementRenderer : Renderer {
    /// <summary>A ring of displacement that grows from RadiusFrom to RadiusTo over Duration seconds while fading.</summary>
    public class Burst {
        public Vector2 Position;
        public float Duration;
        public float Percent;
        public float RadiusFrom;
        public float RadiusTo;
        public float Alpha;
        public Ease.Easer AlphaEaser;
        public Ease.Easer RadiusEaser;
        public MTexture Texture;
        public Entity Follow;
        public Vector2 Origin;

        public float CurrentRadius => MathHelper.Lerp(RadiusFrom, RadiusTo, (RadiusEaser ?? Ease.Linear)(Percent));
        public float CurrentAlpha => Alpha * (1f - (AlphaEaser ?? Ease.Linear)(Percent));
        public Vector2 CurrentPosition => (Follow?.Position ?? Vector2.Zero) + Position;
    }

    public List<Burst> points = new();

    public bool HasDisplacement(Scene scene) => points.Count > 0;

    public Burst AddBurst(Vector2 position, float duration, float radiusFrom, float radiusTo, float alpha = 1f,
        Ease.Easer alphaEaser = null, Ease.Easer radiusEaser = null) {
        var burst = new Burst {
            Position = position, Duration = duration, RadiusFrom = radiusFrom, RadiusTo = radiusTo, Alpha = alpha,
            AlphaEaser = alphaEaser, RadiusEaser = radiusEaser,
        };
        points.Add(burst);
        return burst;
    }

    public override void Update(Scene scene) {
        foreach (Burst burst in points.ToArray()) {
            burst.Percent = burst.Duration <= 0f ? 1f : Math.Min(1f, burst.Percent + Engine.DeltaTime / burst.Duration);
            if (burst.Percent >= 1f) points.Remove(burst);
        }
    }
}

/// <summary>The level's render targets at gameplay size (stand-in targets: no GPU memory behind them).</summary>
public static class GameplayBuffers {
    public static VirtualRenderTarget Gameplay;
    public static VirtualRenderTarget Level;

    public static void Create() {
        Unload();
        Gameplay = VirtualContent.CreateRenderTarget("gameplay", 320, 180, true);
        Level = VirtualContent.CreateRenderTarget("level", 320, 180, true);
    }

    public static void Unload() {
        Gameplay?.Dispose();
        Level?.Dispose();
        Gameplay = Level = null;
    }
}
