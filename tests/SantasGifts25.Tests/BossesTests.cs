using System;
using System.Collections.Generic;
using System.Linq;
using Celeste;
using Celeste.Mod.SantasGifts25;
using Celeste.Mod.SantasGifts25.Entities;
using Monocle;
using Xunit;

namespace SantasGifts25.Tests;

/// <summary>
/// The four TriggerBoss bosses in the bosses-*.xml arenas: a 32 px wide arena keeps the boss above the player's spell
/// trigger (x 8-40, y 64-80), and a walled pocket at (60, 40) is where the player waits between casts (in the space
/// arena the pocket holds the freeze trigger).
/// </summary>
[Collection("host")]
public class BossesTests {
    private static Example.Host H => TestHost.Get();
    private static TriggerBoss Boss => H.Level.Tracker.GetEntity<TriggerBoss>();
    private static TriggerBoss.Attack Current => Boss?.Components.OfType<TriggerBoss.Attack>().FirstOrDefault();
    private static float PlayerHealth { get => SantasGifts25Module.Session.PlayerHealth; set => SantasGifts25Module.Session.PlayerHealth = value; }

    private static TriggerBoss Load(string boss) {
        TestHost.Run("load " + TestHost.Map($"bosses-{boss}.xml"), "aim 0 -1", "player 60 40");
        return Boss;
    }

    private static bool RunUntil(Func<bool> done, int frames) {
        for (int i = 0; i < frames && !done(); i++) H.Run(1);
        return done();
    }

    /// <summary>Steps from the pocket onto the spell trigger until the spell is cast, and back while it flies up.</summary>
    private static void Cast() => TestHost.Run("player 24 80", "run 2", "player 60 40", "run 8");

    /// <summary>Leaves the pocket (to a spot clear of triggers and of a high boss's hurtbox) and steps back in, casting the freeze of the space arena's pocket.</summary>
    private static void CastFreeze() => TestHost.Run("player 24 60", "run 1", "player 60 40", "run 3");

    /// <summary>The tired window is open with the boss high enough that a fireball cast from the floor meets its hurtbox.</summary>
    private static bool TiredWindowOpen() => Current is ATK_TIRED && H.Level.Entities.FindFirst<ATK_TIRED.Hurtbox>() != null && Boss.Y <= 16;

    /// <summary>What one pass of the boss's queue did: the attacks in order, and per attack type the entity types that
    /// appeared while it was the latest attack, the frozen-player component, and the health drops.</summary>
    private sealed class Cycle {
        public List<TriggerBoss.Attack> Queue, Seen = new();
        public Dictionary<Type, HashSet<string>> Spawned = new();
        public HashSet<Type> FrozeThePlayer = new(), TookFifteen = new();
    }

    private static Cycle PlayCycle(string boss) {
        TriggerBoss b = Load(boss);
        PlayerHealth = 100000;
        var cycle = new Cycle { Queue = new[] { Current }.Concat(b.Routine.Attacks).ToList() };
        var known = new HashSet<Entity>(H.Level.Entities);
        TriggerBoss.Attack last = null;
        for (int frame = 0; frame < 12000 && cycle.Seen.Count <= cycle.Queue.Count; frame++) {
            float health = PlayerHealth;
            H.Run(1);
            Assert.Same(b, Boss);
            if (Current != null && Current != last) cycle.Seen.Add(last = Current);
            if (last == null) continue;
            Type t = last.GetType();
            if (!cycle.Spawned.ContainsKey(t)) cycle.Spawned[t] = new();
            foreach (Entity e in H.Level.Entities.Where(known.Add)) cycle.Spawned[t].Add(e.GetType().Name);
            if (b.Components.OfType<ATK_Frost_Freeze.FrozenPlayer>().Any() && H.Player.StateMachine.State == 11) cycle.FrozeThePlayer.Add(t);
            if (health - PlayerHealth == 15) cycle.TookFifteen.Add(t);
        }
        return cycle;
    }

