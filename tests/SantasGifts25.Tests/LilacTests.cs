/*
 * Drives the area's entities through the shared test host: each test loads a small map, or a room
 * of the story map, by host commands, advances frames with "run", and then reads the level,
 * player, companion and module session to check the outcome. Load and LoadRoom clear the static
 * nav data first and reset the aim, so nothing from the previous test's map or input carries over.
 * EasyKeys reads the mesh's private flag index by reflection, and the last test swaps in a
 * hand-built mesh to check the path search. All tests share one host and one log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Celeste;
using Celeste.Mod.SantasGifts25;
using Celeste.Mod.SantasGifts25.Entities.LilacIsle;
using Celeste.Mod.SantasGifts25.Entities.LilacIsle.NavAgent;
using Microsoft.Xna.Framework;
using Monocle;
using Xunit;
using Alex = Celeste.Mod.SantasGifts25.Entities.LilacIsle.NavAgent.NavAgent;

namespace SantasGifts25.Tests;

/// <summary>
/// The "host" collection and the assembly-wide setting keep these tests from running at once, since
/// they all drive the one static host and its log.
/// </summary>
[Collection("host")]
public class LilacTests {
    // NavData is the map's baked nav mesh, kept until the level is left; the host's "load" swaps maps without leaving
    // the level, so each test drops the previous map's mesh first.
    private static readonly Type NavDataType = typeof(Alex).Assembly.GetType("Celeste.Mod.SantasGifts25.Entities.LilacIsle.NavAgent.NavData");

    /// <summary>
    /// "aim 0 0" goes first so a direction left held by the previous test does not steer the new
    /// map's player; the returned text is only what these commands printed, because TestHost.Run
    /// slices the log from its length before the run.
    /// </summary>
    private static string Load(string map, params string[] more) {
        // Invoke(null, null) calls the static Reset with no arguments; if the method were absent,
        // GetMethod would return null and this line would throw.
        NavDataType.GetMethod("Reset").Invoke(null, null);
        return TestHost.Run(new[] { "aim 0 0", "load " + TestHost.Map(map) }.Concat(more).ToArray());
    }

    // The area's hooks are installed by InitLilacIsleLevel, after the room's player is made: a player made once they
    // are in (here: the map loaded again) has the speed booster and perch states.
    private static void LoadWithHooks(string map, params string[] more) {
        Load(map);
        // The extra commands go only to the second load, so they act on the player made after the
        // hooks are in.
        Load(map, more);
    }

    /// <summary>
    /// Same reset and aim as Load, but always on lilac-story.xml, with the room name added to the
    /// load command so the level starts in that room.
    /// </summary>
    private static string LoadRoom(string room, params string[] more) {
        NavDataType.GetMethod("Reset").Invoke(null, null);
        return TestHost.Run(new[] { "aim 0 0", "load " + TestHost.Map("lilac-story.xml") + " " + room }.Concat(more).ToArray());
    }

    private static string Run(params string[] lines) => TestHost.Run(lines);
    /// <summary>
    /// Each property asks the host afresh on every access, so after a reload or a death it points
    /// at the current level's objects; Player and Alex come back null when the scene has none,
    /// which several tests assert.
    /// </summary>
    private static Level Level => TestHost.Get().Level;
    private static Player Player => TestHost.Get().Player;
    /// <summary>
    /// FindFirst sees only entities already added; unlike Timer it does not look in the to-add
    /// list.
    /// </summary>
    private static Alex Alex => Level.Entities.FindFirst<Alex>();
    private static SantasGifts25ModuleSession Session => SantasGifts25Module.Session;

    private static Dictionary<string, int> EasyKeys() {
        // Data is a static field holding the current mesh object; EasyKeys is a private instance
        // field on it, mapping a flag name to the index of the floor it names.
        object data = NavDataType.GetField("Data").GetValue(null);
        return (Dictionary<string, int>)NavDataType.GetField("EasyKeys", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(data);
    }

    // Made by the level-load handler, so it is still waiting to be added right after "load".
    private static ExpireTimer Timer =>
        Level.Entities.FindFirst<ExpireTimer>() ?? Level.Entities.ToAdd.OfType<ExpireTimer>().FirstOrDefault();

    /// <summary>
    /// Turns the current state number into its name, so states added by hooks are checked by name
    /// in the perch and booster tests.
    /// </summary>
    private static string PlayerStateName() => Player.StateMachine.GetStateName(Player.StateMachine.State);

    [Fact]
    public void InitLilacIsleLevelInstallsHooksStartsTimerAndBakesNav() {
        // The second load's two frames let the new player and level-load objects settle before the
        // checks.
        LoadWithHooks("lilac-init.xml", "run 2");
        Assert.NotNull(Player.Get<MadelineSpeedBooster>());
        Assert.NotNull(Player.Get<PerchComponent>());
        Assert.True(Session.FunUIActive);
        // Temporary floors come first in the mesh, then the tiles' floors.
        Assert.Equal(0, EasyKeys()["lift"]);
        Assert.Equal(1, EasyKeys()["ledge"]);
        // A flag over two floors names the first.
        Assert.Equal(1, EasyKeys()["both"]);

        // The timer is read once here and kept, so the difference below measures the same object
        // across the 60 frames.
        ExpireTimer timer = Timer;
        long before = timer.RemainingMilliseconds;
        Run("run 60");
        // 60 frames at 60 per second is one second, 1000 ms; the 990 to 1010 range allows for
        // rounding in the per-frame time.
        Assert.InRange(before - timer.RemainingMilliseconds, 990, 1010);
        // The first update is a checkpoint: the session keeps the time less one second.
        Assert.Equal(443000 - 1000, Session.FunRemaining);
    }

    [Fact]
    public void TimerCheckpointsOnKeyCountChangeAndStopsAtZero() {
        // A plain Load is enough here: the timer does not need the player hooks.
        Load("lilac-init.xml", "run 2");
        ExpireTimer timer = Timer;
        Run("run 30");
        // Adding a key changes the key count, so the next update is a checkpoint.
        Session.AgentKeys.Add(new EntityID("b", 1));
        Run("run 1");
        // The session took the time less 1000 at the checkpoint frame, one frame before the timer
        // is read: FunRemaining minus (timer minus 1000) is then one frame's time, about 16.7 ms,
        // hence 15 to 18.
        Assert.InRange(Session.FunRemaining - (timer.RemainingMilliseconds - 1000), 15, 18);
        Assert.False(Session.ProcFailureMessage);

        // 10 ms left and two frames of about 16.7 ms each: the check is that the time stops at 0
        // and does not go below it.
        timer.RemainingMilliseconds = 10;
        Run("run 2");
        Assert.Equal(0, timer.RemainingMilliseconds);
        // A checkpoint with no time left records the failure.
        Session.AgentKeys.Clear();
        // The Clear above changes the count from one to zero, so this frame checkpoints again; the
        // failure is expected to set the flag and add this entity to DoNotLoad.
        Run("run 1");
        Assert.Equal(0, Session.FunRemaining);
        Assert.True(Session.ProcFailureMessage);
        Assert.Contains(new EntityID("d-bedroom", 948), Level.Session.DoNotLoad);

        // A checkpoint with under a second left saves none; the live time still runs out and records the failure.
        Load("lilac-init.xml", "run 2");
        // Timer is read again after the reload, since the earlier timer belonged to the previous
        // level; 500 ms is under the one second a checkpoint keeps back.
        Timer.RemainingMilliseconds = 500;
        Session.AgentKeys.Add(new EntityID("b", 1));
        // 60 frames are about 1000 ms, more than the 500 left, so the live time reaches zero
        // within this run.
        Run("run 60");
        Assert.Equal(0, Timer.RemainingMilliseconds);
        Assert.True(Session.ProcFailureMessage);
    }

    [Fact]
    public void CompanionFollowsThePlayerWhenTheFollowFlagIsSet() {
        // Without the follow flag she stays where the map put her, even with the player 184 px
        // away for 120 frames.
        Load("lilac-alex.xml", "run 30");
        Assert.Equal(new Vector2(56, 160), Alex.Position);
        Run("player 240 160", "run 120");
        Assert.Equal(new Vector2(56, 160), Alex.Position);

        Run("flag santasgifts25_lilacisle_agent_follows on", "run 150");
        // With the flag on, 150 frames bring her to within 20 px left of the player at 240.
        Assert.InRange(240 - Alex.X, 0, 20);

        // A follow begun while the scene had no player follows the player once one is there.
        Run("player 120 160");
        // Setting GoalRoutine directly starts a follow with a null player, as one begun with no
        // player in the scene would be.
        Alex.GoalRoutine = new Coroutine(Alex.FollowPlayer(null));
        Run("run 150");
        Assert.InRange(Math.Abs(Alex.X - 120), 0, 20);
    }

    [Fact]
    public void AgentCommandsSpawnOneCompanionAndClearIt() {
        // The four booleans are passed as they stand; with them the companion appears at the
        // player and the follow flag is set.
        Load("lilac-init.xml", "run 2", "agent_spawn true false true false", "run 1");
        Assert.Equal(Player.Position, Alex.Position);
        Assert.True(Level.Session.GetFlag("santasgifts25_lilacisle_agent_follows"));
        // A second spawn command must not add a second companion.
        Run("agent_spawn", "run 1");
        Assert.Single(Level.Entities.OfType<Alex>());

        Run("agent_nav_visibility true");
        Assert.True(Alex.NavMeshVisible);
        Run("agent_nav_visibility false");

        // After agent_clear and one frame there is no companion left for FindFirst to return.
        Run("agent_clear", "run 1");
        Assert.Null(Alex);
    }

    [Fact]
    public void GoalTriggerSendsCompanionOverTheTorchToTheNamedNode() {
        Load("lilac-high.xml");
        bool grappled = false;
        // Waits up to 500 frames for the goal's flag; grappled is OR-ed every frame because the
        // grapple state lasts only part of the trip.
        for (int i = 0; i < 500 && !Level.Session.GetFlag("alex_high"); i++) {
            Run("run 1");
            grappled |= Alex.StateMachine.State == Alex.StOnGrapple;
        }
        Assert.True(grappled);
        Assert.True(Level.Session.GetFlag("alex_high"));
        // She ends at the named node's height, Y 64, somewhere between X 160 and 240.
        Assert.Equal(64, Alex.Y);
        Assert.InRange(Alex.X, 160, 240);
        // OncePerRoom: the trigger is gone.
        Assert.Empty(Level.Entities.OfType<AgentGoalTrigger>());
    }

    [Fact]
    public void GoalTriggerRulesFlagRequiredReuseAndFollowEndFlag() {
        Load("lilac-goals.xml", "run 2");
        // Goto needs "blocked" false; with it set, entering gives no goal and the trigger stays.
        Run("flag blocked on", "player 40 160", "run 2");
        Assert.Null(Alex.CurrentGoal);
        // Stepping out to 160 and back in re-enters the trigger once "blocked" is off; the used
        // trigger is then expected in DoNotLoad as entity a:3.
        Run("player 160 160", "run 2", "flag blocked off", "player 40 160", "run 2");
        Assert.IsType<AgentGoalGotoNode>(Alex.CurrentGoal);
        Assert.Contains(new EntityID("a", 3), Level.Session.DoNotLoad);

        // A follow goal overrides only when told to, and ends once its flag is set.
        Run("player 104 160", "run 2");
        Assert.IsType<AgentGoalFollowPlayer>(Alex.CurrentGoal);
        // Ending is checked by setting the flag after 60 frames of following; one more frame
        // clears the goal.
        Run("player 300 160", "run 60", "flag followed on", "run 1");
        Assert.Null(Alex.CurrentGoal);
    }

    [Fact]
    public void CompanionIsCarriedThrownCollectsKeyAndOpensLock() {
        // The player is put beside her at 50 and Grab held for 5 frames to pick her up.
        Load("lilac-alex.xml", "run 10", "player 50 160", "press Grab 5");
        Assert.True(Alex.Hold.IsHeld);
        Assert.Equal(Alex.StCarried, Alex.StateMachine.State);

        // The aim is set only for this press and reset after it, so the player does not keep
        // moving while she flies.
        Run("aim 1 0", "press Grab 20", "aim 0 0", "run 1");
        Assert.False(Alex.Hold.IsHeld);
        // Waits up to 60 frames for her to collect the key a:3.
        for (int i = 0; i < 60 && Session.AgentKeys.Count == 0; i++) Run("run 1");
        Assert.Contains(new EntityID("a", 3), Session.AgentKeys);
        Assert.Contains(new EntityID("a", 3), Level.Session.DoNotLoad);

        // 150 frames for her to carry the key to the lock and open it.
        Run("run 150");
        Assert.Empty(Level.Entities.OfType<LockBlock>());
        // Key.RegisterUsed is hooked: the used key leaves the companion's list.
        Assert.Empty(Session.AgentKeys);
    }

    [Fact]
    public void CompanionFliesAlongWhenThePlayerStartsACassetteFly() {
        Load("lilac-alex.xml", "run 2");
        // The fly is started straight on the player with its target and control point, without a
        // cassette block.
        Player.StartCassetteFly(new Vector2(200, 100), new Vector2(120, 40));
        Run("run 2");
        Assert.Equal(Alex.StDummy, Alex.StateMachine.State);
        // Waits up to 80 frames for her to land exactly on the fly's target 200,100.
        for (int i = 0; i < 80 && Alex.Position != new Vector2(200, 100); i++) Run("run 1");
        Assert.Equal(new Vector2(200, 100), Alex.Position);
        Run("run 20");
        // 20 more frames after arrival bring her back to her normal state.
        Assert.Equal(Alex.StNormal, Alex.StateMachine.State);
    }

    [Fact]
    public void CompanionDeathKillsPlayerUnlessSheRespawnsSeparately() {
        // With follow on and the player at 300, she is expected to die on the way; the loop stops
        // at her death or after 200 frames.
        Load("lilac-alex.xml", "run 10", "flag santasgifts25_lilacisle_agent_follows on", "player 300 160");
        for (int i = 0; i < 200 && !Alex.Dead; i++) Run("run 1");
        Assert.True(Alex.Dead);
        Run("run 10");
        // Her death takes the player with it: no player is left, only one dead body.
        Assert.Null(Player);
        Assert.Single(Level.Entities.OfType<PlayerDeadBody>());

        // The same run with the separate-respawn flag also set.
        Load("lilac-alex.xml", "run 10", "flag santasgifts25_lilacisle_agent_follows on",
            "flag santasgifts25_lilacisle_agent_seperate_respawn on", "player 300 160");
        for (int i = 0; i < 200 && !Alex.Dead; i++) Run("run 1");
        Run("run 100");
        Assert.False(Player.Dead);
        Assert.False(Alex.Dead);
        // After 100 frames both are alive and she stands within 4 px of the session's respawn
        // point.
        Assert.InRange(Vector2.Distance(Level.Session.RespawnPoint.Value, Alex.Position), 0, 4);
    }

    [Fact]
    public void TeleportAndOffscreenKeyTriggersActOnRoomEntry() {
        // Both triggers act as the room loads, so two frames are enough: she is moved to X 276 and
        // the key b:7 is given to her.
        Load("lilac-triggers.xml", "run 2");
        Assert.Equal(276, Alex.X);
        Assert.InRange(Alex.Y, 135, 136);
        Assert.Contains(new EntityID("b", 7), Session.AgentKeys);
        Assert.Contains(new EntityID("b", 7), Level.Session.DoNotLoad);
        Assert.Empty(Level.Entities.OfType<AgentTeleportTrigger>());
    }

    [Fact]
    public void MiniDialogShowsWhenCarriedCompanionEntersAndClearTriggerKillsHerOnCamera() {
        // The player is placed beside her, picks her up and carries her right with Grab held for
        // 30 frames, into the dialog trigger.
        Load("lilac-triggers.xml", "run 2", "player 266 136", "run 2", "press Grab 5", "aim 1 0", "press Grab 30");
        Assert.True(Alex.Hold.IsHeld);
        // The mini textbox shows the trigger's dialog key, and the trigger removes itself after
        // showing it once.
        Assert.Equal("lilac_test_mini", Level.Entities.OfType<MiniTextbox>().Single().Text);
        Assert.Empty(Level.Entities.OfType<MiniDialogTrigger>());

        // She is let go, and the player then steps to 168, onto the clear trigger, which kills her
        // while she is on camera.
        Run("aim 0 0", "press Grab 1", "run 5", "player 168 160", "run 1");
        Assert.True(Alex.Dead);
    }

    [Fact]
    public void OffscreenKeyTriggerWithMalformedKeyIdStopsTheRoomLoad() {
        // The bad id makes the room load throw; ThrowsAny accepts any exception type, and
        // Exception.ToString includes inner exceptions, so the text is found even when wrapped.
        var e = Assert.ThrowsAny<Exception>(() => Load("lilac-badkey.xml"));
        Assert.Contains("BAD KEY ID", e.ToString());
    }

    [Fact]
    public void IntroCutsceneReadsLetterCrashesThroughWindowAndEnds() {
        // After 90 frames, three MenuConfirm presses move the letter's dialog on; the player stays
        // in the dummy state during the cutscene.
        LoadRoom("intro", "run 90", "press MenuConfirm", "run 5", "press MenuConfirm", "run 5", "press MenuConfirm");
        Assert.Equal(Player.StDummy, Player.StateMachine.State);
        // The letter's ease-out reads the render target that only the renderer makes (BeforeRender): headless it
        // throws once, the letter's routine ends there and the scene goes on.
        Assert.Throws<NullReferenceException>(() => Run("run 120"));
        // The remaining 600 frames let the crash and the end of the cutscene play out.
        Run("run 600");
        Assert.True(Level.Session.GetFlag("complete_intro_cutscene"));
        Assert.Contains(new EntityID("a-greenhouse-belltut", 934), Level.Session.DoNotLoad);
        // The cutscene leaves the player at X 9323 and hands control back.
        Assert.Equal(9323, Player.X);
        Assert.Equal(Player.StNormal, Player.StateMachine.State);
    }

    [Fact]
    public void MeetingCutsceneWalksToCompanionAndMakesHerHoldable() {
        LoadRoom("meet");
        // Hold is turned off first, so the check below shows that the cutscene itself turns it
        // back on.
        Alex.Hold.Active = false;
        Run("run 300");
        // The walk ends with the player 48 px to the right of her, and the camera zoom back at 1.
        Assert.Equal(Alex.X + 48, Player.X);
        Assert.True(Alex.Hold.Active);
        Assert.False(Session.BlockFailureMessage);
        Assert.Equal(1f, Level.Zoom);
    }

    [Fact]
    public void TimerShortcutLocksFailureOnlyWithNoTimeAndShowsBrokenHeart() {
        // With time left the shortcut only blocks the failure message: it marks nothing in
        // DoNotLoad and shows no broken heart.
        LoadRoom("shortcut", "run 2");
        Assert.True(Session.BlockFailureMessage);
        Assert.DoesNotContain(new EntityID("d-bedroom", 948), Level.Session.DoNotLoad);
        Assert.Empty(Level.Entities.OfType<BrokenMiniHeart>());

        LoadRoom("shortcut");
        // With no time left, the same room adds the failure's DoNotLoad entry.
        Timer.RemainingMilliseconds = 0;
        Run("run 2");
        Assert.Contains(new EntityID("d-bedroom", 948), Level.Session.DoNotLoad);
        // The death and the 120 frames of respawn reload the room, which is where the broken heart
        // is expected.
        Player.Die(Vector2.Zero);
        Run("run 120");
        Assert.Single(Level.Entities.OfType<BrokenMiniHeart>());
    }

    [Fact]
    public void EndCutsceneRunsWhileCompanionFollowsThenSheSitsAndTalkingEndsTheArea() {
        LoadRoom("end");
        // Turning follow on during the end cutscene gives her a goal routine; it is turned off
        // again after 60 frames.
        Run("flag santasgifts25_lilacisle_agent_follows on", "run 1");
        Assert.NotNull(Alex.GoalRoutine);
        Run("run 60", "flag santasgifts25_lilacisle_agent_follows off");
        // With time left the NPC stands at 1160; the no-time test expects 1180.
        Assert.Equal(new Vector2(1160, 160), Level.Entities.FindFirst<TheoNPC>().Position);
        Assert.True(Session.FunUIComplete);
        Run("run 2400");
        // After 2400 frames the cutscene is gone, she sits, the player is back in state 0,
        // StNormal, and retry and save-and-quit are allowed again.
        Assert.Null(Level.Entities.FindFirst<EndCutscene>());
        Assert.Equal(Alex.StSitting, Alex.StateMachine.State);
        Assert.Equal(0, Player.StateMachine.State);
        Assert.True(Level.CanRetry);
        Assert.False(Level.SaveQuitDisabled);

        // Time left: she talks, and the talk prompt goes.
        Run("player 1180 160", "run 2", "press Talk", "run 600");
        // After the talk the talk component is removed from her, so the prompt does not come back.
        Assert.Null(Alex.Get<TalkComponent>());
        Assert.Equal(0, Player.StateMachine.State);
    }

    [Fact]
    public void EndCutsceneWithNoTimeLeftFailsAndTheSeatedTalkReturnsToLobby() {
        LoadRoom("end");
        // Zero time before the cutscene runs sends it down the failure path.
        Timer.RemainingMilliseconds = 0;
        Run("run 60");
        Assert.Equal(new Vector2(1180, 160), Level.Entities.FindFirst<TheoNPC>().Position);
        Run("run 2400");
        // FunRemaining is set to 0 so the seated talk takes the no-time branch.
        Session.FunRemaining = 0;
        // The level is kept here because the talk leaves it; afterwards the host's Level no longer
        // gives this level.
        Level level = Level;
        Run("player 1180 160", "run 2", "press Talk", "run 600");
        Assert.True(level.Completed);
        // The scene after the talk is the collab utils' exit to the lobby.
        Assert.IsType<Celeste.Mod.CollabUtils2.UI.LevelExitToLobby>(Engine.Scene);
    }

    [Fact]
    public void LobbyCutsceneTakesDashesAndBackpackPlaysOnceAndIsSkippedAfter() {
        // Two frames in, the lobby scene has already taken the dashes and the backpack.
        LoadRoom("lobby", "run 2");
        Assert.Equal(0, Level.Session.Inventory.Dashes);
        Assert.False(Level.Session.Inventory.Backpack);
        Assert.Equal(11, Player.StateMachine.State);
        Run("run 900");
        // After 900 frames the cutscene and its screen cover are gone and the played flag is in
        // the level flags.
        Assert.Null(Level.Entities.FindFirst<LobbyCutscene>());
        Assert.Null(Level.Entities.FindFirst<ScreenCover>());
        Assert.Contains("played_lilacisle_lobby_ssc4_cutscene", Level.Session.LevelFlags);
        Assert.Equal(0, Player.StateMachine.State);

        // The room loaded again keeps its level flag: the scene skips at once.
        Player.Die(Vector2.Zero);
        // The death reloads the room; with the flag already set the cutscene ends at once and the
        // player is in state 0 within the extra three frames.
        Run("run 120", "run 3");
        Assert.Null(Level.Entities.FindFirst<LobbyCutscene>());
        Assert.Equal(0, Player.StateMachine.State);
    }

    [Fact]
    public void BellsRingAndFinishTheirGroupTogether() {
        // Touching the first bell at 40 activates it, but the group is not finished until every
        // bell is rung.
        Load("lilac-things.xml", "run 2", "player 40 160", "run 2");
        var bells = Level.Entities.OfType<BellSwitch>().ToList();
        Assert.True(bells[0].Switch.Activated);
        Assert.False(bells[0].Finished);
        // Ringing the second bell at 80 finishes the whole group and sets its flag.
        Run("player 80 160", "run 2");
        Assert.All(bells, b => Assert.True(b.Finished));
        Assert.True(Level.Session.GetFlag("switches_a"));
    }

    [Fact]
    public void PerchHoldsPlayerInTheAirOnlyAndSetsTwoDashes() {
        LoadWithHooks("lilac-things.xml", "run 2");
        // Grab pressed in the air at 160,80 catches the perch: the player's state takes the
        // perch's name, dashes are set to 2 and her centre is within 25 px of 160,60.
        Run("player 160 80", "press Grab 10");
        Assert.Equal("BlackbeakHook", PlayerStateName());
        Assert.Equal(2, Player.Dashes);
        Assert.InRange(Vector2.Distance(Player.Center, new Vector2(160, 60)), 0, 25);

        // After 30 frames she is let go back to the normal state.
        Run("run 30");
        Assert.Equal(Player.StNormal, Player.StateMachine.State);
        // On the ground at 160,160 the same grab does not perch.
        Run("player 160 160", "run 2", "press Grab 10");
        Assert.Equal(Player.StNormal, Player.StateMachine.State);
    }

    [Fact]
    public void BrambleKillsOnItsLineOnly() {
        // At 230,116 the player is off the bramble's line and lives; at 230,104 she is on it and
        // dies.
        Load("lilac-things.xml", "run 2", "player 230 116", "run 3");
        Assert.False(Player.Dead);
        Run("player 230 104", "run 3");
        Assert.Null(Player);
        Assert.Single(Level.Entities.OfType<PlayerDeadBody>());

        // Inside a long diagonal's box, but far from its line.
        Run("load " + TestHost.Map("lilac-things.xml") + " long", "run 3");
        Assert.False(Player.Dead);
    }

    [Fact]
    public void SpeedBoosterTutorialStaysWhilePlayerIsRightAndFliesOffWhenLeft() {
        // After 600 frames the bird is still at its place while the player stays on its right.
        Load("lilac-things.xml", "run 600");
        var bird = Level.Entities.FindFirst<SpeedBoosterTutorial>();
        Assert.Equal(new Vector2(240, 160), bird.Position);
        // With the player moved left to 100, the bird leaves within 800 frames.
        Run("player 100 160", "run 800");
        Assert.NotEqual(new Vector2(240, 160), bird.Position);
    }

    [Fact]
    public void MadelineBoostThrowsPlayerAlongNodesWithTheCompanion() {
        Load("lilac-mboost.xml", "run 2");
        var boost = Level.Entities.FindFirst<MadelineBoost>();
        // With the companion in the room, the boost is visible.
        Assert.True(boost.Visible);
        Run("player 196 144");
        bool grappled = false;
        // Over 60 frames she is seen grappling at least once, and the player ends up moving upward
        // faster than 200 px/s, since negative Y is up.
        for (int i = 0; i < 60; i++) {
            Run("run 1");
            grappled |= Alex.StateMachine.State == Alex.StOnGrapple;
        }
        Assert.True(grappled);
        Assert.True(Player.Speed.Y < -200);
        Run("run 60");
        // After the throw the boost has moved on to its next node at 260,60.
        Assert.Equal(new Vector2(260, 60), boost.Position);

        // The last node: she comes over again, and the throw is the summit launch.
        Run("player 256 64", "run 1");
        Assert.Equal(Player.StDummy, Player.StateMachine.State);
        // The player is held in the dummy state while she comes over; the loop waits up to 400
        // frames for that to end.
        for (int i = 0; i < 400 && Player.StateMachine.State == Player.StDummy; i++) Run("run 1");
        Assert.Equal(Player.StSummitLaunch, Player.StateMachine.State);
    }

    [Fact]
    public void MadelineBoostStaysHiddenWithoutCompanion() {
        // agent_clear runs before any frame, so the boost sees no companion from its first update.
        Load("lilac-mboost.xml", "agent_clear", "run 2");
        var boost = Level.Entities.FindFirst<MadelineBoost>();
        Assert.False(boost.Visible || boost.Collidable);
    }

    [Fact]
    public void SpeedBoosterChargesOverRunStoresOnDuckAndShinesparks() {
        // 10 frames to settle, then 120 frames of running right are not yet enough to charge the
        // boost.
        LoadWithHooks("lilac-boost.xml", "run 10", "aim 1 0", "run 120");
        Assert.NotEqual("run_boost", Player.Sprite.CurrentAnimationID);
        // Ten more frames, 130 in all, and the run animation switches to the boosted one.
        Run("run 10");
        Assert.Equal("run_boost", Player.Sprite.CurrentAnimationID);

        // Ducking for 12 frames stores the boost and stops the player.
        Run("aim 0 1", "run 12");
        Assert.Equal("store_boost", Player.Sprite.CurrentAnimationID);
        Assert.Equal(0, Player.Speed.X);

        // Aiming up and jumping while stored starts the booster's own state.
        Run("aim 0 -1", "run 1", "press Jump");
        Assert.Equal("Speed Booster", PlayerStateName());
        // Waits up to 30 frames for the launch, which then moves straight up at exactly the
        // shinespark speed.
        for (int i = 0; i < 30 && Player.Speed.Y == 0; i++) Run("run 1");
        Assert.Equal(-MadelineSpeedBooster.SHINESPARK_SPEED, Player.Speed.Y);
    }

    [Fact]
    public void SpeedBoosterRestartsItsRunWhenThePlayerTurns() {
        // Turning left for 20 frames restarts the run, so 60 frames right after that are short of
        // the charge time.
        LoadWithHooks("lilac-boost.xml", "run 10", "aim 1 0", "run 100", "aim -1 0", "run 20", "aim 1 0", "run 60");
        Assert.NotEqual("run_boost", Player.Sprite.CurrentAnimationID);
    }
    [Fact]
    public void PathSearchPrefersTheRouteTowardTheGoal() {
        Load("lilac-alex.xml", "run 2");
        // S at 0; A is one second away but far from the goal, B two seconds away and beside it; both reach G in one.
        var nodes = new List<AgentNavNode> {
            new AgentNavNodeGrapple(0, new Vector2(0, 0)), new AgentNavNodeGrapple(1, new Vector2(-400, 0)),
            new AgentNavNodeGrapple(2, new Vector2(390, 0)), new AgentNavNodeGrapple(3, new Vector2(400, 0)),
        };
        // Edges are a from-to matrix; unset pairs stay null and count as no edge.
        var edges = new AgentNavEdge[4, 4];
        void Edge(int from, int to, float cost) => edges[from, to] = new AgentNavEdgeGrapple { From = nodes[from], To = nodes[to], TimeCost = cost };
        // Pure time cost would pick 0 to 1 to 3, 2 seconds against 3; the test expects the route
        // by B, which lies beside the goal.
        Edge(0, 1, 1f); Edge(0, 2, 2f); Edge(1, 3, 1f); Edge(2, 3, 1f);
        // The second argument lets Activator use a non-public constructor.
        object data = Activator.CreateInstance(NavDataType, true);
        NavDataType.GetField("NavNodes", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(data, nodes);
        NavDataType.GetField("NavEdges", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(data, edges);
        // Setting the static Data makes her search use this mesh; the next Load resets it.
        NavDataType.GetField("Data").SetValue(null, data);

        // Only each edge's end node is taken, so the start node 0 is not in the list.
        var path = Alex.Astar(0, 3, -1).Select(e => e.To.Index).ToList();
        Assert.Equal(new[] { 2, 3 }, path);
    }
}
