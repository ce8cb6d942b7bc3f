/*
 * Exercises the mod's 2D entities and controllers one at a time. Each test loads a room of a
 * movement-<name>.xml map through the shared host and steers the player with aim, press, run and
 * player commands. It then inspects the level's entities, the session's flags and sliders, and the
 * player's state, speed and position. Frame counts in the commands set the timing, so each
 * assertion checks a state at a chosen frame. Private fields and predicates are read by
 * reflection. Module save data and keyboard state are global, so tests set them first or release
 * them afterwards.
 */
using System;
using System.Linq;
using System.Reflection;
using Celeste;
using Celeste.Mod.SantasGifts25;
using Celeste.Mod.SantasGifts25.Components;
using Celeste.Mod.SantasGifts25.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using SantasGifts25.Example;
using Xunit;

namespace SantasGifts25.Tests;

[Collection("host")]
public class MovementTests {
    /// <summary>
    /// Resolved on every access, so after a load these give the new level and player; older
    /// references kept by a test still point to the replaced objects.
    /// </summary>
    private static Level Level => TestHost.Get().Level;
    private static Player Player => TestHost.Get().Player;
    /// <summary>
    /// The room defaults to "a", and the load's printed output is returned.
    /// </summary>
    private static string Load(string map, string room = "a") => TestHost.Run($"load {TestHost.Map("movement-" + map + ".xml")} {room}");
    /// <summary>
    /// Returns null when no entity of the type exists, which the tests use to tell that an entity
    /// has been removed.
    /// </summary>
    private static T First<T>() where T : Entity => Level.Entities.OfType<T>().FirstOrDefault();
    /// <summary>
    /// Matches on the simple type name, for entity types the tests do not reference directly.
    /// </summary>
    private static Entity FirstNamed(string typeName) => Level.Entities.FirstOrDefault(e => e.GetType().Name == typeName);
    /// <summary>
    /// Reads an instance field of any visibility. If no field has the name, GetField returns null
    /// and the call throws.
    /// </summary>
    private static object Field(object o, string name) =>
        o.GetType().GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
    private static bool Flag(string name) => Level.Session.GetFlag(name);

    /// <summary>Holds or lets go of a button while other commands run (the example holds one at a time).</summary>
    private static void Hold(string button, bool down) => MInput.Keyboard.Hold(TestHost.Get().KeysOf(button)[0], down);

    // VeryHeavyThrowable

    /// <summary>Drags the sack right, then lifts it (room a: 1 s of carry stamina, 0.5 s tired pause).</summary>
    private static VeryHeavyThrowable DragAndLift(string room) {
        // Each room sets the sack's own timings, so the same input sequence behaves differently
        // per room.
        Load("vht", room);
        // Settles for 10 frames, drags right for 30 frames of Grab, lifts with 5 frames of Grab
        // while aiming up, then centres the stick.
        TestHost.Run("run 10", "aim 1 0", "press Grab 30", "aim 0 -1", "press Grab 5", "aim 0 0");
        return First<VeryHeavyThrowable>();
    }

    /// <summary>
    /// The session flags VeryHeavyThrowable_InState_N report the sack's state: 1 while dragged, 2
    /// while lifted, 0 once put down.
    /// </summary>
    [Fact]
    public void HeavySackIsDraggedLiftedCarriedUntilTiredThenRests() {
        Load("vht");
        TestHost.Run("run 10", "aim 1 0", "press Grab 30");
        var sack = First<VeryHeavyThrowable>();
        Assert.True(Flag("VeryHeavyThrowable_InState_1"));
        Assert.True(sack.X > 70f, $"dragged to {sack.X}");
        TestHost.Run("aim 0 -1", "press Grab 5", "aim 0 0");
        Assert.True(Flag("VeryHeavyThrowable_InState_2"));
        Assert.Same(sack, Player.Holding?.Entity);
        // The carry stamina slider starts draining as soon as the sack is lifted.
        Assert.True(Level.Session.GetSlider("VHT_Stamina") < 1f);

        // 60 frames of Grab at 60 frames a second is the 1 s of carry stamina in room a. After it
        // the sack is dropped, the player is put in StDummy for the tired pause, and the stamina
        // is refilled to 1.
        TestHost.Run("press Grab 60");
        Assert.True(Flag("VeryHeavyThrowable_InState_0"));
        Assert.False(Flag("VeryHeavyThrowable_InState_2"));
        Assert.Null(Player.Holding);
        Assert.Equal(Player.StDummy, Player.StateMachine.State);
        Assert.Equal(1f, Level.Session.GetSlider("VHT_Stamina"));
        // 40 frames is longer than the 0.5 s (30 frames) tired pause, so the player is back in
        // StNormal.
        TestHost.Run("run 40");
        Assert.Equal(Player.StNormal, Player.StateMachine.State);
    }

