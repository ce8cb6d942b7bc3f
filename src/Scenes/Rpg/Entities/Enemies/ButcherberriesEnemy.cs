/*
 * A one-health enemy that neither moves nor attacks. Killing it triggers a glitch effect, turns
 * every tracked enemy's sprite a quarter turn and puts the player into a glitched state.
 */
namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Enemies;

[Tracked]
[TrackedAs(typeof(Enemy))]
public class ButcherberriesEnemy(Vector2 position) : EnemyBase(position, 1)
{
    protected override Collider CreateHitbox() => new Hitbox(12, 8, 2, 8);

    protected override Sprite CreateSprite()
    {
        Sprite = new Sprite(GFX.Game, "rpg/");
        Sprite.AddLoop("idle", "butcherberries", 0.16f);
        Sprite.Play("idle");
        return Sprite;
    }

    /// <summary>
    /// A stationary movement has an effectively endless duration, so this single pattern keeps the
    /// enemy occupied indefinitely.
    /// </summary>
    protected override List<AttackPattern> CreateAttacks() => new()
    {
        new AttackPattern(
            AttackPattern.PatternType.AttackWhile,
            new Movements.StationaryMovement(),
            new Entities.Attacks.NoAttack()
        )
    };

    protected override void Die()
    {
        Audio.Play("event:/char/badeline/boss_hug");
        Scene.GlitchEffect();

        foreach (var entity in Tracker.GetEntities<Enemy>().Cast<Enemy>())
        {
            entity.Sprite.Position += new Vector2(12, 2);
            entity.Sprite.Rotation += float.Pi / 2;
        }

        Player.GlitchedState = true;
        base.Die();
    }
}
