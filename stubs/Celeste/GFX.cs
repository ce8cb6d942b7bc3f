// Stand-in for the game's graphics registry (GFX: atlases, sprite bank, effects), its shared ParticleTypes and the
// BeforeRenderHook component.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace Celeste;

public static class GFX {
    public static Atlas Game { get; } = new("Gameplay");
    public static Atlas Gui { get; } = new("Gui");
    /// <summary>Sprites by id, defined in the module's Graphics/Sprites.xml (see SpriteBank).</summary>
    public static SpriteBank SpriteBank { get; } = new(Game, "Graphics/Sprites.xml");
    /// <summary>Shader effects need a GPU: always null here.</summary>
    public static Effect FxGlitch => null;
}

public static class ParticleTypes {
    public static ParticleType Dust = new() {
        Source = GFX.Game["particles/smoke0"],
        SourceChooser = new Chooser<MTexture>(GFX.Game["particles/smoke0"], GFX.Game["particles/smoke1"], GFX.Game["particles/smoke2"], GFX.Game["particles/smoke3"]),
        Color = Color.White,
        Color2 = Color.Gray,
        ColorMode = ParticleType.ColorModes.Fade,
        FadeMode = ParticleType.FadeModes.Late,
        SpeedMin = 4f,
        SpeedMax = 8f,
        Direction = -MathHelper.PiOver2,
        DirectionRange = MathHelper.PiOver2,
        LifeMin = 0.3f,
        LifeMax = 0.5f,
        Size = 1f,
        RotationMode = ParticleType.RotationModes.Random,
        ScaleOut = true,
    };
}

/// <summary>A component whose callback runs before the scene renders (only a renderer calls it; the host has none).</summary>
[Tracked]
public class BeforeRenderHook : Component {
    public Action Callback;
    public BeforeRenderHook(Action callback) : base(false, true) => Callback = callback;
}
