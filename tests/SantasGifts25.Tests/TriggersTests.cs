/*
 * Exercises the mod's triggers, controllers, backdrops and hooks inside one shared game host,
 * driving it through text commands that load a test map, move the player, press bindings, set
 * flags and advance frames. Each test starts with Load, which replaces the level, so Level and
 * Player are read from the host again on every use and a test never holds them across a Load.
 * Results are checked through session flags and counters, tracked entities, the current scene,
 * player state and private fields read by reflection. Maps and coordinates come from the test XML
 * files, so the x and y values only make sense against those maps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Celeste;
using Celeste.Mod.CollabUtils2.UI;
using Celeste.Mod.GreenHelper.Code.Entities;
using Celeste.Mod.SantasGifts25;
using Celeste.Mod.SantasGifts25.Backdrops;
using Celeste.Mod.SantasGifts25.Scenes.Rpg;
using Celeste.Mod.SantasGifts25.Utils;
using FMOD.Studio;
using Microsoft.Xna.Framework;
using Monocle;
using Xunit;

namespace SantasGifts25.Tests;

/// <summary>
/// Tests in one xUnit collection run one after another, which they need because they all drive the
/// same host and its single level.
/// </summary>
[Collection("host")]
public class TriggersTests {
    private static Level Level => TestHost.Get().Level;
    private static Player Player => TestHost.Get().Player;
    private static bool Flag(string name) => Level.Session.GetFlag(name);

    /// <summary>
    /// The two frames after loading let controllers apply their starting state, so a test can
    /// assert a flag such as inA right after Load.
    /// </summary>
    private static void Load(string map) => TestHost.Run("aim 0 0", $"load {TestHost.Map(map)}", "run 2");

    /// <summary>Moves the player to (x, y) and runs one frame, so the triggers there are entered.</summary>
    private static void StepTo(float x, float y) => TestHost.Run($"player {x} {y}", "run 1");

    /// <summary>
    /// A Type argument selects a static field read with a null instance; any other object is
    /// searched on its runtime type. GetField without FlattenHierarchy does not reach private
    /// fields declared on a base class.
    /// </summary>
    private static object Field(object target, string name) =>
        (target as Type ?? target.GetType()).GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
            .GetValue(target is Type ? null : target);

    // -- flag controllers and small triggers --

    [Fact]
    public void CounterFlagTriggerSetsTheFlagOfTheCounterOnEntering() {
        Load("triggers-flags.xml");
        // The counter is set to 3 before entering, so the trigger picks flag_3; flag_0 staying
        // false shows the name comes from the counter's value.
        Level.Session.SetCounter("c", 3);
        StepTo(88, 56);
        Assert.True(Flag("flag_3"));
        Assert.False(Flag("flag_0"));
    }

    [Fact]
    public void FlagWhileInRoomHoldsTheFlagOnlyInItsRoom() {
        Load("triggers-flags.xml");
        Assert.True(Flag("inA"));
        // x = 340 lies in room b, so this step also makes a room transition.
        StepTo(340, 56);
        Assert.Equal("b", Level.Session.Level);
        Assert.False(Flag("inA"));
    }

    [Fact]
    public void FlagIfEntityExistsDropsTheFlagOnceTheEntityIsGone() {
        Load("triggers-flags.xml");
        Assert.True(Flag("springHere"));
        Level.Entities.OfType<Spring>().Single().RemoveSelf();
        // Two frames give the controller an update in which the spring is already gone.
        TestHost.Run("run 2");
        Assert.False(Flag("springHere"));
    }

    [Fact]
    public void FlagPlayerCollideControllerFollowsOverlapWithTrackedTypesAndInverts() {
        Load("triggers-flags.xml");   // its type list also names an untracked and an unknown ID
        Assert.False(Flag("wet"));
        Assert.True(Flag("dry"));
        StepTo(170, 50);
        Assert.True(Flag("wet"));
        Assert.False(Flag("dry"));
        StepTo(250, 56);
        Assert.False(Flag("wet"));
    }

    [Fact]
    public void ForceCameraUpdateControllerReappliesItsSettingsEveryFrame() {
        Load("triggers-flags.xml");
        // Both settings are cleared by hand, so after one frame only the controller can have set
        // them back.
        Player.ForceCameraUpdate = false;
        Level.CanRetry = false;
        TestHost.Run("run 1");
        Assert.True(Player.ForceCameraUpdate);
        Assert.True(Level.CanRetry);
    }

    [Fact]
    public void CustomDashRemoverClearsTheOtherModsDashes() {
        Load("triggers-lobby.xml");
        // Each mod's dash state is set first, so every assert below proves the remover reset that
        // particular mod.
        Anonhelper.AnonModule.Session.HasCloudDash = true;
        CherryHelper.CherryHelper.Session.HasShadowDash = true;
        Celeste.Mod.CommunalHelper.DashStates.DreamTunnelDash.DreamTunnelDashCount = 2;
        StepTo(125, 56);
        Assert.False(Anonhelper.AnonModule.Session.HasCloudDash);
        Assert.False(CherryHelper.CherryHelper.Session.HasShadowDash);
        Assert.Equal(0, Celeste.Mod.CommunalHelper.DashStates.DreamTunnelDash.DreamTunnelDashCount);
    }

    [Fact]
    public void FlagToggleLookoutBlockerBlocksOnlyWhileItsFlagIsSet() {
        Load("triggers-lobby.xml");
        Vector2 inside = new(168, 20);
        Assert.False(Level.CollideCheck<LookoutBlocker>(inside));
        // The flag command takes effect only after a frame has run, so the blocker is checked
        // after "run 1".
        TestHost.Run("flag block on", "run 1");
        Assert.True(Level.CollideCheck<LookoutBlocker>(inside));
    }

    [Fact]
    public void LobbyEntranceZoominHoldsItsZoomWhileThePlayerIsInControl() {
        Load("triggers-lobby.xml");
        Assert.Equal(2f, Level.Zoom);
        Level.Zoom = 1f;
        TestHost.Run("run 1");
        Assert.Equal(2f, Level.Zoom);
        // In the dummy state the controller stops holding its zoom, so the manual value of 1
        // survives the frame.
        Player.StateMachine.State = Player.StDummy;
        Level.Zoom = 1f;
        TestHost.Run("run 1");
        Assert.Equal(1f, Level.Zoom);
    }

    [Fact]
    public void LobbyExitTriggerGivesUpToTheLobbyOrOpensTheSideGameUnlessPlaymapIsSet() {
        Load("triggers-lobby.xml");
        StepTo(205, 56);
        var exit = Assert.IsType<LevelExitToLobby>(Engine.Scene);
        Assert.Equal(LevelExit.Mode.GiveUp, exit.mode);

        // The exit trigger replaced the scene, so each case needs a fresh Load.
        Load("triggers-lobby.xml");
        TestHost.Run("flag playmap on");
        StepTo(245, 56);
        Assert.IsType<Level>(Engine.Scene);

        Load("triggers-lobby.xml");
        StepTo(245, 56);
        Assert.IsType<RpgGameScene>(Engine.Scene);
    }

    // -- journal --

    [Fact]
    public void JournalTriggersCollectOnceSwapInPlaceAndReset() {
        Load("triggers-journal.xml");
        // The list is read once and checked after every step, so the triggers must change this
        // same list in place rather than replace it.
        List<string> pages = SantasGifts25Module.Session.JournalPages;
        StepTo(85, 56);
        StepTo(125, 56);
        // Entering the trigger for pages/a again leaves the list at two entries, with no
        // duplicate.
        StepTo(85, 56);
        Assert.Equal(new[] { "pages/a", "pages/b" }, pages);
        // The swap puts pages/c where pages/a was, at index 0, and keeps the order of the other
        // entries.
        StepTo(165, 56);
        Assert.Equal(new[] { "pages/c", "pages/b" }, pages);
        StepTo(205, 56);   // swaps pages/b for pages/c, already held: nothing changes
        Assert.Equal(new[] { "pages/c", "pages/b" }, pages);
        StepTo(245, 56);
        Assert.Empty(pages);
    }

    [Fact]
    public void InMapJournalOpensOnItsBindingOnGroundAndGivesThePlayerBackOnClose() {
        Load("triggers-journal.xml");
        TestHost.Run("player 40 20", "press InMapJournalBind");   // in the air: no journal
        TestHost.Run("run 1");
        Assert.Null(Level.Tracker.GetEntity<InMapJournal>());
        // Sixty frames give the player time to fall from y = 20 and land before the page triggers
        // are walked.
        TestHost.Run("run 60");
        StepTo(85, 56);
        StepTo(125, 56);
        TestHost.Run("press InMapJournalBind", "run 1");
        var journal = Level.Tracker.GetEntity<InMapJournal>();
        Assert.NotNull(journal);
        Assert.Equal(Player.StDummy, Player.StateMachine.State);
        // Two presses to the right with only two pages leave the index at 1, not 2.
        TestHost.Run("press MenuRight", "run 1", "press MenuRight", "run 1");
        Assert.Equal(1, journal.PageIndex);   // two pages: it stops at the last
        TestHost.Run("press InMapJournalBind", "run 1");
        Assert.Null(Level.Tracker.GetEntity<InMapJournal>());
        Assert.Equal(Player.StNormal, Player.StateMachine.State);
    }

    // -- backdrops --

    private static float Percent(Backdrop dust) => (float)Field(((Array)Field(dust, "particles")).GetValue(0), "Percent");
    private static Vector2 Position(Backdrop dust) => (Vector2)Field(((Array)Field(dust, "particles")).GetValue(0), "Position");

    [Fact]
    public void StylegroundOnPauseControllerRunsEveryTaggedStylegroundWhilePausedAndCatchesThemAllUp() {
        Calc.PushRandom(7);   // the particles' start is drawn as the map loads
        Load("triggers-backdrops.xml");
        Calc.PopRandom();
        Backdrop[] dusts = { Level.Background.Backdrops[0], Level.Foreground.Backdrops[0] };
        // At 60 updates a second, one update of a 100-second particle advances Percent by 1/6000,
        // about 0.000167.
        const float step = 1f / 60f / 100f;   // one update of a particle lasting 100 s

        TestHost.Run("press Pause");
        Assert.True(Level.Paused);
        float[] before = dusts.Select(Percent).ToArray();
        TestHost.Run("run 10");
        // Ten paused frames should add 10 * step to each tagged styleground, checked to five
        // decimal places.
        for (int i = 0; i < 2; i++) Assert.Equal(before[i] + 10 * step, Percent(dusts[i]), 5);

        TestHost.Run("press MenuCancel");
        Assert.False(Level.Paused);
        before = dusts.Select(Percent).ToArray();
        TestHost.Run("run 1");   // 11 catch-up updates and the normal one, for each tagged styleground
        // 12 * step matches the 11 catch-up updates plus the normal one.
        for (int i = 0; i < 2; i++) Assert.Equal(before[i] + 12 * step, Percent(dusts[i]), 5);
    }

    [Fact]
    public void GravityDustDriftsDownAndReversesWhileItsFlagIsSet() {
        Calc.PushRandom(7);   // the particles' start is drawn as the map loads
        Load("triggers-backdrops.xml");
        Calc.PopRandom();
        Backdrop dust = Level.Background.Backdrops.OfType<GravityDust>().First();
        // Y grows downward, so a larger Y after one frame means the dust fell.
        float y = Position(dust).Y;
        TestHost.Run("run 1");
        Assert.True(Position(dust).Y > y);
        TestHost.Run("flag up on");
        y = Position(dust).Y;
        TestHost.Run("run 1");
        // With the up flag set, the same single frame must move the particle to a smaller Y.
        Assert.True(Position(dust).Y < y);
    }

    [Fact]
    public void SpaceShaderBgFadesInWhileVisibleAndOutWhenHidden() {
        Load("triggers-backdrops.xml");
        Backdrop bg = Level.Background.Backdrops.OfType<SpaceShaderBg>().Single();
        TestHost.Run("run 60");
        // After 60 frames, one second, the fade is expected to be full.
        Assert.Equal(1f, (float)Field(bg, "Fade"));
        bg.Visible = false;
        TestHost.Run("run 30");
        // Thirty hidden frames, half a second, bring Fade from 1 to about 0.5, the same rate of
        // one unit a second as the fade-in.
        Assert.Equal(0.5f, (float)Field(bg, "Fade"), 3);
    }

    // -- hook sets --

    [Fact]
    public void TennaTextPlaysItsSoundWhenTheEmojiIsTyped() {
        Load("triggers-flags.xml");
        // Registering with a null texture still yields the emoji character that the textbox then
        // types.
        char emoji = Emoji.Register("SSC2025/nova/SWMG", null);
        Level.Add(new Textbox(emoji.ToString()));
        TestHost.Run("run 2");   // the first frame types it, the second sees it typed
        // The private static "live" list of Audio holds the playing event instances, so the sound
        // is found by its path.
        var played = (List<EventInstance>)Field(typeof(Audio), "live");
        Assert.Contains(played, e => e.Path == "event:/ssc4_nova_more/swmg");
    }

    [Fact]
    public void CancelActionRunsOnlyWhenTheCoroutineIsCutShort() {
        Load("triggers-flags.xml");
        Player.StateMachine.State = Player.StDummy;
        // The player is in the dummy state first so the ascent coroutine alone moves it; after 10
        // frames it must be more than 5 pixels higher.
        Coroutine ascend = LuaCutsceneUtils.PlayerAscendCoroutine(Player, -60f);
        Player.Add(ascend);
        float y = Player.Y;
        TestHost.Run("run 10");
        Assert.True(Player.Y < y - 5);
        Assert.False(Player.DummyGravity);
        // Cancel is expected to give gravity back and stop dummy movement at once, with no frame
        // in between.
        ascend.Cancel();
        Assert.True(Player.DummyGravity);
        Assert.False(Player.DummyMoving);

        int cancels = 0;
        var holder = new Entity();
        holder.Add(new LuaCutsceneUtils.CoroutineWithCancelAction(Forever(), () => cancels++));
        Level.Add(holder);
        TestHost.Run("run 1");
        // Forever never ends, so removing its entity cuts the coroutine short and the action must
        // run exactly once.
        holder.RemoveSelf();
        TestHost.Run("run 1");
        Assert.Equal(1, cancels);

        // Once ends after its single yield, so the count stays at 1 when the finished coroutine is
        // removed.
        var done = new LuaCutsceneUtils.CoroutineWithCancelAction(Once(), () => cancels++, false);
        holder = new Entity();
        holder.Add(done);
        Level.Add(holder);
        TestHost.Run("run 3");
        Assert.True(done.Finished);
        holder.Remove(done);
        Assert.Equal(1, cancels);
    }

    /// <summary>
    /// Never finishes, so the coroutine can only end by being cut short.
    /// </summary>
    private static IEnumerator Forever() {
        while (true) yield return null;
    }

    /// <summary>
    /// Finishes after one yield, so the coroutine ends on its own within a few frames.
    /// </summary>
    private static IEnumerator Once() {
        yield return null;
    }
}
