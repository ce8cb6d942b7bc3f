/*
 * Covers the spell system: spell triggers placed in maps, activators that fire linked triggers on
 * dash, jump, throw or delay, and the in-level editor driven by raw keys. It also covers unlocks,
 * the pause-menu tutorial and the trigger controller. Spells are built either in the editor or
 * with MakeSpell, which fills the module session's spell graph and asks it to build the level's
 * entities. Input is fed by holding keys on MInput.Keyboard and by setting MInput.Stick, both
 * global, so Load recentres the stick and each Chord releases its keys.
 */
using System.Collections.Generic;
using System.Linq;
using Celeste;
using Celeste.Mod.FemtoHelper.Entities;
using Celeste.Mod.SantasGifts25;
using Celeste.Mod.SantasGifts25.Entities;
using Celeste.Mod.SantasGifts25.Plugins;
using Celeste.Mod.SantasGifts25.Triggers;
using Celeste.Mod.SantasGifts25.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Monocle;
using Xunit;

namespace SantasGifts25.Tests;

[Collection("host")]
public class SpellsTests {
    private static Level Level => TestHost.Get().Level;
    private static Player Player => TestHost.Get().Player;
    /// <summary>
    /// Holds the spell graph: SpellCreator maps each part to the parts it links to, and
    /// SpellCreatorPositions maps each part to its rectangle in the editor.
    /// </summary>
    private static SantasGifts25ModuleSession Session => SantasGifts25Module.Session;
    private static bool Flag(string name) => Level.Session.GetFlag(name);
    private static IEnumerable<T> All<T>() => Level.Entities.OfType<T>();
    private static IEnumerable<Entity> Named(string type) => Level.Entities.Where(e => e.GetType().Name == type);

    private static string Load(string map, string room = "") {
        // Some tests set the stick directly, so it is centred before every load.
        MInput.Stick = Vector2.Zero;
        return TestHost.Run($"load {TestHost.Map(map)} {room}");
    }

    /// <summary>Holds the keys together for the frames, lets go, then runs one frame.</summary>
    private static void Chord(int frames, params Keys[] keys) {
        foreach (Keys k in keys) MInput.Keyboard.Hold(k, true);
        TestHost.Run($"run {frames}");
        foreach (Keys k in keys) MInput.Keyboard.Hold(k, false);
        // The extra frame lets the level see the keys released, so a Chord costs frames + 1 and
        // each Tap costs two frames.
        TestHost.Run("run 1");
    }

    private static void Tap(Keys key, int times = 1) {
        for (int i = 0; i < times; i++) Chord(1, key);
    }

    /// <summary>Builds a spell as the editor leaves it: the activator's node linked to the others, in a chain.</summary>
    private static void MakeSpell(params TriggerPlugin[] chain) {
        // Parts are placed 200 px apart from x = 2000, so a three-part chain sits at 2000, 2200
        // and 2400.
        for (int i = 0; i < chain.Length; i++) Session.AddSpellTrigger(chain[i], new Vector2(2000 + 200 * i, 0));
        // Each part is linked only to the next one, after all the parts have been added.
        for (int i = 0; i + 1 < chain.Length; i++) Session.SpellConnect(chain[i], chain[i + 1]);
        Session.MakeSpell(Level);
        // One frame lets the level add the built entities before the caller looks for them.
        TestHost.Run("run 1");
    }

    // -- the spell triggers --

    [Fact]
    public void ActivateProbeEntersTheControllersTriggersInItsPath() {
        // After 30 frames the probe has set hit_0, and the player is still in StNormal.
        Load("spells-activate.xml");
        TestHost.Run("run 30");
        Assert.True(Flag("hit_0"));
        Assert.Equal(Player.StNormal, Player.StateMachine.State);
    }

    [Fact]
    public void FireballMeltsIceIntoWaterAndPushesHoldables() {
        // The fireball replaces the ice with one water block at (80, 128). In room b it pushes the
        // ball past x = 100.
        Load("spells-fireball.xml");
        TestHost.Run("run 30");
        Assert.Empty(All<IceBlock>());
        Assert.Equal(new Vector2(80, 128), Assert.Single(All<WaterBlock>()).Position);

        Load("spells-fireball.xml", "b");
        TestHost.Run("run 30");
        Assert.True(Named("BallAndChain").Single().X > 100);
    }