    /// <summary>
    /// Room b delays both actions. Ten frames after Jump the player is still in StDummy with no
    /// vertical speed, and eight frames later it is rising. Ten frames after Grab is released the
    /// sack is still held; eight frames later it has been thrown forward and up.
    /// </summary>
    [Fact]
    public void HeavySackDelaysTheJumpAndTheThrow() {
        var sack = DragAndLift("b");
        Hold("Grab", true);
        TestHost.Run("press Jump", "run 10");
        Assert.Equal(Player.StDummy, Player.StateMachine.State);
        Assert.Equal(0f, Player.Speed.Y);
        TestHost.Run("run 8");
        Assert.True(Player.Speed.Y < 0f, "jumped after jumpDelay");
        TestHost.Run("run 30");

        Hold("Grab", false);
        TestHost.Run("run 10");
        Assert.Same(sack, Player.Holding?.Entity);
        TestHost.Run("run 8");
        Assert.Null(Player.Holding);
        Vector2 speed = (Vector2)Field(sack, "Speed");
        Assert.True(speed.X > 0f && speed.Y < 0f, $"thrown forward and up: {speed}");

        // A load during the jump's wind-up leaves the next jump winding up too.
        DragAndLift("b");
        // Grab stays held so that pressing Jump starts the jump's wind-up rather than a throw.
        Hold("Grab", true);
        TestHost.Run("press Jump", "run 2");
        DragAndLift("b");
        Hold("Grab", true);
        TestHost.Run("press Jump", "run 10");
        // Grab is released before the assertion so the key is not left held for the tests that
        // follow, which share the host.
        Hold("Grab", false);
        Assert.Equal(Player.StDummy, Player.StateMachine.State);
    }

    /// <summary>
    /// In room c, the first Grab frame beside the sack does not start a climb. Ten more frames turn
    /// the grab into a drag, during which ClimbCheck toward the sack is false. Lifting there,
    /// against the wall, leaves the sack dragged and not held.
    /// </summary>
    [Fact]
    public void HeavySackBlocksClimbingBesideItAndLiftingAgainstAWall() {
        Load("vht", "c");
        TestHost.Run("run 10", "aim 1 0", "press Grab 1");
        Assert.NotEqual(Player.StClimb, Player.StateMachine.State);
        TestHost.Run("press Grab 10");
        Assert.True(Flag("VeryHeavyThrowable_InState_1"));
        Assert.False(Player.ClimbCheck(1));
        TestHost.Run("aim 0 -1", "press Grab 10", "aim 0 0");
        Assert.True(Flag("VeryHeavyThrowable_InState_1"));
        Assert.Null(Player.Holding);
    }

    // BallAndChain and Magnet

    [Fact]
    public void ChainHoldsThePlayerAtItsLengthAndOnlyOneBallStays() {
        // Walking left for 90 frames leaves a single ball at x = 120, a chain component on the
        // player, and the player 54 to 58 px to the ball's left.
        Load("ball");
        TestHost.Run("run 10", "aim -1 0", "run 90", "aim 0 0");
        var balls = Level.Entities.Where(e => e.GetType().Name == "BallAndChain").ToList();
        Assert.Single(balls);
        Assert.Equal(120f, balls[0].X);
        Assert.NotNull(Player.Components.FirstOrDefault(c => c.GetType().Name == "BallAndChainComponent"));
        Assert.InRange(balls[0].X - Player.X, 54f, 58f);
    }

