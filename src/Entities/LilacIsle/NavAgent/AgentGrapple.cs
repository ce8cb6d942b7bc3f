/*
 * A burning torch entity with a sprite started on a random frame, a light with radius 16 to 48 and
 * a circle collider of radius 7. On each frame there is a 30% chance the light jumps to a random
 * offset up to 3 units from the center. When it does, it also takes a random color from the
 * palette, which gives the flicker.
 */
using System;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using MonoMod.Utils;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Entities.LilacIsle.NavAgent;

[CustomEntity("SantasGifts25/AlexTorch")]
public class AgentGrapple : Entity
{
    /// <summary>
    /// Palette the light draws from; element 0 is the starting color.
    /// </summary>
    public static readonly Color[] FlameColors = new Color[4]
    {
        Calc.HexToColor("ff8600"),
        Calc.HexToColor("ff9900"),
        Calc.HexToColor("ff7300"),
        Calc.HexToColor("d85100")
    };
    public VertexLight Light;

    public AgentGrapple(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        Depth = 500;

        Monocle.Sprite sprite = GFX.SpriteBank.Create("SSC2025_LilacIsle_AlexTorch");
        sprite.Play("burn", randomizeFrame: true);
        Add(sprite);
        Add(Light = new VertexLight
        {
            Color = FlameColors[0],
            startRadius = 16f,
            endRadius = 48f,
            Alpha = 0.95f,
        });

        Collider = new Circle(7);
    }

    public override void Added(Scene scene)
    {
        base.Added(scene);
    }

    public override void Update()
    {
        base.Update();
        if (Calc.NextFloat(Calc.Random) < 0.3f)
        {
            Light.Position = Calc.AngleToVector(Calc.NextAngle(Calc.Random), Calc.NextFloat(Calc.Random, 3f));
            Light.Color = Calc.Choose(Calc.Random, FlameColors);
        }
    }
}
