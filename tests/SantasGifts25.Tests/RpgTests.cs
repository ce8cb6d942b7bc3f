/*
 * Runs the top-down action scene through the shared host. Start seeds Calc.Random, loads the lobby
 * map and walks into the trigger so Engine.Scene becomes an RpgGameScene; tests then move the
 * player, add rooms from extra maps, spawn enemies and explosions, and press keys to check the
 * generated layout, room rules, items, menus and the flags written back to the session the run
 * returns to. Enter moves the player and the scene into a room as a room change does, and
 * BlastEnemies clears waves with explosions. Tough keeps the player alive through long runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Celeste.Mod.SantasGifts25.Scenes.Rpg;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Enemies;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Enemies.Bosses;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.PlayerInventory.PassiveItems;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.Projectiles;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.UI;
using Microsoft.Xna.Framework;
using Monocle;
using Xunit;

namespace SantasGifts25.Tests;

/// <summary>The top-down action scene, started by the lobby trigger with longname=true.</summary>
[Collection("host")]
public class RpgTests {
    /// <summary>Loads the lobby map, walks into the trigger and returns the action scene it starts.</summary>
    private static RpgGameScene Start(int seed = 1) {
        // The seed is set before the load, so each test's run starts from a known random state.
        Calc.Random = new Random(seed);
        // The player at 128,150 stands in the trigger; five frames let the scene switch before the
        // IsType check fails the test if it did not.
        TestHost.Run("load " + TestHost.Map("rpg-start.xml"), "player 128 150", "run 5");
        var scene = Assert.IsType<RpgGameScene>(Engine.Scene);
        // 100 frames let the new scene start before the test acts on it.
        TestHost.Run("run 100");
        return scene;
    }

    /// <summary>
    /// Chained assignment: Health is set to 999 first, then MaxHealth to the same value.
    /// </summary>
    private static void Tough(RpgGameScene s) => s.Player.PlayerStats.MaxHealth = s.Player.PlayerStats.Health = 999;

    /// <summary>Puts the player in the middle of a room and moves the scene there as a room change does.</summary>
    private static RoomData Enter(RpgGameScene s, string id) {
        // Rooms are laid on 320 by 192 cells, so 160,96 is the centre of the room's first cell.
        RoomData room = s.Map.Rooms[id];
        s.Player.Center = new Vector2(room.X + 160, room.Y + 96);
        s.TransitionToRoom(id);
        TestHost.Run("run 50"); // doors and drops wait 0.75 s after a room change
        return room;
    }

    /// <summary>
    /// A copy of the list is returned, so callers can add or remove entities while going through
    /// it.
    /// </summary>
    private static List<T> All<T>(Scene s) => s.Entities.OfType<T>().ToList();

    /// <summary>Blasts every enemy with an explosion until none is left or the tries run out.</summary>
    private static void BlastEnemies(RpgGameScene s, int tries = 60) {
        // Goes on while enemies or pending spawns remain, up to tries rounds of 30 frames each;
        // each round puts one explosion on every enemy.
        for (int i = 0; i < tries && (All<Enemy>(s).Count > 0 || All<EnemySpawn>(s).Count > 0); i++) {
            foreach (Enemy e in All<Enemy>(s)) s.Add(new Explosion(e.Center));
            TestHost.Run("run 30");
        }
    }

    /// <summary>
    /// Converts a room's pixel corner to its grid cell and adds an offset: a room at 640,192 with x
    /// 1 and y 0 gives cell 3,1.
    /// </summary>
    private static Vector2 Cell(RoomData r, int x, int y) => new(r.X / 320 + x, r.Y / 192 + y);

    [Fact]
    public void TriggerStartsRunOfThirtyOneJoinedRoomsAndWalkingThroughADoorEntersTheNeighbour() {
        RpgGameScene s = Start();
        // The trigger is expected to set "playmap" on the session of the level it left.
        Assert.True(s.ReturnTo.Session.GetFlag("playmap"));
        Assert.Equal(31, s.Map.Rooms.Count);
        Assert.Equal("room_0", s.Map.CurrentRoom);
        Assert.Equal(3, s.Map.Rooms.Keys.Count(k => k.StartsWith("itementrance")));
        Assert.Equal(6, s.Map.Rooms.Keys.Count(k => k.StartsWith("spawnitem")));
        Assert.Single(s.Map.Rooms.Keys, k => k.StartsWith("outro"));

        // Every cell is covered by one room, and a door is open exactly where a neighbour cell exists.
        var cells = new Dictionary<Vector2, RoomData>();
        foreach (RoomData r in s.Map.Rooms.Values)
            for (int x = 0; x < r.Width / 320; x++)
                for (int y = 0; y < r.Height / 192; y++)
                    cells.Add(Cell(r, x, y), r);
        // For every cell on a room's edge, the door on that side is checked against whether a
        // neighbour cell exists; -1, w and h are the cells just outside the room.
        foreach (RoomData r in s.Map.Rooms.Values) {
            int w = r.Width / 320, h = r.Height / 192;
            for (int x = 0; x < w; x++) {
                Assert.Equal(cells.ContainsKey(Cell(r, x, -1)), r.NorthDoors[x]);
                Assert.Equal(cells.ContainsKey(Cell(r, x, h)), r.SouthDoors[x]);
            }
            for (int y = 0; y < h; y++) {
                Assert.Equal(cells.ContainsKey(Cell(r, -1, y)), r.WestDoors[y]);
                Assert.Equal(cells.ContainsKey(Cell(r, w, y)), r.EastDoors[y]);
            }
        }

        RoomData start = s.Map.Rooms["room_0"];
        // Picks the key that walks toward an open door of the first cell, trying east, west and
        // south before north.
        string key = start.EastDoors[0] ? "D" : start.WestDoors[0] ? "A" : start.SouthDoors[0] ? "S" : "W";
        // The key is held for 150 frames and the scene gets 40 more for the room change.
        TestHost.Run($"press {key} 150", "run 40");
        Assert.NotEqual("room_0", s.Map.CurrentRoom);
        Assert.True(s.Map.Rooms[s.Map.CurrentRoom].Seen);
    }

    [Fact]
    public void PathfinderLeadsAroundAWallOverFreeCells() {
        RpgGameScene s = Start();
        // The test room is placed at 0,0; its layout is read from rpg-room.xml.
        s.Map.AddRoom(TestHost.Map("rpg-room.xml"), "test_room", 0, 0, 0);
        RoomData room = s.Map.Rooms["test_room"];
        var pf = new Pathfinder(room);
        List<Vector2> path = pf.FindPath(new Vector2(100, 100), new Vector2(220, 100), 12, 8);
        Assert.NotNull(path);
        Assert.NotEmpty(path);
        // The last point must lie within 24 px of the goal 220,100.
        Assert.True(Vector2.Distance(path[^1], new Vector2(220, 100)) < 24);
        // The wall fills column 10 from row 2 down, so the way over it is through the top rows.
        Assert.Contains(path, p => p.Y < 40);
        // Cells are 16 px, so column 10 covers X 160 to 175 and row 2 starts at Y 32.
        Assert.DoesNotContain(path, p => (int)(p.X / 16) == 10 && (int)(p.Y / 16) >= 2);
    }

    [Fact]
    public void EveryRoomElementBecomesItsEntity() {
        RpgGameScene s = Start();
        s.Map.AddRoom(TestHost.Map("rpg-room.xml"), "test_room", 0, 0, 0);
        // The room is entered straight through TransitionToRoom, without walking through a door.
        s.TransitionToRoom("test_room");
        TestHost.Run("run 20");
        Assert.Equal("test_room", s.Map.CurrentRoom);
        Assert.Single(All<RpgPlayer>(s));
        Assert.Single(All<RpgNpc>(s));
        Assert.Single(All<RpgLoadingZone>(s));
        Assert.Single(All<RoomDoor>(s));
        Assert.Single(All<OffGrid>(s));
        // The ItemSpawn at 60,100 is picked out because the scene may hold other spawns.
        Assert.Single(All<ItemSpawn>(s), i => i.Position == new Vector2(60, 100));
        Assert.Single(All<Observatory>(s));
        Assert.Single(All<ItemSpawnPoint>(s));
        Assert.Single(All<HeartSpawnPoint>(s));
        Assert.Single(All<EventOverride>(s));
        Assert.Single(All<Butterfly>(s));
        Assert.Single(All<Puddle>(s));
        Assert.Equal(3, All<LeafPile>(s).Count);
        Assert.Contains(All<RpgDecal>(s), d => d.Position == new Vector2(30, 30));
        // The room's settings also switch on the scene's rain and autumn.
        Assert.True(s.Raining);
        Assert.True(s.Autumn);
        Assert.Single(All<EnemySpawn>(s));
    }

    [Fact]
    public void BeatingTheWavesClearsTheRoomOpensItsDoorsAndMayDropItems() {
        // Seed 3 and a drop chance of 1 make the drops below expected rather than left to chance.
        RpgGameScene s = Start(3);
        Tough(s);
        s.Player.PlayerStats.ItemSpawnChance = 1f;
        // Takes the first room of one of these kinds.
        string id = s.Map.Rooms.Keys.First(k => k.StartsWith("combat1x1") || k.StartsWith("1x1two") || k.StartsWith("2x1normal"));
        RoomData room = Enter(s, id);
        // 70 more frames let the fight start: enemies are present and every door in the scene is
        // on.
        TestHost.Run("run 70");
        Assert.True(room.Started);
        Assert.NotEmpty(All<Enemy>(s));
        Assert.All(room.Doors.Where(d => d.Scene == s), d => Assert.True(d.On));
        BlastEnemies(s);
        // 60 frames after the last enemy leave time for the room to be marked cleared and the
        // drops to appear.
        TestHost.Run("run 60");
        Assert.True(room.Cleared);
        Assert.Equal(1, s.RoomsCleared);
        Assert.All(room.Doors.Where(d => d.Scene == s), d => Assert.False(d.On));
        Assert.NotEmpty(All<ItemSpawn>(s));
        Assert.NotEmpty(All<HeartSpawn>(s));

        // Wave 0 cancels wave 1; all of wave 1's points leave at once, so only the first one rolls for wave 2.
        s.Map.AddRoom(TestHost.Map("rpg-waves.xml"), "waves", 0, 0, 0);
        Enter(s, "waves");
        TestHost.Run("run 100");
        // Removing the enemies of the first wave ends it, so the next 100 frames show whether a
        // later wave came.
        foreach (Enemy e in All<Enemy>(s)) e.RemoveSelf();
        TestHost.Run("run 100");
        Assert.NotEmpty(All<Enemy>(s));
    }

    [Fact]
    public void ExplosionHitsEnemiesListedAfterABoss() {
        RpgGameScene s = Start();
        Tough(s);
        // The boss and the slime stand on the same point, 60 px right of the player, with the boss
        // added first.
        var at = s.Player.Center + new Vector2(60, 0);
        var boss = new Butterfly(at);
        var slime = new SlimeEnemy(at);
        s.Add(boss);
        s.Add(slime);
        TestHost.Run("run 2");
        int bossHealth = boss.Health, slimeHealth = slime.Health;
        s.Add(new Explosion(at));
        TestHost.Run("run 2");
        Assert.True(boss.Health < bossHealth);
        // The slime may die from the blast and leave the scene, which also counts as a hit.
        Assert.True(slime.Health < slimeHealth || slime.Scene == null);
    }

    [Fact]
    public void PlayerMovesTeleportsAttacksTowardTheCursorAndDies() {
        RpgGameScene s = Start();
        RpgPlayer p = s.Player;
        Vector2 from = p.Position;
        // D held for 30 frames moves the player over 40 px right and not at all vertically.
        TestHost.Run("press D 30");
        Assert.True(p.X - from.X > 40);
        Assert.Equal(from.Y, p.Y);

        int mana = p.PlayerStats.Mana;
        float x = p.X;
        // Teleport costs 2 mana; after it, the player ends at least 40 px further right.
        TestHost.Run("run 240", "press Space", "run 1"); // teleport starts on a 4 s cooldown
        Assert.Equal(mana - 2, p.PlayerStats.Mana);
        TestHost.Run("run 30");
        Assert.True(p.X - x >= 40);
        mana = p.PlayerStats.Mana;

        // One click fires one shot, costs 1 mana and goes toward the cursor: a dot product over
        // 0.9 means within about 26 degrees.
        TestHost.Run("press MouseLeft 2");
        LinearProjectile shot = Assert.Single(All<LinearProjectile>(s));
        Assert.True(shot.FromPlayer);
        Vector2 toCursor = Vector2.Normalize(s.Tracker.GetEntity<Cursor>().TruePosition - shot.Center);
        Assert.True(Vector2.Dot(Vector2.Normalize(shot.Direction), toCursor) > 0.9f);
        Assert.Equal(mana - 1, p.PlayerStats.Mana);

        p.TakeDamage(1, Vector2.UnitX);
        // One damage leaves 3 health, so the player starts with 4.
        Assert.Equal(3, p.Health);
        p.TakeDamage(1, Vector2.UnitX);
        Assert.Equal(3, p.Health); // immune just after a hit
        // After 60 frames the immunity is over, so 5 damage kills and removes the player's
        // collider.
        TestHost.Run("run 60");
        p.TakeDamage(5, Vector2.UnitX);
        Assert.True(s.PlayerDead);
        Assert.Null(p.Collider);
        // 200 frames later the death screen's end menu is shown.
        TestHost.Run("run 200");
        Assert.Single(All<EndMenu>(s));
    }

    [Theory]
    [InlineData(typeof(SlimeEnemy))]
    [InlineData(typeof(SmallSlimeEnemy))]
    [InlineData(typeof(SingleshotEnemy))]
    [InlineData(typeof(TripleshotEnemy))]
    [InlineData(typeof(WigglySingleshotEnemy))]
    [InlineData(typeof(SpinEnemy))]
    [InlineData(typeof(Butterfly))]
    public void EachEnemyMovesOrAttacks(Type type) {
        RpgGameScene s = Start();
        Tough(s);
        // The enemy is made with only its position, 80 px right of the player.
        var enemy = (Enemy)Activator.CreateInstance(type, s.Player.Center + new Vector2(80, 0));
        s.Add(enemy);
        Vector2 from = enemy.Position;
        bool shot = false;
        // At most 40 rounds of 15 frames, 600 frames in all; the loop stops early once an enemy
        // shot appears.
        for (int i = 0; i < 40 && !shot; i++) {
            TestHost.Run("run 15");
            shot = All<Projectile>(s).Any(pr => !pr.FromPlayer);
        }
        // Any sign of life passes: a shot, a move, damage to the player or the enemy leaving the
        // scene.
        Assert.True(shot || enemy.Position != from || s.Player.Health < 999 || enemy.Scene == null,
            $"{type.Name} neither moved nor attacked");
    }

    [Fact]
    public void ButcherberriesStandStillAndTheirDeathGlitchesThePlayer() {
        RpgGameScene s = Start();
        var berry = new ButcherberriesEnemy(s.Player.Center + new Vector2(80, 0));
        s.Add(berry);
        // 120 frames next to the berries leave the player unglitched, so only their death glitches
        // her.
        TestHost.Run("run 120");
        Assert.False(s.Player.GlitchedState);
        s.Add(new Explosion(berry.Center));
        TestHost.Run("run 20");
        Assert.Null(berry.Scene);
        Assert.True(s.Player.GlitchedState);
    }

    [Fact]
    public void DeathOffersANewRunThatClearsPlaymapSoTheTriggerStartsAgain() {
        RpgGameScene s = Start();
        // 9 damage is more than the player's health, so she dies.
        s.Player.TakeDamage(9, Vector2.UnitX);
        TestHost.Run("run 200");
        Assert.Single(All<EndMenu>(s));
        // MenuConfirm on the end menu picks the new run and returns to the level with the same
        // session.
        TestHost.Run("press MenuConfirm", "run 60");
        Celeste.Level level = TestHost.Get().Level;
        Assert.NotNull(level);
        Assert.Same(s.ReturnTo.Session, level.Session);
        Assert.False(level.Session.GetFlag("playmap"));
        Assert.False(level.Session.GetFlag("quitout"));
        // With both flags clear, the trigger starts a fresh scene with a fresh map.
        TestHost.Run("player 128 150", "run 5");
        var again = Assert.IsType<RpgGameScene>(Engine.Scene);
        Assert.NotSame(s, again);
        Assert.NotSame(s.Map, again.Map);
    }

    [Theory]
    [InlineData(false)] // quit from the pause menu
    [InlineData(true)]  // quit from the death screen
    public void QuittingSetsQuitoutAndKeepsPlaymapSoTheTriggerStaysShut(bool dead) {
        RpgGameScene s = Start();
        if (dead) {
            s.Player.TakeDamage(9, Vector2.UnitX);
            // On the death menu one MenuDown reaches the quit entry; from the pause menu it takes
            // two.
            TestHost.Run("run 200", "press MenuDown", "run 2", "press MenuConfirm", "run 60");
        } else {
            TestHost.Run("press Pause", "run 5", "press MenuDown", "run 1", "press MenuDown", "run 2", "press MenuConfirm", "run 60");
        }
        Celeste.Level level = TestHost.Get().Level;
        Assert.NotNull(level);
        Assert.True(level.Session.GetFlag("quitout"));
        Assert.True(level.Session.GetFlag("playmap"));
        TestHost.Run("player 128 150", "run 5");
        // With "playmap" kept, walking into the trigger leaves the level as the current scene.
        Assert.Same(level, Engine.Scene);
    }

    [Fact]
    public void PauseMenuContinueResumesTheRun() {
        RpgGameScene s = Start();
        TestHost.Run("press Pause", "run 5");
        // While paused the scene cannot be paused again; MenuConfirm on the first entry resumes
        // it.
        Assert.False(s.CanPause);
        TestHost.Run("press MenuConfirm", "run 5");
        Assert.True(s.CanPause);
        Assert.False(s.Paused);
        Assert.Same(s, Engine.Scene);
    }

    [Fact]
    public void TakingAnItemThroughTheSwapMenuChangesStatsAndAFullInventoryDropsTheReplacedItem() {
        RpgGameScene s = Start();
        RpgPlayer p = s.Player;
        // The start room holds exactly one item, a silver berry.
        ItemSpawn berry = Assert.Single(All<ItemSpawn>(s));
        p.Center = berry.Center;
        // The first F opens the swap menu and puts the player in a cutscene state; the second
        // takes the item.
        TestHost.Run("press F", "run 2");
        Assert.Single(All<PassiveSwapMenu>(s));
        Assert.True(p.IsCutsceneState());
        TestHost.Run("press F", "run 2");
        Assert.Empty(All<PassiveSwapMenu>(s));
        Assert.IsType<SilverBerryItem>(p.Inventory.PassiveItems[0]);
        Assert.True(p.PlayerStats.HasSilver);
        // The silver berry sets the max health to 1.
        Assert.Equal(1, p.MaxHealth);
        Assert.Empty(All<ItemSpawn>(s));

        // Six MapItems fill every slot, so the smoothie below must replace one.
        for (int i = 0; i < 6; i++) p.Inventory.ReplaceItem(new MapItem(p), i);
        var smoothie = new ItemSpawn(p.Center, new MauveSmoothie(p));
        s.Add(smoothie);
        TestHost.Run("run 2", "press F", "run 2", "press F", "run 2");
        Assert.IsType<MauveSmoothie>(p.Inventory.PassiveItems[0]);
        // The smoothie in slot 0 gives a speed multiplier of 1.2, checked to three decimals.
        Assert.Equal(1.2f, p.PlayerStats.SpeedMultiplier, 3);
        Assert.Single(All<ItemSpawn>(s)); // the map it replaced lies on the ground
        Assert.Null(smoothie.Scene);
    }

    [Fact]
    public void ItemEntranceLeadsToAnObservatoryWhoseConstellationChangesStatsAndBack() {
        RpgGameScene s = Start();
        string entrance = s.Map.Rooms.Keys.First(k => k.StartsWith("itementrance"));
        RoomData room = Enter(s, entrance);
        // Y 48 is the top of the entrance room, where its loading zone is expected to lead to the
        // observatory.
        s.Player.Center = new Vector2(room.X + 160, room.Y + 48);
        TestHost.Run("run 40");
        Assert.Equal("observatory_0", s.Map.CurrentRoom);
        Assert.Equal(1, s.ObservatoryCount);
        Observatory obs = Assert.Single(All<Observatory>(s));

        // Every public field of the stats object is read by reflection, so any changed stat makes
        // before and after differ.
        object[] before = typeof(RpgPlayer.Stats).GetFields().Select(f => f.GetValue(s.Player.PlayerStats)).ToArray();
        // Stands the player just beside the observatory so F reaches it.
        s.Player.Position = obs.Position - new Vector2(4, 6);
        TestHost.Run("run 2", "press F", "run 2");
        Assert.Single(All<ObservatoryMenu>(s));
        // The menu runs for 480 frames before F picks, and 600 more frames let the choice take
        // effect.
        TestHost.Run("run 480", "press F", "run 600");
        object[] after = typeof(RpgPlayer.Stats).GetFields().Select(f => f.GetValue(s.Player.PlayerStats)).ToArray();
        Assert.NotEqual(before, after);
        Assert.Empty(All<Observatory>(s));

        RpgLoadingZone back = Assert.Single(All<RpgLoadingZone>(s));
        // The observatory's way back leads to the entrance it was reached from.
        Assert.Equal(entrance, back.RoomId);
        s.Player.Center = back.Center;
        TestHost.Run("run 40");
        Assert.Equal(entrance, s.Map.CurrentRoom);
        // Back in the entrance, its loading zone leads to the observatory again.
        Assert.Equal("observatory_0", Assert.Single(All<RpgLoadingZone>(s)).RoomId);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void BeatingTheBossBehindTheOutroWinsAndSetsWinmapOrSilverwin(bool silver) {
        RpgGameScene s = Start();
        Tough(s);
        string outro = s.Map.Rooms.Keys.Single(k => k.StartsWith("outro"));
        RoomData room = Enter(s, outro);
        // Entering the outro room drops an item at once.
        Assert.NotEmpty(All<ItemSpawn>(s)); // the outro drops an item on entry
        s.Player.Center = new Vector2(room.X + 160, room.Y + 48);
        TestHost.Run("run 40");
        Assert.Equal("boss_0", s.Map.CurrentRoom);
        Butterfly boss = Assert.Single(All<Butterfly>(s));
        Assert.True(s.ShowBossBar);
        TestHost.Run("run 200");
        if (silver) {
            // The silver case marks every room cleared, no hits taken and the silver berry held.
            foreach (RoomData r in s.Map.Rooms.Values) r.Cleared = true;
            s.HitsTaken = 0;
            s.Player.PlayerStats.HasSilver = true;
        }
        // Four health left, so the one explosion below kills the boss.
        boss.Health = 4;
        s.Add(new Explosion(boss.Center));
        TestHost.Run("run 20");
        Assert.Null(boss.Scene);
        Assert.True(s.PlayerWon);
        TestHost.Run("run 360");
        Assert.Single(All<EndMenu>(s));
        // MenuConfirm on the win menu returns to the level, where exactly one of the two flags is
        // set.
        TestHost.Run("press MenuConfirm", "run 10");
        Celeste.Level level = TestHost.Get().Level;
        Assert.NotNull(level);
        Assert.Equal(silver, level.Session.GetFlag("silverwin"));
        Assert.Equal(!silver, level.Session.GetFlag("winmap"));
    }

    [Fact]
    public void MapShowsWhileTabIsHeldAndNoLongerOpensAfterDeath() {
        RpgGameScene s = Start();
        MapMenu map = Assert.Single(All<MapMenu>(s));
        // Opacity is a private field of the map menu, read by reflection.
        float Opacity() => (float)typeof(MapMenu).GetField("Opacity", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(map);
        // Tab held for 30 frames fades the map fully in; 30 frames after release it is fully out.
        TestHost.Run("press Tab 30");
        Assert.Equal(1f, Opacity());
        TestHost.Run("run 30");
        Assert.Equal(0f, Opacity());
        // After the player dies, holding Tab no longer opens the map.
        s.Player.TakeDamage(9, Vector2.UnitX);
        TestHost.Run("press Tab 30");
        Assert.Equal(0f, Opacity());
    }

    [Theory]
    [InlineData(typeof(SobItem), 2)]
    [InlineData(typeof(TestItem), 2)]
    public void ShotItemsAddTheirShotsToEachClick(Type item, int shots) {
        RpgGameScene s = Start();
        RpgPlayer p = s.Player;
        // The item replaces slot 0 and is made with the player as its only argument.
        p.Inventory.ReplaceItem((Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities.PlayerInventory.PassiveItem)Activator.CreateInstance(item, p), 0);
        // One click then gives the expected number of player shots.
        TestHost.Run("press MouseLeft 2");
        Assert.Equal(shots, All<Projectile>(s).Count(pr => pr.FromPlayer));
    }

    [Fact]
    public void RoutingStarShotsFollowOneSmoothWave() {
        RpgGameScene s = Start();
        RpgPlayer p = s.Player;
        p.Inventory.ReplaceItem(new RoutingListStar(p), 0);
        TestHost.Run("press MouseLeft 2", "run 3");
        LinearProjectile shot = All<LinearProjectile>(s).First(pr => pr.FromPlayer);
        Vector2 move = p.PlayerStats.ProjectileMovement(shot);
        // Twenty more calls with the same shot give the same vector, and it differs from straight
        // motion along the shot's direction.
        Assert.All(Enumerable.Range(0, 20), _ => Assert.Equal(move, p.PlayerStats.ProjectileMovement(shot)));
        Assert.NotEqual(shot.Direction * shot.Speed, move);
    }

    [Fact]
    public void SauceGrowsDamagePerHitAndPlanetOrbitsTwoOrbsPerRoom() {
        RpgGameScene s = Start();
        RpgPlayer p = s.Player;
        p.Inventory.ReplaceItem(new SauceItem(p), 0);
        p.Inventory.ReplaceItem(new PlanetItem(p), 1);
        float damage = p.PlayerStats.Damage;
        p.TakeDamage(1, Vector2.UnitX);
        // Sauce adds 1 damage for each hit the player takes.
        Assert.Equal(damage + 1, p.PlayerStats.Damage);
        Assert.Empty(All<RotateProjectile>(s));
        // The planet's orbs only appear on room entry: none before, two after entering a spawnitem
        // room, and the damage gained from the hit stays.
        Enter(s, s.Map.Rooms.Keys.First(k => k.StartsWith("spawnitem")));
        Assert.Equal(2, All<RotateProjectile>(s).Count);
        Assert.Equal(damage + 1, p.PlayerStats.Damage);
    }
}