    /// <summary>
    /// The `?? false` treats a magnet already removed as not collidable. After 40 frames the field
    /// is gone and debris is present. The ball is past x = 180 and has pulled the player past x =
    /// 120; 30 frames later the magnet itself has been removed.
    /// </summary>
    [Fact]
    public void MagnetFieldPullsTheBallWhichBreaksTheMagnet() {
        Load("ball", "b");
        Assert.NotNull(First<MagnetField>());
        TestHost.Run("run 40");
        Assert.False(First<Magnet>()?.Collidable ?? false);
        Assert.Null(First<MagnetField>());
        Assert.NotEmpty(Level.Entities.OfType<Debris>());
        Assert.True(FirstNamed("BallAndChain").X > 180f);
        Assert.True(Player.X > 120f, "pulled along by the chain");
        TestHost.Run("run 30");
        Assert.Null(First<Magnet>());
    }

    [Fact]
    public void MagnetOfUnknownDirectionFailsToLoad() {
        // Room c holds a magnet whose direction is Diagonal, and loading it throws an Exception
        // that names that direction.
        Exception e = Assert.Throws<Exception>(() => Load("ball", "c"));
        Assert.Contains("Invalid direction Diagonal", e.Message);
    }

    // BezierPlumage

    [Fact]
    public void PlumageFliesThePlayerAlongItsCurveAndBoostsOnExit() {
        // Walking right for 30 frames enters the plumage's flight state, whose name is registered
        // under its index.
        Load("bezier");
        TestHost.Run("aim 1 0", "run 30", "aim 0 0");
        Assert.Equal(BezierPlumage.StBezierFly, Player.StateMachine.State);
        Assert.Equal("StBezierFly", Player.StateMachine.GetStateName(BezierPlumage.StBezierFly));
        TestHost.Run("run 120");
        Assert.True(Player.Y < 140f, $"rising along the curve: {Player.Position}");
        // Steps one frame at a time, for up to 200 frames, until the flight state ends, so the
        // exit is caught on the frame it happens.
        for (int i = 0; i < 200 && Player.StateMachine.State == BezierPlumage.StBezierFly; i++) TestHost.Run("run 1");
        Assert.Equal(Player.StNormal, Player.StateMachine.State);
        Assert.InRange(Player.X, 230f, 240f);
        Assert.InRange(Player.Y, 98f, 110f);
        // At the exit the player is between x 230 and 240 and y 98 and 110, and moving right and
        // down along the curve's end.
        Assert.True(Player.Speed.Y > 0f && Player.Speed.X > 0f, $"boosted along the curve's end: {Player.Speed}");
    }

    [Fact]
    public void ShieldedPlumageBouncesAnUndashingPlayer() {
        // The plumage in room b is shielded. A player walking in without dashing is bounced back:
        // it stays in StNormal and ends left of x = 60.
        Load("bezier", "b");
        TestHost.Run("aim 1 0", "run 30", "aim 0 0");
        Assert.Equal(Player.StNormal, Player.StateMachine.State);
        Assert.True(Player.X < 60f);
    }

    // HoneyZipMover

    [Fact]
    public void HoneyZipMoverCarriesThePlayerUntilJumpThenReturns() {
        // A dash right into the block carries the player in StDummy. After 60 frames the block is
        // at (200, 136) with the player at x = 196. A jump frees the player with upward speed, and
        // 150 frames later the block is back at (56, 136).
        Load("honey");
        TestHost.Run("run 5", "aim 1 0", "press Dash", "aim 0 0", "run 60");
        var zip = First<HoneyZipMover>();
        Assert.Equal(new Vector2(200, 136), zip.Position);
        Assert.Equal(Player.StDummy, Player.StateMachine.State);
        Assert.Equal(196f, Player.X);
        TestHost.Run("press Jump");
        Assert.Equal(Player.StNormal, Player.StateMachine.State);
        Assert.True(Player.Speed.Y < 0f);
        TestHost.Run("run 150");
        Assert.Equal(new Vector2(56, 136), zip.Position);
    }