    [Theory]
    [InlineData("fire", "SWMG_fire")]
    [InlineData("frost", "SWMG_frost")]
    [InlineData("wind", "SWMG_wind")]
    [InlineData("space", "SWMG_space")]
    public void PlacedBossAddsHudLightAndRoutineAndCyclesItsQueue(string boss, string sprite) {
        TriggerBoss b = Load(boss);
        Assert.Equal(sprite, b.SpritePath);
        Assert.Contains(b.HUD, H.Level.Entities);
        Assert.Contains(b.Light, H.Level.Entities);
        Assert.Contains(b.Routine, b.Components);
        Assert.Equal(100, PlayerHealth);

        Cycle cycle = PlayCycle(boss);
        // Every queued attack ran once, in order, and then the first came round again.
        Assert.Equal(cycle.Queue.Append(cycle.Queue[0]), cycle.Seen);
    }

    [Theory]
    [InlineData("fire")]
    [InlineData("frost")]
    [InlineData("wind")]
    [InlineData("space")]
    public void EachAttackRunsInItsBossQueueAndSpawnsItsObjects(string boss) {
        Cycle cycle = PlayCycle(boss);
        var expected = new Dictionary<Type, string[]> {
            [typeof(ATK_TIRED)] = ["Hurtbox"],
            [typeof(ATK_Fire_Mine)] = ["Mine"],
            [typeof(ATK_Fire_Rain)] = ["Rain"],
            [typeof(ATK_Fire_Ball)] = ["Hurtbox", "Fireball"],
            [typeof(ATK_Fire_Slam)] = ["ContactDamage", "Shockwave"],
            [typeof(ATK_Frost_Shield)] = ["Iceball"],
            [typeof(ATK_Frost_Icicle)] = ["Icicle"],
            [typeof(ATK_Frost_Wind)] = ["WindController", "WindControl"],
            [typeof(ATK_Wind_Spin)] = ["Oribiter", "Dart"],
            [typeof(ATK_Wind_Gust)] = ["WindGust"],
            [typeof(ATK_Wind_Lightning)] = ["Lightning"],
            [typeof(ATK_Space_Spiral)] = ["PBomb"],
            [typeof(ATK_Space_Dash)] = ["PBomb"],
            [typeof(ATK_Space_Laser)] = ["Laser"],
            [typeof(ATK_Space_Portal)] = ["Portal", "Dart"],
        };
        foreach (Type attack in cycle.Queue.Select(a => a.GetType()).Distinct()) {
            Assert.True(cycle.Spawned.ContainsKey(attack), attack.Name + " never ran");
            foreach (string spawn in expected.GetValueOrDefault(attack, []))
                Assert.True(cycle.Spawned[attack].Contains(spawn), $"{attack.Name} spawned no {spawn}");
        }
        // The attacks with no objects of their own act on the player in the pocket, well within their 120 px ring.
        if (boss == "frost") Assert.Contains(typeof(ATK_Frost_Freeze), cycle.FrozeThePlayer);
        if (boss == "wind") Assert.Contains(typeof(ATK_Wind_Burst), cycle.TookFifteen);
    }

    [Fact]
    public void FrostWindPushesThePlayerAlongTheFloor() {
        TestHost.Run("load " + TestHost.Map("bosses-frost.xml") + " wide");
        PlayerHealth = 100000;
        Assert.True(RunUntil(() => H.Level.Wind.X != 0f, 12000));
        TestHost.Run("player 560 80", "run 30");
        Assert.InRange(Math.Abs(H.Player.X - 560), 10f, 40f);
        Assert.Equal(Math.Sign(H.Level.Wind.X), Math.Sign(H.Player.X - 560));
    }

    [Fact]
    public void SpaceDashDriftsTwoAndAHalfSecondsBeforeItsBombs() {
        Load("space");
        PlayerHealth = 100000;
        Assert.True(RunUntil(() => Current is ATK_Space_Dash, 12000));
        var known = new HashSet<Entity>(H.Level.Entities);
        int frames = 0;
        for (; frames < 300 && !H.Level.Entities.OfType<ATK_Space_Spiral.PBomb>().Any(b => !known.Contains(b)); frames++) H.Run(1);
        Assert.InRange(frames, 150, 240); // 25 waits of 0.1 s, each ending on the frame after it runs out
    }

    [Fact]
    public void AttackObjectsLowerPlayerHealthAndThePlayerDiesAtZero() {
        Load("fire");
        TestHost.Run("player 24 80");
        PlayerHealth = 30;
        var healths = new List<float>();
        Assert.True(RunUntil(() => {
            healths.Add(PlayerHealth);
            return H.Player == null || H.Player.Dead;
        }, 6000), "the player never died in the arena");
        Assert.Contains(healths, h => h > 0 && h < 30);
        Assert.True(healths.Last() <= 0);
    }

