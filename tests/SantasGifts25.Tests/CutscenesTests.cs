/*
 * Plays the mod's cutscenes and custom player states in small test maps through the shared host,
 * then checks the flags, music, lighting, positions and player states they leave behind. Each test
 * loads one room of a cutscenes map and drives it with scripted commands or held keys. It advances
 * frame by frame until a scene ends or a condition holds. Skipping goes through the pause menu.
 * Several theories run the same room both played out and skipped, then compare the end states.
 */
using System;
using System.Linq;
using Celeste;
using Celeste.Mod.SantasGifts25;
using Celeste.Mod.SantasGifts25.Components;
using Celeste.Mod.SantasGifts25.Cutscenes;
using Celeste.Mod.SantasGifts25.Entities;
using Celeste.Mod.SantasGifts25.States;
using Microsoft.Xna.Framework;
using Monocle;
using Xunit;

namespace SantasGifts25.Tests;

/// <summary>
/// Shares the host collection with the other test classes, so these tests run one at a time against
/// one game host and must leave no key or aim held behind them.
/// </summary>
[Collection("host")]
public class CutscenesTests {
    private static Level Level => TestHost.Get().Level;
    private static Player Player => TestHost.Get().Player;
    private static bool Flag(string name) => Level.Session.GetFlag(name);
    private static T Find<T>() where T : Entity => Level.Entities.OfType<T>().FirstOrDefault();
    private static int Count<T>() where T : Entity => Level.Entities.OfType<T>().Count();
    /// <summary>
    /// A scene counts as running while the level reports a cutscene or while any CutsceneEntity is
    /// still in it.
    /// </summary>
    private static bool InScene => Level.InCutscene || Find<CutsceneEntity>() != null;

    /// <summary>Loads a room of a cutscenes-*.xml map with the aim let go, and runs two frames.</summary>
    private static void Load(string map, string room = null) =>
        TestHost.Run($"load {TestHost.Map("cutscenes-" + map + ".xml")} {room}", "aim 0 0", "run 2");

    /// <summary>
    /// Checks the condition before each single frame and once more after the loop, so a condition
    /// that already holds costs no frames; still failing after max frames fails the test.
    /// </summary>
    private static void RunUntil(Func<bool> done, int max = 3000) {
        for (int i = 0; i < max && !done(); i++) TestHost.Get().Run(1);
        Assert.True(done(), "ran out of frames");
    }

    /// <summary>Skips the running cutscene through the pause menu, as a player does.</summary>
    private static void Skip() => TestHost.Run("press Pause", "press MenuDown", "press MenuConfirm", "run 1");

    /// <summary>Holds a button while the action runs; lets go of it and the aim after.</summary>
    private static void Hold(string button, Action action) {
        // Takes the first key bound to the button and holds it at keyboard level, so it stays down
        // across every frame the action runs.
        var key = TestHost.Get().KeysOf(button)[0];
        MInput.Keyboard.Hold(key, true);
        try {
            action();
        } finally {
            // The release sits in finally, so a failing assertion inside the action still lets go
            // of the key; one frame then runs with the key up and the aim centred.
            MInput.Keyboard.Hold(key, false);
            TestHost.Run("aim 0 0", "run 1");
        }
    }

    private static void AssertFlags(string on, string off) {
        // An empty list splits into nothing, so passing "" checks no flags.
        foreach (string f in on.Split(',', StringSplitOptions.RemoveEmptyEntries)) Assert.True(Flag(f), f + " should be on");
        foreach (string f in off.Split(',', StringSplitOptions.RemoveEmptyEntries)) Assert.False(Flag(f), f + " should be off");
    }

    // -- the [CustomEvent] cutscenes, each started by its eventTrigger --

    [Theory]
    [InlineData("escalla", "intro", "welvitia_escalla_ranOnce", "")]
    [InlineData("escalla", "cave", "welvitia_escalla_caveScene", "")]
    [InlineData("escalla", "bonfire", "", "")]
    [InlineData("escalla", "fall", "welvitia_escalla_shake0,welvitia_escalla_debris0", "welvitia_escalla_blackout")]
    [InlineData("escalla", "leave", "", "")]
    [InlineData("mycelia", "intro", "", "")]
    [InlineData("mycelia", "lab", "welvitia_mycelia_bg,welvitia_lab_leave", "welvitia_lab_alarm")]
    [InlineData("mycelia", "tower", "welvitia_mycelia_shroomappear", "")]
    [InlineData("mycelia", "end", "welvitia_final_heart", "")]
    [InlineData("space", "hub", "welvitia_planet_cyanilAct", "welvitia_planet_myceliaAct")]
    [InlineData("space", "hub2", "welvitia_planet_myceliaAct", "welvitia_planet_cyanilAct")]
    public void EventTriggerPlaysItsCutsceneThroughToItsFlags(string map, string room, string on, string off) {
        Load(map, room);
        RunUntil(() => !InScene);
        AssertFlags(on, off);
    }