    [Fact]
    public void HoneyZipMoverJumpMidRideLetsGoEarly() {
        Load("honey", "b");
        // Jumping 22 frames after the dash lets go while the block is between its ends, and the
        // player keeps the block's rightward speed. 120 frames later the block is back at x = 56.
        TestHost.Run("run 5", "aim 1 0", "press Dash", "aim 0 0", "run 22", "press Jump");
        var zip = First<HoneyZipMover>();
        Assert.Equal(Player.StNormal, Player.StateMachine.State);
        Assert.True(Player.Speed.X > 0f, "the jump takes the block's speed");
        Assert.True(zip.X > 56f && zip.X < 200f, $"let go mid-way at {zip.X}");
        TestHost.Run("run 120");
        Assert.Equal(56f, zip.X);
    }

    // PinwheelBlock

    [Fact]
    public void PinwheelSwingsAroundItsAnchorWhenDashedSideways() {
        // A sideways dash swings the block until its centre rests at (100, 52); the room has one
        // anchor.
        Load("pinwheel");
        TestHost.Run("run 5", "aim 1 0", "press Dash", "aim 0 0", "run 60");
        var block = First<PinwheelBlock>();
        Assert.Equal(new Vector2(100, 52), block.Center);
        Assert.Single(Level.Entities.OfType<PinwheelAnchor>());
    }

    [Fact]
    public void PinwheelRebondsADashAlongItsArm() {
        Load("pinwheel");
        // Dashing down from (100, 130) onto the block moves its centre to (100, 148).
        TestHost.Run("run 5", "player 100 130", "aim 0 1", "press Dash", "aim 0 0", "run 20");
        Assert.Equal(new Vector2(100, 148), First<PinwheelBlock>().Center);
    }

    [Fact]
    public void PinwheelGroupTurnsTogetherWithQuarticEasing() {
        // Both blocks in room b share a single anchor and turn together.
        Load("pinwheel", "b");
        TestHost.Run("run 5", "aim 1 0", "press Dash", "aim 0 0", "run 12");
        var blocks = Level.Entities.OfType<PinwheelBlock>().ToList();
        Assert.Single(Level.Entities.OfType<PinwheelAnchor>());
        float lerp = (float)Field(blocks[0], "lerp");
        float start = (float)Field(blocks[0], "spinStart"), end = (float)Field(blocks[0], "spinEnd");
        Assert.InRange(lerp, 0.05f, 0.95f);
        // Rotation follows a quartic ease-in, start + (end - start) * lerp^4. At lerp 0.5 the turn
        // has covered 1/16 of its span.
        Assert.Equal(start + (end - start) * lerp * lerp * lerp * lerp, (float)Field(blocks[0], "rotation"), 4);
        TestHost.Run("run 60");
        // When the turn ends, the two centres are mirrored about x = 100.
        Assert.Equal(new Vector2(148, 100), blocks[0].Center);
        Assert.Equal(new Vector2(52, 100), blocks[1].Center);
    }

    // BigRedButtonH/V

    [Fact]
    public void WallButtonSetsItsFlagOpensTheGateAndBounces() {
        // The dash hits the wall button. It sets brb_h, makes the temple gate non-collidable and
        // sends the player back with negative X speed.
        Load("button");
        TestHost.Run("run 5", "aim 1 0", "press Dash", "aim 0 0", "run 12");
        Assert.True(Flag("brb_h"));
        Assert.False(First<TempleGate>().Collidable);
        Assert.True(Player.Speed.X < 0f, "bounced back");
    }

    [Fact]
    public void FloorButtonBouncesUpWithoutRefillWhenToldNot() {
        Load("button", "b");
        // Dashing down from (108, 130) sets brb_v and bounces the player up, while the dash count
        // stays 0.
        TestHost.Run("run 5", "player 108 130", "aim 0 1", "press Dash", "aim 0 0", "run 6");
        Assert.True(Flag("brb_v"));
        Assert.True(Player.Speed.Y < 0f, "bounced up");
        Assert.Equal(0, Player.Dashes);
    }