    [Fact]
    public void FreezeMakesTheTriggersWithin64PxSolidForOneAndAHalfSeconds() {
        Load("spells-freeze.xml");
        TestHost.Run("run 3");
        // After three frames exactly two frozen triggers exist, at (32, 144) and (64, 120). A
        // hundred frames is past the 90 frames of 1.5 s, so both are gone.
        var frozen = Named("FrozenTrigger").Select(f => f.Position).ToList();
        Assert.Equal(new[] { new Vector2(32, 144), new Vector2(64, 120) }, frozen.OrderBy(p => p.X));
        TestHost.Run("run 100");
        Assert.Empty(Named("FrozenTrigger"));
    }

    [Fact]
    public void WindLaunchesThePlayerKeepingTheDashAndBlowsTriggersBack() {
        // Two frames in, the player moves right and up with its one dash kept. After 20 more
        // frames the counter trigger has been blown to negative x.
        Load("spells-wind.xml");
        TestHost.Run("run 2");
        Assert.True(Player.Speed.X > 0 && Player.Speed.Y < 0);
        Assert.Equal(1, Player.Dashes);
        TestHost.Run("run 20");
        Assert.True(All<CounterFlagTrigger>().Single().X < 0);
    }

    [Fact]
    public void WatchtowerMovesTheViewUpToALookoutBlockerUntilJump() {
        // The watchtower holds the player in StDummy. 120 frames of aiming right stop the view
        // between x 390 and 399, with the camera 160 px left of the view's x. A jump removes the
        // view and returns control.
        Load("spells-watchtower.xml");
        TestHost.Run("run 3");
        Assert.Equal(Player.StDummy, Player.StateMachine.State);
        var view = All<SP_Watchtower.WatchtowerView>().Single();
        TestHost.Run("aim 1 0", "run 120", "aim 0 0");
        Assert.InRange(view.X, 390, 399);
        Assert.Equal(view.X - 160, Level.Camera.Position.X);
        TestHost.Run("press Jump", "run 1");
        Assert.Empty(All<SP_Watchtower.WatchtowerView>());
        Assert.False(Level.InCutscene);
        Assert.Equal(Player.StNormal, Player.StateMachine.State);
    }

    [Fact]
    public void SpellTriggerHoldsAMovingPlayerInStMagicUntilStoppedThenCasts() {
        // Entering the trigger at speed 120 puts the player in StMagic without casting. Ten frames
        // later the speed is zero and the view exists.
        Load("spells-watchtower.xml");
        Player.Speed = new Vector2(120, 0);
        TestHost.Run("run 3");
        Assert.Equal(MagicState.StMagic, Player.StateMachine.State);
        Assert.Empty(All<SP_Watchtower.WatchtowerView>());
        TestHost.Run("run 10");
        Assert.Equal(Vector2.Zero, Player.Speed);
        Assert.Single(All<SP_Watchtower.WatchtowerView>());
    }

    [Fact]
    public void DisableMagicStateTriggerBlocksCastingAndRevertsTheStateInside() {
        // In room a nothing is cast and the player stays in StNormal.
        Load("spells-disable.xml");
        TestHost.Run("run 10");
        Assert.Empty(All<SP_Watchtower.WatchtowerView>());
        Assert.Equal(Player.StNormal, Player.StateMachine.State);

        Load("spells-disable.xml", "b");
        bool cast = false;
        // Steps one frame at a time, up to 40 frames, until StMagic has been seen and then left.
        // The player ends in StNormal, falling, with its bottom below y = 240.
        for (int i = 0; i < 40 && !(cast && Player.StateMachine.State != MagicState.StMagic); i++) {
            TestHost.Run("run 1");
            cast |= Player.StateMachine.State == MagicState.StMagic;
        }
        Assert.True(cast);
        Assert.Equal(Player.StNormal, Player.StateMachine.State);
        Assert.True(Player.Speed.Y > 0 && Player.Bottom > 240);
    }

    // -- activators --