    [Fact]
    public void ActivatorOnTheFireBallHurtboxTakesABossHealthPointAndEndsTheVolley() {
        TriggerBoss b = Load("fire");
        Assert.True(RunUntil(() => Current is ATK_Fire_Ball && b.Speed == Microsoft.Xna.Framework.Vector2.Zero, 3000));
        Cast();
        Assert.Equal(9, b.health);
        Assert.True(RunUntil(() => Current is not ATK_Fire_Ball, 200));
        Assert.Empty(H.Level.Entities.FindAll<ATK_Fire_Ball.Fireball>());
    }

    [Fact]
    public void TouchingTheFireBallHurtboxRemovesItAndTheVolleyFollows() {
        TriggerBoss b = Load("fire");
        Assert.True(RunUntil(() => Current is ATK_Fire_Ball && b.Speed == Microsoft.Xna.Framework.Vector2.Zero, 3000));
        var hurtbox = H.Level.Entities.FindFirst<ATK_TIRED.Hurtbox>();
        TestHost.Run($"player {hurtbox.Center.X} {hurtbox.Bottom}");
        Assert.True(RunUntil(() => H.Level.Entities.FindAll<ATK_Fire_Ball.Fireball>().Any(), 200));
        Assert.Null(hurtbox.Scene);
        Assert.Equal(10, b.health);
    }

    [Fact]
    public void FireballOnTheTiredHurtboxDefeatsTheLastHealthPointAndSetsTheFlag() {
        TriggerBoss b = Load("frost");
        Audio.SetMusic("event:/bosses/arena");
        b.health = 1;
        Assert.True(RunUntil(TiredWindowOpen, 6000));
        Cast();
        Assert.Equal(0, b.health);
        Assert.True(RunUntil(() => H.Level.Session.GetFlag("SWMG_frost_bossDefeated"), 300));
        H.Run(1);
        Assert.DoesNotContain(b, H.Level.Entities);
        Assert.DoesNotContain(b.HUD, H.Level.Entities);
        Assert.Empty(H.Level.Tracker.GetEntities<TriggerBoss.AttackObject>());
    }

    [Fact]
    public void TiredBossTakesNoSecondHitWithinItsInvincibilityFrames() {
        TriggerBoss b = Load("wind");
        Assert.True(RunUntil(TiredWindowOpen, 6000));
        Cast();
        Assert.Equal(9, b.health);
        Cast();
        Assert.Equal(9, b.health);
        Assert.True(RunUntil(() => b.IFrames == 0, 70));
        Assert.True(TiredWindowOpen());
        Cast();
        Assert.Equal(8, b.health);
    }

    [Fact]
    public void SpaceBossIsHurtOnlyWhileFrozenAndOnlyATiredOneFreezes() {
        TriggerBoss b = Load("space");
        CastFreeze();
        Assert.Equal(0, b.Frozen);
        Assert.True(RunUntil(TiredWindowOpen, 6000));
        // The fireball alone, waiting in the air above the trigger, as going back to the pocket casts the freeze.
        TestHost.Run("player 24 80", "run 2", "player 24 60", "run 4");
        Assert.Equal(10, b.health);
        CastFreeze();
        Assert.True(b.Frozen > 0);
        var at = b.Position;
        Cast();
        Assert.Equal(9, b.health);
        Assert.Equal(at, b.Position);
    }

    [Fact]
    public void DefeatedBossRunsOneDefeatRoutine() {
        TriggerBoss b = Load("space");
        Audio.SetMusic("event:/bosses/arena");
        H.Run(30);
        b.health = 0;
        H.Run(10);
        Coroutine defeat = b.Defeated;
        Assert.NotNull(defeat);
        H.Run(10);
        Assert.Same(defeat, b.Defeated);
        Assert.Single(b.Components.OfType<Coroutine>(), c => c == defeat);
        Assert.True(b.Components.OfType<Coroutine>().Count() <= 2);
        Assert.True(RunUntil(() => H.Level.Session.GetFlag("SWMG_space_bossDefeated"), 200));
    }
}