    // TrafficLight

    [Fact]
    public void TrafficLightScalesSpinnerTimeByPhase() {
        // The spinner itself is inactive, yet its rotationPercent still moves, so its time is
        // driven by the light.
        Load("traffic");
        var spinner = First<RotateSpinner>();
        var track = First<TrackSpinner>();
        Assert.False(spinner.Active);
        float before = spinner.rotationPercent;
        TestHost.Run("run 60");
        // % binds before +, so only 1.5 / 1.8 is wrapped: 60 frames add about 0.833 to the
        // starting value.
        Assert.Equal(before + 1.5f / 1.8f % 1f, spinner.rotationPercent, 2);
        TestHost.Run("run 240");
        before = spinner.rotationPercent;
        Vector2 trackAt = track.Position;
        // After the first 300 frames, 60 more frames leave both the spinner and the track spinner
        // exactly where they were.
        TestHost.Run("run 60");
        Assert.Equal(before, spinner.rotationPercent);
        Assert.Equal(trackAt, track.Position);
    }

    [Fact]
    public void TrafficLightFollowsItsFancySequence() {
        Load("traffic", "b");
        var spinner = First<RotateSpinner>();
        TestHost.Run("run 50");
        Assert.Equal(0f, spinner.rotationPercent);
        TestHost.Run("run 40");
        // The spinner is still at 0 after 50 frames. After 40 more it lies between 2 * 25 / 60 /
        // 1.8 ≈ 0.463 and 2 * 35 / 60 / 1.8 ≈ 0.648.
        Assert.InRange(spinner.rotationPercent, 2f * 25f / 60f / 1.8f, 2f * 35f / 60f / 1.8f);
    }

    // StRefill

    [Fact]
    public void StRefillRestoresTheCapturedEntities() {
        // The block captured in the zone has moved to y = 152 by frame 35.
        Load("strefill");
        TestHost.Run("run 35");
        var moved = First<MoveBlock>();
        Assert.Equal(152f, moved.Y);
        TestHost.Run("aim 1 0", "run 50", "aim 0 0");
        // The restored block is a new object, found by its ID differing from 5. The moved block
        // has left the scene, the new one is back at (72, 136), the refill stays, and the block
        // with ID 5 is still present.
        var block = Level.Entities.OfType<MoveBlock>().First(b => b.SourceData?.ID != 5);
        Assert.NotSame(moved, block);
        Assert.Null(moved.Scene);
        Assert.Equal(new Vector2(72, 136), block.Position);
        Assert.NotNull(First<StRefill>());
        Assert.Contains(Level.Entities.OfType<MoveBlock>(), b => b.SourceData?.ID == 5);
    }

    [Fact]
    public void OneUseStRefillGoesWithItsZone() {
        // A one-use refill restores the block to (72, 136), and both the refill and its capture
        // zone are then removed.
        Load("strefill", "b");
        TestHost.Run("run 5", "aim 1 0", "run 80", "aim 0 0");
        Assert.Equal(new Vector2(72, 136), First<MoveBlock>().Position);
        Assert.Null(First<StRefill>());
        Assert.Null(FirstNamed("CaptureZone"));
    }

    // NoRefillOshiro

    [Fact]
    public void NoRefillOshiroBouncesWithoutRefillingTheDash() {
        // Dashing down from (160, 50) onto Oshiro's head adds the component that blocks the
        // refill.
        Load("oshiro");
        TestHost.Run("run 2", "player 160 50", "aim 0 1", "press Dash", "aim 0 0");
        var component = Player.Get<NoOshiroRefillComponent>();
        Assert.NotNull(component);
        // Steps one frame at a time, up to 20 frames, until the bounce's upward speed reaches 150.
        for (int i = 0; i < 20 && Player.Speed.Y > -150f; i++) TestHost.Run("run 1");
        Assert.False(Player.Dead);
        Assert.True(Player.Speed.Y <= -150f, "bounced off the head");
        Assert.Equal(0, Player.Dashes);
        // The bounce leaves the dash count at 0 and the suppression cleared, so a later refill
        // succeeds.
        Assert.False(component.SuppressOshiroRefill);
        Assert.True(Player.RefillDash());
    }