    [Fact]
    public void OnDashFiresItsLinkedTriggersWhenThePlayerDashes() {
        // No hit within 10 frames of the build shows that the activator waits for the dash.
        Load("spells-activators.xml");
        MakeSpell(new onDash(), new sp_Activate());
        TestHost.Run("run 10");
        Assert.False(Flag("hit_0"));
        TestHost.Run("press Dash", "run 40");
        Assert.True(Flag("hit_0"));
    }

    [Fact]
    public void OnJumpFiresItsLinkedTriggersWhenThePlayerJumps() {
        Load("spells-activators.xml");
        MakeSpell(new onJump(), new sp_Activate());
        TestHost.Run("run 10");
        Assert.False(Flag("hit_0"));
        TestHost.Run("press Jump", "run 40");
        Assert.True(Flag("hit_0"));
    }

    [Fact]
    public void OnJumpSkipsTheJumpItWasToldToIgnore() {
        Load("spells-activators.xml");
        MakeSpell(new onJump(), new sp_Activate());
        // The skip flag is set directly; the jump then fires nothing and clears it.
        All<FA_OnJump>().Single()._ignoreNextJump = true;
        TestHost.Run("press Jump", "run 40");
        Assert.False(Flag("hit_0"));
        Assert.False(All<FA_OnJump>().Single()._ignoreNextJump);
    }

    [Fact]
    public void OnThrowFiresOnAThrowButNotOnADropWithDownHeld() {
        Load("spells-activators.xml", "b");
        MakeSpell(new onThrow(), new sp_Activate());
        TestHost.Run("run 5");
        // The first grab is made with down held and must not count as a throw. The second grab,
        // with the stick centred, leaves the player holding nothing and fires.
        MInput.Stick = new Vector2(0, 1);
        TestHost.Run("press Grab 3", "run 1");
        MInput.Stick = Vector2.Zero;
        TestHost.Run("run 40");
        Assert.False(Flag("hit_0"));
        TestHost.Run("press Grab 3", "run 40");
        Assert.Null(Player.Holding);
        Assert.True(Flag("hit_0"));
    }

    [Fact]
    public void DelayFiresItsLinkedTriggersHalfASecondAfterItIsEntered() {
        Load("spells-activators.xml");
        // Twenty frames after the jump there is no hit and no StMagic. Forty frames later the
        // delayed part has fired.
        MakeSpell(new onJump(), new Delay(), new sp_Activate());
        TestHost.Run("press Jump", "run 20");
        Assert.NotEqual(MagicState.StMagic, Player.StateMachine.State);
        Assert.False(Flag("hit_0"));
        TestHost.Run("run 40");
        Assert.True(Flag("hit_0"));
    }

    // -- the editor --

    [Fact]
    public void EditorPlacesConnectsMovesAndDeletesNodesAndClosingBuildsTheSpell() {
        // The unlock list is emptied and hasHat is set, so M opens the editor and the player is
        // put in StDummy.
        SantasGifts25Module.SaveData.UnlockStrings = [];
        Load("spells-activators.xml");
        TestHost.Run("run 2", "flag hasHat on");
        Tap(Keys.M);
        Assert.Single(All<SpellEditorUI>());
        Assert.Equal(Player.StDummy, Player.StateMachine.State);

        // An empty unlock list gives the four starters: onDash, onJump, onThrow, sp_Activate.
        Tap(Keys.M); Tap(Keys.C);
        // The cursor moves 8 px a frame, so 20 frames put the next part 160 px right: 85 + 160 =
        // 245, the x asserted below.
        Chord(20, Keys.Right);
        // A placement is M, then Right presses that pick a part by its index, then C; three Rights
        // pick sp_Activate.
        Tap(Keys.M); Tap(Keys.Right, 3); Tap(Keys.C);
        // 25 frames move 200 px down, where onJump (index 1) is placed apart from the other two.
        Chord(25, Keys.Down);
        Tap(Keys.M); Tap(Keys.Right); Tap(Keys.C);
        TriggerPlugin dash = Session.SpellCreator.Keys.OfType<onDash>().Single();
        TriggerPlugin activate = Session.SpellCreator.Keys.OfType<sp_Activate>().Single();
        Assert.Equal(new Rectangle(85, 15, 128, 128), Session.SpellCreatorPositions[dash]);
        Assert.Equal(new Rectangle(245, 15, 128, 128), Session.SpellCreatorPositions[activate]);

        Tap(Keys.X);                                     // deletes onJump under the cursor
        Assert.Equal(2, Session.SpellCreator.Count);
        // 200 px back up puts the cursor on sp_Activate.
        Chord(25, Keys.Up);
        Chord(1, Keys.C, Keys.Right);                    // moves sp_Activate 8 px per frame, and into y >= 32
        Assert.Equal(new Rectangle(253, 32, 128, 128), Session.SpellCreatorPositions[activate]);
        Chord(20, Keys.Left);
        Chord(1, Keys.Z, Keys.X);                        // starts a link at onDash
        Chord(20, Keys.Right);
        Chord(1, Keys.Z, Keys.X);                        // ends it at sp_Activate
        // The link is stored under onDash's key, with sp_Activate as its only target.
        Assert.Equal(new[] { activate }, Session.SpellCreator[dash]);
        Assert.DoesNotContain("Error", TestHost.Run("data"));

        // Back closes the editor and builds the spell, giving control back.
        Tap(Keys.Back);
        Assert.Empty(All<SpellEditorUI>());
        Assert.Equal(Player.StNormal, Player.StateMachine.State);
        // Each built entity sits at its rectangle's centre, origin plus 64: (85 + 64, 15 + 64) =
        // (149, 79) and (253 + 64, 32 + 64) = (317, 96).
        Assert.Equal(new Vector2(149, 79), All<FA_OnDash>().Single().Position);
        Assert.Equal(new Vector2(317, 96), All<SP_Activate>().Single().Position);
        TestHost.Run("run 2", "press Dash", "run 40");
        Assert.True(Flag("hit_0"));
    }

