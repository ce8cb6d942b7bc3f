/*
 * A decorative leaf pile in three sizes: 0, 1 or 2, with any other value falling back to the small
 * one. The size picks the texture, the hitbox and the particle spread together. The first time the
 * player or a projectile touches it, the pile bursts into orange leaf particles, plays a footstep
 * sound and removes itself. Adding it to the scene sets the scene's Autumn flag.
 */
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Projectiles;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities;

public class LeafPile : RoguelikeEntity
{
    private readonly MTexture Texture;
    private readonly Vector2 ParticleRange;

    private readonly ParticleType LeafParticles;

    public LeafPile(Vector2 position, int size = 0) : base(position)
    {
        ParticleRange = Vector2.Zero;

        LeafParticles = new ParticleType
        {
            SpeedMax = 40f,
            SpeedMin = 20f,
            DirectionRange = 30 * Calc.DegToRad,
            FadeMode = ParticleType.FadeModes.Linear,
            ColorMode = ParticleType.ColorModes.Choose,
            Friction = 0.3f,
            Color = Calc.HexToColor("EF3600"),
            Color2 = Calc.HexToColor("FFB80D"),
            LifeMax = 1f,
            LifeMin = 0.75f,
            Source = GFX.Game["particles/petal"],
            Size = 1f,
            SpinFlippedChance = true,
            SpinMax = (float)Math.PI * 2f,
            SpinMin = 0f
        };

        Depth = 120;

        Texture = size switch
        {
            0 => GFX.Game["rpg/decals/SSC2025/garrodex/leafpile"],
            1 => GFX.Game["rpg/decals/SSC2025/garrodex/leafpilemed"],
            2 => GFX.Game["rpg/decals/SSC2025/garrodex/leafpilebig"],
            _ => GFX.Game["rpg/decals/SSC2025/garrodex/leafpile"]
        };

        // Each hitbox covers only the lower band of its texture, 6 to 8 units down from Position.
        Collider = size switch
        {
            0 => new Hitbox(16f, 8f, 0f, 8f),
            1 => new Hitbox(24f, 8f, 0f, 8f),
            2 => new Hitbox(32f, 12f, 0f, 6f),
            _ => new Hitbox(16f, 8f, 0f, 8f)
        };

        ParticleRange = size switch
        {
            0 => new Vector2(8f, 8f),
            1 => new Vector2(12f, 8f),
            2 => new Vector2(16f, 8f),
            _ => new Vector2(8f, 8f)
        };
    }

    public override void Added(Scene scene)
    {
        base.Added(scene);
        Scene.Autumn = true;
    }

    public override void Render()
    {
        base.Render();
        Texture.Draw(Position);
    }

    public override void Update()
    {
        base.Update();

        if (CollideCheck<RpgPlayer>())
        {
            // The leaves fly the way the player moved in the previous frame.
            LeafParticles.Direction = Calc.Angle(Player.MovementLastFrame);
            EmitParticles();
        }

        if (CollideCheck<Projectile>())
        {
            var collisions = CollideAll<Projectile>();
            // Only the first overlapping projectile sets the leaf direction.
            if (collisions[0] is not Projectile projectile) return;

            LeafParticles.Direction = Calc.Angle(projectile.Direction);
            EmitParticles();
        }
    }

    private void EmitParticles()
    {
        ParticlesBG.Emit(LeafParticles, 12, Center, ParticleRange);
        Audio.Play("event:/char/madeline/footstep", "surface_index", 33f);
        // Removal makes the burst a one-time event for each pile.
        RemoveSelf();
    }
}