    // LobbyPlatinum

    [Fact]
    public void LobbyPlatinumFollowsAndIsCollectedOnlyInItsTrigger() {
        // Save data outlives the level, so the platinum flag is cleared before the load. After 40
        // frames of walking right the berry follows the player and the flag is set. It is still
        // present after 60 more frames and is collected after another 60, which clears the flag.
        SantasGifts25Module.SaveData.hasLobbyPlat = false;
        Load("platinum");
        TestHost.Run("run 5", "aim 1 0", "run 40");
        var berry = First<LobbyPlatinum>();
        Assert.NotNull(berry.Follower.Leader);
        Assert.True(SantasGifts25Module.SaveData.hasLobbyPlat);
        TestHost.Run("run 60");
        Assert.NotNull(berry.Scene);
        TestHost.Run("run 60", "aim 0 0");
        Assert.Null(berry.Scene);
        Assert.False(SantasGifts25Module.SaveData.hasLobbyPlat);
    }

    [Fact]
    public void LobbyPlatinumSpawnsOnlyWhileCarriedAndDeathSendsToItsMap() {
        SantasGifts25Module.SaveData.hasLobbyPlat = false;
        // Without the save flag, room b spawns no platinum, keeps its silver berry and leaves
        // lobbyPlat off.
        Load("platinum", "b");
        TestHost.Run("run 2");
        Assert.Null(First<LobbyPlatinum>());
        Assert.IsType<Celeste.Mod.CollabUtils2.Entities.SilverBerry>(First<Celeste.Mod.CollabUtils2.Entities.SilverBerry>());
        Assert.False(Flag("lobbyPlat"));

        MapData grog = Host.ReadMap(TestHost.Map("movement-platinum.xml"));
        // The map read from the file is given the SID that the death later returns to.
        grog.Area.SID = grog.Data.SID = "SSC2025/3-Hard/grog";
        // The session is built only for what its constructor does; the object itself is discarded.
        _ = new Session(grog);
        SantasGifts25Module.SaveData.hasLobbyPlat = true;
        Load("platinum", "b");
        TestHost.Run("run 2");
        // With the save flag set, the platinum spawns within 9 px of the player, and lobbyPlat is
        // set.
        Assert.InRange(Vector2.Distance(Player.Position, First<LobbyPlatinum>().Position), 0f, 9f);
        Assert.Single(Level.Entities.OfType<Celeste.Mod.CollabUtils2.Entities.SilverBerry>()); // the room's own silver berry is gone
        Assert.True(Flag("lobbyPlat"));
        // A death that an invincible player does not die keeps the platinum.
        SaveData.Instance.Assists.Invincible = true;
        Player.Die(Vector2.Zero);
        // Invincibility is turned off again so it does not carry into later tests.
        SaveData.Instance.Assists.Invincible = false;
        Assert.True(SantasGifts25Module.SaveData.hasLobbyPlat);
        // After the player is moved to (100, 200) and 120 frames pass, the platinum is lost, the
        // session's area is the SID set above, and resetPlatinum is set.
        TestHost.Run("player 100 200", "run 120");
        Assert.False(SantasGifts25Module.SaveData.hasLobbyPlat);
        Assert.Equal("SSC2025/3-Hard/grog", Level.Session.Area.SID);
        Assert.True(Flag("resetPlatinum"));
    }

    // WarmwolfController

