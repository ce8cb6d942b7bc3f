/*
 * A tracked marker that, on the first call to SpawnItem, bursts particles and adds a HeartSpawn at
 * its own position. HasSpawned turns every later call into a no-op.
 */
using Monocle;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities;

[Tracked(false)]
public class HeartSpawnPoint : RoguelikeEntity
{
    private bool HasSpawned;

    private readonly ParticleType BlinkParticles = new()
    {
        SpeedMax = 15f,
        SpeedMin = 12f,
        DirectionRange = 30 * Calc.DegToRad,
        FadeMode = ParticleType.FadeModes.Linear,
        ColorMode = ParticleType.ColorModes.Blink,
        Friction = 0f,
        Color = Color.White,
        LifeMax = 0.75f,
        LifeMin = 0.4f
    };

    public HeartSpawnPoint(Vector2 position) : base(position)
    {
    }

    public void SpawnItem()
    {
        if (HasSpawned) return;

        HasSpawned = true;

        Particles.Emit(BlinkParticles, 6, Position, Vector2.One * 8f);
        Scene.Add(new HeartSpawn(Position));
    }
}