    /// <summary>
    /// A skip can end with different flags than a played scene: the fall leaves blackout on and
    /// shake and debris off, the reverse of its played ending, and the lab skip leaves the
    /// background flag off.
    /// </summary>
    [Theory]
    [InlineData("escalla", "intro", "welvitia_escalla_ranOnce", "")]
    [InlineData("escalla", "cave", "welvitia_escalla_caveScene", "")]
    [InlineData("escalla", "fall", "welvitia_escalla_blackout", "welvitia_escalla_shake0,welvitia_escalla_debris0")]
    [InlineData("mycelia", "intro", "", "")]
    [InlineData("mycelia", "lab", "welvitia_lab_leave", "welvitia_mycelia_bg")]
    [InlineData("mycelia", "tower", "welvitia_mycelia_shroomappear", "")]
    [InlineData("mycelia", "end", "welvitia_final_heart", "")]
    [InlineData("space", "hub", "welvitia_planet_cyanilAct", "welvitia_planet_myceliaAct")]
    public void SkippedCutsceneEndsWithItsFlags(string map, string room, string on, string off) {
        Load(map, room);
        TestHost.Run("run 20"); // into the first dialog, where there is one
        Assert.True(InScene);
        Skip();
        // Skip runs only one frame, so the scene must be gone within it.
        Assert.False(InScene);
        AssertFlags(on, off);
        TestHost.Run("run 600"); // a skipped scene's dialog runs no more of its callbacks
        AssertFlags(on, off);
    }

    [Theory]
    [InlineData("escalla", "intro", "welvitia_escalla_intro")]
    [InlineData("escalla", "fall", "welvitia_escalla_teleportNode")]
    public void SkipPutsThePlayerAtTheCutscenesNode(string map, string room, string node) {
        Load(map, room);
        // Skipping right after the load still puts the player exactly on the scene's node.
        Skip();
        Assert.Equal(CutsceneNode.Find(node).Position, Player.Position);
    }

    [Fact]
    public void IntroWalksAndJumpsToItsLastNodeAndGivesControlBack() {
        Load("escalla", "intro");
        Assert.Equal(Player.StDummy, Player.StateMachine.State);
        RunUntil(() => !InScene);
        Assert.Equal(Player.StNormal, Player.StateMachine.State);
        // The player ends on the intro node's X or up to 4 px left of it.
        Assert.InRange(Player.X, CutsceneNode.Find("welvitia_escalla_intro").X - 4, CutsceneNode.Find("welvitia_escalla_intro").X);
    }

    /// <summary>
    /// The cave ends at lighting 0.5 whether it is played or skipped, while the bonfire room ends
    /// at 0.6 with the player's light at full.
    /// </summary>
    [Theory]
    [InlineData("cave", false, 0.5f, 0.9f)]
    [InlineData("cave", true, 0.5f, 0.9f)]
    [InlineData("bonfire", false, 0.6f, 1f)]
    public void BonfireScenesLightTheFire(string room, bool skip, float lighting, float playerLight) {
        Load("escalla", room);
        if (skip) Skip();
        RunUntil(() => !InScene);
        Assert.Equal(Bonfire.Mode.Lit, Find<Bonfire>().mode);
        Assert.Equal(lighting, Level.Lighting.Alpha);
        Assert.Equal(playerLight, Player.Light.Alpha, 3);
        Assert.Equal(Player.StNormal, Player.StateMachine.State);
    }

    [Fact]
    public void FallEndsInTheBigFallStateWhichLandsBackInNormal() {
        Load("escalla", "fall");
        // By the time the debris flag is set, the player is already falling in the bigFall
        // animation; two frames later the player is back in the normal state.
        RunUntil(() => Flag("welvitia_escalla_debris0"));
        Assert.Equal(Player.StReflectionFall, Player.StateMachine.State);
        Assert.Equal("bigFall", Player.Sprite.CurrentAnimationID);
        TestHost.Run("run 2");
        Assert.Equal(Player.StNormal, Player.StateMachine.State);
    }