    [Fact]
    public void EditorOpensOnlyWithItsFlagAndLinksOnlyFromActivatorsAndUnlinksOnASecondLink() {
        SantasGifts25Module.SaveData.UnlockStrings = ["sp_Wind", "onDash"];
        Load("spells-activators.xml");
        TestHost.Run("run 2");
        // Without the hasHat flag, M opens nothing.
        Tap(Keys.M);
        Assert.Empty(All<SpellEditorUI>());

        TestHost.Run("flag hasHat on");
        Tap(Keys.M);
        Tap(Keys.M); Tap(Keys.Right); Tap(Keys.C);      // inventory order is fixed: onDash, then sp_Wind
        Chord(20, Keys.Right);
        Tap(Keys.M); Tap(Keys.C);
        TriggerPlugin wind = Session.SpellCreator.Keys.OfType<sp_Wind>().Single();
        TriggerPlugin dash = Session.SpellCreator.Keys.OfType<onDash>().Single();
        Chord(20, Keys.Left);
        Chord(1, Keys.Z, Keys.X);                        // a trigger starts no link
        Chord(20, Keys.Right);
        // The Z+X on sp_Wind started nothing, so this Z+X on onDash starts a link, which the next
        // Z+X back on sp_Wind ends.
        Chord(1, Keys.Z, Keys.X);
        Assert.Empty(Session.SpellCreator[wind]);
        Chord(20, Keys.Left);
        Chord(1, Keys.Z, Keys.X);
        Assert.Equal(new[] { wind }, Session.SpellCreator[dash]);
        Chord(20, Keys.Right);
        // Linking onDash to sp_Wind a second time removes the link rather than adding another.
        Chord(1, Keys.Z, Keys.X);
        Chord(20, Keys.Left);
        Chord(1, Keys.Z, Keys.X);
        Assert.Empty(Session.SpellCreator[dash]);

        Chord(1, Keys.Z, Keys.C, Keys.Left);             // resizing stops at the 100 px minimum width
        // One frame narrows the 128 px box by 8, to 120. Five more frames would reach 80, but the
        // width stops at 100.
        Assert.Equal(120, Session.SpellCreatorPositions[wind].Width);
        Chord(5, Keys.Z, Keys.C, Keys.Left);
        Assert.Equal(100, Session.SpellCreatorPositions[wind].Width);
    }

    [Fact]
    public void ControllerRebuildsTheSpellOnRespawnInPlaceOfTheLastBuild() {
        Load("spells-activators.xml");
        // After the death and 200 frames, exactly one fireball exists and it is not the first one,
        // so the rebuild replaces the earlier build.
        MakeSpell(new sp_Fireball());
        Trigger first = All<SP_Fireball>().Single();
        Player.Die(Vector2.Zero);
        TestHost.Run("run 200");
        Assert.NotNull(Player);
        Assert.NotSame(first, All<SP_Fireball>().Single());
    }

