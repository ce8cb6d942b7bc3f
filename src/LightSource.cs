using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.SantasGifts25;

/// <summary>
/// A free-standing light: a vertex light and a bloom point carried by an entity whose Position the
/// owner moves each frame (TriggerBoss, VeryHeavyThrowable).
/// </summary>
public class LightSource : Entity
{
    public VertexLight Light;
    public BloomPoint Bloom;

    /// <summary>
    /// The light fades out between startFade and endFade; the bloom has the given alpha and radius.
    /// </summary>
    public LightSource(Vector2 position, Color color, float alpha, float radius, int startFade, int endFade)
        : base(position)
    {
        Add(Light = new VertexLight(color, alpha, startFade, endFade));
        Add(Bloom = new BloomPoint(alpha, radius));
    }
}
