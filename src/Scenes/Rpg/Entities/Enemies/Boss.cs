/*
 * Base for boss enemies. While a boss is in the scene the boss bar is shown, and its spawn routine
 * holds the player in a cutscene state. Its damage overload records the hit direction, and on
 * death it emits particles along that direction. Removing it marks the run as won and starts the
 * player's win routine.
 */
namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Enemies;

[Tracked]
[TrackedAs(typeof(Enemy))]
public abstract class Boss : Enemy
{
    private readonly ParticleType BlinkParticles = new()
    {
        SpeedMax = 15,
        SpeedMin = 12,
        DirectionRange = float.Pi / 6,
        FadeMode = ParticleType.FadeModes.Late,
        ColorMode = ParticleType.ColorModes.Fade,
        Friction = 0,
        Color = Color.White,
        LifeMax = .75f,
        LifeMin = .4f
    };

    private Vector2 LastHitDirection = Vector2.Zero;

    protected Boss(Vector2 position, int health) : base(position, health)
    {
    }

    public override void Added(Scene scene)
    {
        base.Added(scene);
        Scene.ShowBossBar = true;
    }

    public override void Removed(Scene scene)
    {
        Scene.PlayerWon = true;
        Scene.ShowBossBar = false;
        // Runs whatever the reason the boss leaves the scene.
        Player.Add(new Coroutine(Player.WinRoutine()));
        base.Removed(scene);
    }

    public void TakeDamage(int damage, Vector2 directionHitFrom, bool fromItem = false)
    {
        if (Immune) return;

        // Shows the hit outline for 1/15 of a second.
        ShowOutlineTimer = 1f / 15f;
        Scene.DamageDealt += damage;
        Health -= damage;
        LastHitDirection = directionHitFrom;
    }

    protected override void Die()
    {
        // A zero hit direction gives an angle of 0, so the particles then fly to the right.
        var angle = Calc.Angle(LastHitDirection);
        BlinkParticles.Direction = angle;
        Audio.Play("event:/snowy_ssc4/sfx/enemydead");
        Particles.Emit(BlinkParticles, 8, Center, Vector2.One * 8f);
        base.Die();
    }

    protected override IEnumerator SpawnRoutine()
    {
        Player.ToggleCutsceneState(0.01f);
        yield return base.SpawnRoutine();
        Player.ToggleIdleState(0.01f);
    }
}
