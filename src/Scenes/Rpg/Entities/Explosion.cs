/*
 * Spawns a short blast that plays an animation, a sound and a screen shake in Awake, then damages
 * every enemy its 24-unit circle overlaps. Awake arms two timers that Update counts down.
 * AliveTimer keeps the circle collider for only about a frame before it is cleared. DespawnTimer
 * removes the entity after 1.25 seconds.
 */
using Monocle;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities;

public class Explosion : RoguelikeEntity
{
    private const float AliveTime = 1f;
    private float AliveTimer;

    private float DespawnTimer;

    private const float Radius = 24f;

    private readonly bool HasHitbox;

    public Explosion(Vector2 position, bool hasHitbox = true) : base(position)
    {
        HasHitbox = hasHitbox;
        Depth = -10000;
    }

    public override void Awake(Scene scene)
    {
        base.Awake(scene);

        Sprite sprite = new Sprite(GFX.Game, "rpg/projectiles/explosion/");
        sprite.Add("explosion", "explosion", 0.08f);
        // Shifts the animation up and left so the blast art sits over the entity's position
        // instead of hanging below and to the right of it.
        sprite.Position -= new Vector2(18f, 25f);
        Add(sprite);
        sprite.Play("explosion");

        Audio.Play("event:/snowy_ssc4/sfx/explosion");
        Scene.Shake(0.5f, 1f);

        if (HasHitbox)
            Collider = new Circle(Radius, 0f, 0f);

        // Starts at one 60 fps frame, so the hitbox lives for the first update or two before
        // Update clears it.
        AliveTimer = 1f / 60f;
        DespawnTimer = 1.25f;
    }

    public override void Update()
    {
        base.Update();

        if (DespawnTimer < 0f) RemoveSelf();
        else DespawnTimer -= Engine.DeltaTime;

        if (AliveTimer < 0f)
        {
            if (HasHitbox)
                Collider = null;
        }
        else
        {
            AliveTimer -= Engine.DeltaTime;
        }

        var enemies = CollideAll<Enemies.Enemy>();
        if (CollideAll<Enemies.Enemy>().Count <= 0) return;

        foreach (var entity in enemies)
        {
            var boss = entity as Enemies.Boss;
            // A boss takes the same 4 damage, pushed along the line from the blast centre to the
            // boss.
            boss?.TakeDamage(4, boss.Center - Center);

            // A boss is not an EnemyBase; it was hit above, so the loop moves on to the next enemy.
            if (entity is not Enemies.EnemyBase enemy) continue;

            var vecToEnemy = enemy.Center - Center;

            // Knockback grows with distance from the centre: at dist 0 the lerp gives 1 and
            // strength 40, at 12 it gives 2 and strength 80, and at the 24 edge it gives 3 and
            // strength 120.
            var dist = Math.Clamp(vecToEnemy.Length(), 0f, Radius);
            var lerpDist = Calc.LerpClamp(1f, 3f, dist / Radius);
            var strength = 40f * lerpDist;

            enemy?.TakeDamage(4, vecToEnemy, strength);
        }
    }
}