    [Fact]
    public void WarmwolfDownDashBreaksRumbleWallsInRadiusWhileFlagged() {
        // With the wolf flag on, a straight down dash from (100, 120) leaves the rumble wall
        // standing for 10 frames; it is gone 20 frames later.
        Load("warmwolf");
        TestHost.Run("flag wolf on", "player 100 120", "aim 0 1", "press Dash", "aim 0 0", "run 10");
        Assert.NotNull(First<CrumbleWallOnRumble>());
        TestHost.Run("run 20");
        Assert.Null(First<CrumbleWallOnRumble>());
    }

    [Fact]
    public void WarmwolfNeedsItsFlagAStraightDownDashAndReach() {
        Load("warmwolf");
        // Without the flag a down dash makes no rumble area, and with the flag a diagonal dash
        // makes none either, so the wall stays. In room b a rumble area does appear, but the wall
        // survives.
        TestHost.Run("player 100 120", "aim 0 1", "press Dash", "aim 0 0", "run 40");
        Assert.Null(FirstNamed("RumbleArea"));
        TestHost.Run("flag wolf on", "player 100 120", "aim 1 1", "press Dash", "aim 0 0", "run 40");
        Assert.Null(FirstNamed("RumbleArea"));
        Assert.NotNull(First<CrumbleWallOnRumble>());
        Load("warmwolf", "b");
        TestHost.Run("flag wolf on", "player 100 120", "aim 0 1", "press Dash", "aim 0 0", "run 20");
        Assert.NotNull(FirstNamed("RumbleArea"));
        TestHost.Run("run 20");
        Assert.NotNull(First<CrumbleWallOnRumble>());
    }

    // WaterInteractionController

    [Fact]
    public void WaterInteractionGoesToListedTypesAndSids() {
        // In room a both the spring and the ball get a WaterInteraction component after one frame.
        // In room b only the spring gets one.
        Load("water");
        TestHost.Run("run 1");
        Assert.NotNull(First<Spring>().Get<WaterInteraction>());
        Assert.NotNull(FirstNamed("BallAndChain").Get<WaterInteraction>());
        Load("water", "b");
        TestHost.Run("run 1");
        Assert.NotNull(First<Spring>().Get<WaterInteraction>());
        Assert.Null(FirstNamed("BallAndChain").Get<WaterInteraction>());
    }

    // StarfallCoveJankController (IL hooks: its predicates are what the hooks call)

    private static bool Jank(string method, params object[] args) =>
        (bool)typeof(StarfallCoveJankController).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);

    /// <summary>
    /// The private predicates are invoked by reflection, with rooms a (expected true) and b
    /// (expected false).
    /// </summary>
    [Fact]
    public void StarfallCoveRulesHoldOnlyInsideAnEnabledArea() {
        foreach (string room in new[] { "a", "b" }) {
            Load("starfall", room);
            TestHost.Run("run 2");
            bool on = room == "a";
            Player.DashDir = Vector2.UnitX;
            object[] args = { Player, 0f };
            // Invoke writes ref and out results back into the argument array, so args[1] holds the
            // value the check set: -160 in room a and 0 in room b.
            Assert.Equal(on, Jank("IsDashingTowardsAffectedSolid", args));
            Assert.Equal(on ? -160f : 0f, (float)args[1]);
            Player.StateMachine.State = Player.StSwim;
            Assert.Equal(on, Jank("IsAffectedSwimmingPlayer", Player));
            Assert.False(Jank("HasLiftSpeedAndAboveAffectedSolid", Player));
            // Each lift check is false until the player is above the solid at (64, 120) with a
            // lift speed.
            Player.Position = new Vector2(64, 120);
            Assert.False(Jank("HasLiftSpeedAndAboveAffectedSolid", Player));
            Player.LiftSpeed = new Vector2(0f, 30f);
            Assert.Equal(on, Jank("HasLiftSpeedAndAboveAffectedSolid", Player));
        }
        Load("starfall");
        TestHost.Run("run 2", "player 160 160", "run 1");
        Player.DashDir = Vector2.UnitX;
        // The arguments are passed inline here, so any value written back is dropped. From (160,
        // 160) in room a the dash check is false.
        Assert.False(Jank("IsDashingTowardsAffectedSolid", Player, 0f));
    }
}