    // -- unlocks --

    [Fact]
    public void UnlockTriggersAddTheirPartOnceAndResetTriggerAndCommandRestoreTheStarters() {
        // Starting from onDash alone, stepping onto the two unlock triggers appends sp_Watchtower
        // and then Delay. The reset trigger at x = 208 and the SSC2025_reset_spells command each
        // set the list back to the three starters shown.
        SantasGifts25Module.SaveData.UnlockStrings = ["onDash"];
        Load("spells-unlock.xml");
        // Each move is followed by two frames, so the trigger at the new position is entered
        // before the next move.
        TestHost.Run("run 2", "player 40 120", "run 2", "player 40 160", "run 2");
        Assert.Equal(new[] { "onDash", "sp_Watchtower", "Delay" }, SantasGifts25Module.SaveData.UnlockStrings);
        TestHost.Run("player 208 160", "run 2");
        Assert.Equal(new[] { "onDash", "onJump", "sp_Activate" }, SantasGifts25Module.SaveData.UnlockStrings);

        SantasGifts25Module.SaveData.UnlockStrings.Add("sp_Wind");
        TestHost.Run("SSC2025_reset_spells");
        Assert.Equal(new[] { "onDash", "onJump", "sp_Activate" }, SantasGifts25Module.SaveData.UnlockStrings);
    }

    // -- the tutorial --

    [Fact]
    public void PauseMenuWhileTheEditorIsOpenReplaysThePresentationAndReturns() {
        Load("spells-activators.xml");
        TestHost.Run("run 2");
        // With the editor closed, the pause menu has no rewatch button; Back closes the menu.
        Tap(Keys.Enter);
        Assert.DoesNotContain(Level.PauseMenu.Items, i => (i as TextMenu.Button)?.Label == "SSC2025_nova_rewatchPresentation");
        Tap(Keys.Back);

        TestHost.Run("flag hasHat on");
        Tap(Keys.M);
        Tap(Keys.Enter);
        var labels = Level.PauseMenu.Items.OfType<TextMenu.Button>().Select(b => b.Label).ToList();
        // With the editor open, the rewatch button comes directly after retry.
        Assert.Equal(labels.IndexOf("menu_pause_retry") + 1, labels.IndexOf("SSC2025_nova_rewatchPresentation"));
        Tap(Keys.Down, 2); Tap(Keys.Space);
        // Choosing the button closes the editor and plays the presentation with the player's state
        // machine locked. Space ends it, and 90 frames later control is back.
        TestHost.Run("run 120");
        Assert.Empty(All<SpellEditorUI>());
        Assert.Single(All<CustomPresentation>());
        Assert.True(Player.StateMachine.Locked);
        Tap(Keys.Space);
        TestHost.Run("run 90");
        Assert.Empty(All<CustomPresentation>());
        Assert.False(Level.InCutscene);
        Assert.Equal(Player.StNormal, Player.StateMachine.State);
    }

    // -- the trigger controller --

    [Fact]
    public void RenderTriggerControllerCollectsTriggersAndFlashesOnEntryAndOnActivatorEvents() {
        // The controller gathers the room's three triggers, and only the one at x = 32 is
        // activated by the load. An activator event from that trigger adds the far one. In room b
        // the controller collects just the CounterFlagTrigger.
        Load("spells-render.xml");
        TestHost.Run("run 2");
        var controller = All<RenderTriggerController>().Single();
        Assert.Equal(3, controller.Triggers.Count);
        Trigger here = controller.Triggers.First(t => t.X == 32), far = controller.Triggers.First(t => t.X == 200);
        Assert.Equal(new[] { here }, controller.Activated);

        FrostHelper.ActivatorEvents.Activate(far, here, Player);
        Assert.Contains(far, controller.Activated);

        Load("spells-render.xml", "b");
        TestHost.Run("run 2");
        Assert.IsType<CounterFlagTrigger>(Assert.Single(All<RenderTriggerController>().Single().Triggers));
    }
}