    [Fact]
    public void LabRaisesAndClearsTheAlarmAndTeleportsToItsSecondNode() {
        Load("mycelia", "lab");
        RunUntil(() => Flag("welvitia_lab_alarm"));
        // The colour grade goes to panicattack while the alarm is on, then to mycelia2 once the
        // player is at the second node, and to blackout at the end.
        Assert.Equal("panicattack", Level.colorGradeTo);
        RunUntil(() => Flag("welvitia_mycelia_bg"));
        Assert.False(Flag("welvitia_lab_alarm"));
        Assert.Equal(CutsceneNode.Find("welvitia_lab_node2").X, Player.X);
        Assert.Equal("SSC2025/welvitia/mycelia2", Level.colorGradeTo);
        RunUntil(() => !InScene);
        Assert.Equal("SSC2025/welvitia/blackout", Level.colorGradeTo);
        Assert.Equal("event:/welvitia/ssc25/music/mycelia_reveal", Level.Session.Audio.Music.Event);
        Assert.Equal(Player.StNormal, Player.StateMachine.State);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void MyceliaEndSwitchesTheMusicToNightingale(bool skip) {
        Load("mycelia", "end");
        if (skip) Skip();
        RunUntil(() => !InScene);
        Assert.Equal("event:/welvitia/ssc25/music/nightingale", Level.Session.Audio.Music.Event);
        // The ethereal music parameter is checked only for the played scene; a skip is checked
        // only for the music event.
        if (!skip) Assert.Equal(1f, Level.Session.Audio.Music.GetParam("ethereal"));
        Assert.Equal(Player.StNormal, Player.StateMachine.State);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void NaomiIntroSetsItsFlagsAndAddsOneLifeBar(bool skip) {
        Load("naomi", "sky");
        Assert.NotNull(Find<CS_NAOMI>());
        if (skip) Skip();
        RunUntil(() => !InScene);
        AssertFlags("welvitia_NAOMI_FadeToBlack,welvitia_NAOMI_Mist,welvitia_NAOMI_Rain,welvitia_NAOMI_Title", "welvitia_NAOMI_Vignette");
        // The life bar is counted one frame after the scene ends, and exactly one is expected
        // whether the scene was played or skipped.
        TestHost.Run("run 1");
        Assert.Equal(1, Count<Airship.LifeBar>());
        Assert.Equal("event:/welvitia/ssc25/music/alien_manifest", Level.Session.Audio.Music.Event);
        Assert.Equal(1, Level.Session.Audio.Music.Progress);
        if (skip) Assert.Equal(CutsceneNode.Find("welvitia_NAOMI_StartNode").Position, Player.Position);
    }

    [Fact]
    public void SpaceSceneActivatesCyanilWithAPingAtItsPlaceOnTheMap() {
        Load("space", "hub");
        Planet cyanil = Level.Entities.OfType<Planet>().First(p => p.Name == "Cyanil");
        Assert.False(cyanil.Activated);
        RunUntil(() => !InScene);
        Assert.True(cyanil.Activated && cyanil.Accessible);
        Assert.False(Level.Entities.OfType<Planet>().First(p => p.Name == "Mycelia").Activated);
        Assert.Equal(new Vector2(1665, 920), Find<MapPing>().Position);
    }

    [Fact]
    public void CyanilRadioSceneTurnsTheSpaceshipRightAndFadesOut() {
        Load("space", "cyanil");
        // Puts the player straight into the spaceship state and onto the scene's spot. The scene
        // turns the ship to PiOver2, a quarter turn from the rotation 0 that an up aim gives in
        // the thrust test.
        TestHost.Run("state Spaceship", "player 1504 112", "run 2");
        Assert.True(Flag("welvitia_cyanil_fadein"));
        Assert.Equal(MathHelper.PiOver2, Player.Get<Spaceship.ShipStats>().ship.sprite.Rotation, 4);
        RunUntil(() => !InScene);
        Assert.True(Flag("welvitia_cyanil_fadeout"));
        Assert.Equal(Spaceship.SpaceshipState, Player.StateMachine.State);
    }

    // -- player states --

    [Fact]
    public void AirshipTriggerFliesThePlayerWithItsOwnSettings() {
        Load("naomi", "waves");
        Assert.Equal(Airship.AirshipState, Player.StateMachine.State);
        Airship.AirStats stats = Player.Get<Airship.AirStats>();
        Assert.Equal(120f, stats.topSpeed);
        Assert.Equal("welvitia_ship2", stats.sprite);
        Assert.Equal(240f, stats.accel);
        Assert.Equal(480f, stats.decel);
        Assert.NotNull(Find<Airship.AirRender>());
        Assert.False(Player.Sprite.Visible);
        TestHost.Run("aim 1 0", "run 15");
        // At 60 frames a second, 15 frames is 0.25 s, so accel 240 gives 60. Thirty more frames
        // would reach 180, but speed stops at the top speed of 120. Decel 480 over 15 frames takes
        // 120 back to 0.
        Assert.Equal(60f, Player.Speed.X, 1);
        TestHost.Run("run 30");
        Assert.Equal(120f, Player.Speed.X);
        TestHost.Run("aim 0 0", "run 15");
        Assert.Equal(0f, Player.Speed.X);
    }

    [Fact]
    public void DisabledAirshipTriggerLandsTheShip() {
        Load("naomi", "waves");
        Assert.Equal(Airship.AirshipState, Player.StateMachine.State);
        // The disabled trigger at 650,100 takes the player out of the airship within two frames;
        // the AirRender is gone one frame after the stats.
        TestHost.Run("player 650 100", "run 2");
        Assert.Equal(Player.StNormal, Player.StateMachine.State);
        Assert.Null(Player.Get<Airship.AirStats>());
        Assert.True(Player.Sprite.Visible);
        TestHost.Run("run 1");
        Assert.Null(Find<Airship.AirRender>());
    }

    [Fact]
    public void ShootingDownAWaveAdvancesWaveIndexAndSpawnsTheNext() {
        Load("naomi", "waves");
        // After 80 frames the first fighter has reached Node1B and the Bullet2 flag is on.
        TestHost.Run("run 80");
        Airship.Fighter fighter = Find<Airship.Fighter>();
        Assert.Equal(CutsceneNode.Find("welvitia_NAOMI_Node1B").Position, fighter.Position);
        Assert.True(Flag("welvitia_NAOMI_Bullet2"));
        Assert.NotNull(Find<Airship.LifeBar>());
        TestHost.Run("player 600 84");
        // Grab is held from 600,84 until the fighter leaves the scene. Downing it moves WaveIndex
        // to 1 and clears Bullet2. It also brings two new fighters that start invincible.
        Hold("Grab", () => RunUntil(() => fighter.Scene == null, 600));
        TestHost.Run("run 2");
        Assert.Equal(1, SantasGifts25Module.Session.WaveIndex);
        Assert.False(Flag("welvitia_NAOMI_Bullet2"));
        Assert.Equal(2, Count<Airship.Fighter>());
        Assert.True(Find<Airship.Fighter>().Invincible);

        // Both fighters of a wave downed in the same frame still bring the next.
        foreach (Airship.Fighter f in Level.Entities.OfType<Airship.Fighter>()) f.remainingLife = 0;
        // Zeroing both fighters' life at once still steps WaveIndex from 1 to 2 within three
        // frames.
        TestHost.Run("run 3");
        Assert.Equal(2, SantasGifts25Module.Session.WaveIndex);
    }

    [Fact]
    public void FightersAreInvincibleUntilTheyReachTheirNode() {
        Load("naomi", "waves");
        TestHost.Run("run 5", "player 600 84");
        Airship.Fighter fighter = Find<Airship.Fighter>();
        // A hit before the fighter reaches its node leaves its life at 75; after 60 frames the
        // same hit takes it to 74.
        fighter.TakeDamage();
        Assert.Equal(75, fighter.remainingLife);
        TestHost.Run("run 60");
        fighter.TakeDamage();
        Assert.Equal(74, fighter.remainingLife);
    }

    [Fact]
    public void TheBossWaveSetsSuccessAndStartsTheWavesOver() {
        Load("naomi", "waves");
        // With WaveIndex at 9, the next frames bring the boss ship instead of fighters.
        SantasGifts25Module.Session.WaveIndex = 9;
        TestHost.Run("run 2");
        Airship.BossShip boss = Find<Airship.BossShip>();
        Assert.Equal(CutsceneNode.Find("welvitia_NAOMI_BossA").Y, boss.Y);
        // The boss starts at BossA's Y and within 2 px left of its X; by the time Success is set
        // it stands at BossB's X and WaveIndex is back to 0.
        Assert.InRange(boss.X, CutsceneNode.Find("welvitia_NAOMI_BossA").X - 2, CutsceneNode.Find("welvitia_NAOMI_BossA").X);
        Assert.True(boss.Invincible);
        RunUntil(() => Flag("welvitia_NAOMI_Success"), 200);
        Assert.Equal(CutsceneNode.Find("welvitia_NAOMI_BossB").X, boss.X);
        Assert.Equal(0, SantasGifts25Module.Session.WaveIndex);
    }

    [Fact]
    public void LifeBarTakesHitsInsteadOfDeathThenFailsTheWaves() {
        Load("naomi", "waves");
        TestHost.Run("run 3");
        Airship.LifeBar bar = Find<Airship.LifeBar>();
        SantasGifts25Module.Session.WaveIndex = 4;
        // Die returns null while the bar takes the hit, and the bar then reads 4. A second death
        // one frame later takes nothing. Deaths 95 frames apart each take one more, so four of
        // them empty the bar.
        Assert.Null(Player.Die(Vector2.Zero));
        Assert.Equal(4, bar.Remaining);
        TestHost.Run("run 1");
        Player.Die(Vector2.Zero);
        Assert.Equal(4, bar.Remaining);
        TestHost.Run("run 95");
        for (int i = 0; i < 4; i++) {
            Player.Die(Vector2.Zero);
            TestHost.Run("run 95");
        }
        Assert.Equal(0, bar.Remaining);
        Assert.False(Flag("welvitia_NAOMI_Failure"));
        // With the bar at 0, the next death sets the failure flag and resets WaveIndex from 4 to
        // 0, and the player is still not dead.
        Player.Die(Vector2.Zero);
        Assert.True(Flag("welvitia_NAOMI_Failure"));
        Assert.Equal(0, SantasGifts25Module.Session.WaveIndex);
        Assert.False(Player.Dead);
    }

    [Fact]
    public void SpaceshipThrustsAlongTheAimWhileGrabIsHeld() {
        Load("space", "cyanil");
        // The state is set directly rather than through a trigger; entering it adds ShipStats and
        // hides the normal sprite.
        Player.StateMachine.State = Spaceship.SpaceshipState;
        Spaceship.ShipStats stats = Player.Get<Spaceship.ShipStats>();
        Assert.Equal(140f, stats.accel);
        Assert.False(Player.Sprite.Visible);
        TestHost.Run("aim 0 -1", "run 1");
        Assert.Equal(0f, stats.ship.sprite.Rotation, 4);
        // Aiming alone turns the ship to 0 for up but gives no speed, because thrust needs Grab.
        Assert.Equal(Vector2.Zero, Player.Speed);
        TestHost.Run("press Grab 30");
        // -70 is accel 140 over 30 frames, half a second, upward. The speed then holds at -70 over
        // two more frames while the animation moves from start to nothrust.
        Assert.Equal(-70f, Player.Speed.Y, 0);
        Assert.Equal("start", stats.ship.sprite.CurrentAnimationID);
        TestHost.Run("run 2");
        Assert.Equal("nothrust", stats.ship.sprite.CurrentAnimationID);
        Assert.Equal(-70f, Player.Speed.Y, 0);
        // Leaving the state removes ShipStats and shows the normal sprite again.
        Player.StateMachine.State = Player.StNormal;
        TestHost.Run("aim 0 0");
        Assert.Null(Player.Get<Spaceship.ShipStats>());
        Assert.True(Player.Sprite.Visible);
    }

    /// <summary>
    /// The moss state is recognised by its state name, not by a number.
    /// </summary>
    private static bool InMoss => Player.StateMachine.GetStateName(Player.StateMachine.State) == "SantasGifts25/Moss";

    [Fact]
    public void GrabInMossClimbsWithTheClimbSpriteUntilTheMossIsLeft() {
        Load("moss");
        Hold("Grab", () => {
            TestHost.Run("run 1");
            Assert.True(InMoss);
            PlayerSpriteReplacement replacement = Player.Get<PlayerSpriteReplacement>();
            Assert.False(Player.Sprite.Visible);
            TestHost.Run("aim 0 -1", "run 20");
            // Climbing up in moss gives -60 with the climb animation; 40 frames later the player
            // is still in moss but no longer rising.
            Assert.Equal(-60f, Player.Speed.Y);
            Assert.Equal("climb", replacement.Sprite.CurrentAnimationID);
            TestHost.Run("run 40");
            Assert.True(InMoss);
            Assert.True(Player.Speed.Y >= 0f);
            // Moving right off the moss ends the state; after release the replacement sprite is
            // gone and the normal sprite shows again.
            TestHost.Run("aim 1 0", "run 40");
        });
        Assert.False(InMoss);
        Assert.Null(Player.Get<PlayerSpriteReplacement>());
        Assert.True(Player.Sprite.Visible);
    }

    [Fact]
    public void JumpingOffMossCostsStaminaAndBansItForAMoment() {
        Load("moss");
        Hold("Grab", () => {
            TestHost.Run("run 1");
            float stamina = Player.Stamina;
            TestHost.Run("press Jump");
            Assert.False(InMoss);
            // A jump from moss costs more than 27.5 stamina and adds a MossStateBan. That keeps
            // the player out of moss for at least 20 frames with Grab still held, yet moss is
            // entered again within 60 more frames. After release, the ban is gone.
            Assert.True(Player.Stamina < stamina - 27.5f);
            Assert.Contains(Player.Components, c => c.GetType().Name == "MossStateBan");
            TestHost.Run("run 20");
            Assert.False(InMoss);
            RunUntil(() => InMoss, 60);
        });
        Assert.DoesNotContain(Player.Components, c => c.GetType().Name == "MossStateBan");
    }

    [Fact]
    public void LettingGoOrDyingInMossEndsTheClimb() {
        Load("moss");
        // A one-frame Grab followed by release leaves the player outside moss once the hold ends.
        Hold("Grab", () => TestHost.Run("run 1"));
        Assert.False(InMoss);
        Hold("Grab", () => {
            TestHost.Run("run 1");
            Assert.True(InMoss);
            // Dying in moss puts the state straight back to normal and removes the replacement
            // sprite within the same call.
            Player.Die(Vector2.Zero);
            Assert.Equal(Player.StNormal, Player.StateMachine.State);
            Assert.Null(Player.Get<PlayerSpriteReplacement>());
        });
    }

    // -- the space hub --

    [Fact]
    public void MinimapControllerAddsTheMinimapAndMarksItActive() {
        // The flag is cleared first, so the true value after loading can come only from the hub's
        // minimap controller; hub2 adds no minimap.
        SantasGifts25Module.Session.MinimapActive = false;
        Load("space", "hub");
        Assert.True(SantasGifts25Module.Session.MinimapActive);
        Assert.NotNull(Find<Minimap>());
        Load("space", "hub2");
        Assert.Null(Find<Minimap>());
    }

    [Fact]
    public void TalkingToAnActivePlanetSetsItsPortFlagOnce() {
        Load("space", "hub");
        RunUntil(() => !InScene);
        Assert.NotNull(Find<Minimap>());
        TestHost.Run("player 300 112", "run 10");
        TalkComponent.TalkComponentUI prompt = Level.Entities.OfType<TalkComponent.TalkComponentUI>().Single(u => u.Highlighted);
        // After 10 frames at 300,112, the highlighted prompt has slid fully in.
        Assert.Equal(1f, prompt.slide);
        TestHost.Run("press Talk", "run 2");
        Assert.True(Flag("welvitia_space_cyanilport"));
        Assert.Null(prompt.Scene);
        Assert.Null(Find<Minimap>());
        // Clearing the flag and talking again at the same spot leaves it off, so the port flag is
        // set only once; the planet at 40,112 sets the strawberry flag instead.
        Level.Session.SetFlag("welvitia_space_cyanilport", false);
        TestHost.Run("run 10", "press Talk", "run 2");
        Assert.False(Flag("welvitia_space_cyanilport"));
        TestHost.Run("player 40 112", "run 10", "press Talk", "run 2");
        Assert.True(Flag("welvitia_space_strawberry"));
    }

    [Fact]
    public void InactiveAndEscallaPlanetsCannotBeTalkedTo() {
        Load("space", "hub");
        RunUntil(() => !InScene);
        // At 560,112 talking sets neither port flag, and no TalkComponent is under the player.
        TestHost.Run("player 560 112", "run 10", "press Talk", "run 2");
        Assert.False(Flag("welvitia_space_myceliaport"));
        Assert.False(Flag("welvitia_space_escallaport"));
        Assert.Null(TalkComponent.PlayerOver);
    }
}
