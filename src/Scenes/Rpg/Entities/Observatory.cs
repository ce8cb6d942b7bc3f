/*
 * An animated observatory prop that, when talked to, puts the player into a cutscene state and
 * opens the observatory menu. It reuses a tracked menu that already exists and adds a new one only
 * if none does. It then bursts particles and removes itself, so it can be used only once.
 */
using Monocle;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities;

public class Observatory : RoguelikeEntity
{
    private readonly ParticleType BlinkParticles = new()
    {
        SpeedMax = 15f,
        SpeedMin = 12f,
        FadeMode = ParticleType.FadeModes.Linear,
        ColorMode = ParticleType.ColorModes.Blink,
        Friction = 0f,
        Color = Color.SlateGray,
        Color2 = Color.LightSlateGray,
        LifeMax = 0.75f,
        LifeMin = 0.4f
    };

    public Observatory(Vector2 position) : base(position)
    {
        Depth = 100;

        var sprite = new Sprite(GFX.Game, "rpg/objects/observatory/");
        sprite.AddLoop("spinny", "spinny", 0.16f);
        sprite.Play("spinny");
        sprite.Position -= Vector2.One * 4f;
        Add(sprite);

        // The talk area is an 8x8 rectangle in world coordinates at the constructor's position.
        Add(new Components.RoguelikeTalkComponent(new Rectangle((int)position.X, (int)position.Y, 8, 8),
            Vector2.One, OnTalk));
    }

    private void OnTalk(RpgPlayer player)
    {
        Player.ToggleCutsceneState(0.01f);

        var entity = Scene.Tracker.GetEntity<UI.ObservatoryMenu>();
        if (entity == null)
        {
            entity = new(Vector2.Zero, this);
            Scene.Add(entity);
        }

        entity.EnterMenu();

        // The burst is centred on the 8x8 talk area, which is offset 4 units from Position.
        ParticlesBG.Emit(BlinkParticles, 6, Position + Vector2.One * 4f, Vector2.One * 4f);
        RemoveSelf();
    }
}
