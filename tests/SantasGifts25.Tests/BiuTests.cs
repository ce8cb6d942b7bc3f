/*
 * Drives the Biu console puzzles with scripted input, then checks the board, the undo history and
 * the session flags that result. Each test loads a map and opens one console by talking to it. It
 * then feeds moves into the shared test host. Grab steps the history back one move and Dash
 * rebuilds the board. The positions checked show pieces moving on an 8 px grid.
 */
using System.Linq;
using Celeste;
using Celeste.Mod.SantasGifts25.Entities.Biu;
using Microsoft.Xna.Framework;
using Xunit;

namespace SantasGifts25.Tests;

[Collection("host")]
public class BiuTests {
    /// <summary>
    /// Each move holds one direction for 2 frames and then lets go for 10 frames, so one script is
    /// exactly one step on the board.
    /// </summary>
    private static readonly string[] Right = Move("1 0"), Left = Move("-1 0"), Up = Move("0 -1"), Down = Move("0 1");

    /// <summary>One aim press, then time for the slide to end.</summary>
    private static string[] Move(string dir) => ["aim " + dir, "run 2", "aim 0 0", "run 10"];

    /// <summary>
    /// The step arrays are flattened in order into one script, so Do(Right, Right) runs eight
    /// commands back to back.
    /// </summary>
    private static void Do(params string[][] steps) => TestHost.Run(steps.SelectMany(s => s).ToArray());

    /// <summary>Loads the rules map, walks to the console whose flag is given and opens it.</summary>
    private static BiuManager OpenRules(string flag) {
        TestHost.Run("aim 0 0", $"load {TestHost.Map("biuforest-biurules.xml")}", "run 5");
        // The rules map holds several consoles, and each is picked out by the flag it sets on a
        // win; Single fails the test if that flag matches no console or more than one.
        BiuManager manager = TestHost.Get().Level.Tracker.GetEntities<BiuManager>().Cast<BiuManager>().Single(m => m.Flag == flag);
        // Stands the player 16 px right of the console's X and allows 60 frames for the console to
        // open.
        TestHost.Run($"player {manager.X + 16} 32", "run 5", "press Talk", "run 60");
        Assert.True(manager.Open);
        return manager;
    }

    private static BiuManager OpenMain() {
        // No player placement here: Talk is pressed where the map puts the player.
        TestHost.Run("aim 0 0", $"load {TestHost.Map("biuforest-biu.xml")}", "run 10", "press Talk", "run 60");
        return TestHost.Get().Level.Tracker.GetEntity<BiuManager>();
    }

    private static bool Flag(string name) => TestHost.Get().Level.Session.GetFlag(name);

    [Fact]
    public void PushingTheRockIntoTheSlotWinsSetsTheFlagAndClosesTheConsole() {
        BiuManager manager = OpenMain();
        Assert.True(Flag("biu_manager_open"));
        Assert.Equal(Player.StDummy, TestHost.Get().Player.StateMachine.State);
        // The rock starts at 116,56 and each Right pushes it 8 px, so it reaches the slot at
        // 140,56 only on the third move.
        Do(Right, Right);
        Assert.False(Flag("biu_won"));
        Do(Right);
        Assert.True(Flag("biu_won"));
        Assert.Equal(new Vector2(140, 56), manager.objects.OfType<Rock>().Single().Position);
        TestHost.Run("run 120");
        Assert.False(Flag("biu_manager_open"));
        Assert.Equal(Player.StNormal, TestHost.Get().Player.StateMachine.State);
    }

    [Fact]
    public void PushIntoAWallMovesNothingUndoStepsBackAndResetRebuildsTheBoard() {
        BiuManager manager = OpenMain();
        Rock rock = manager.objects.OfType<Rock>().Single();
        // Down from 116,48 runs into the rock at 116,56 and is refused, so nothing moves and only
        // the Up and the Right enter the history.
        Do(Up, Right, Down);
        Assert.Equal(new Vector2(116, 48), manager.you.Position);
        Assert.Equal(new Vector2(116, 56), rock.Position);
        Assert.Equal(2, manager.History.Count);
        TestHost.Run("press Grab", "run 12");
        Assert.Equal(new Vector2(108, 48), manager.you.Position);
        TestHost.Run("press Grab", "run 12");
        Assert.Equal(new Vector2(108, 56), manager.you.Position);
        Assert.Empty(manager.History);

        Do(Right);
        Assert.Equal(new Vector2(124, 56), rock.Position);
        TestHost.Run("press Dash", "run 5");
        Assert.Equal(new Vector2(108, 56), manager.you.Position);
        Assert.Equal(new Vector2(116, 56), manager.objects.OfType<Rock>().Single().Position);
        Assert.Empty(manager.History);
    }

    [Fact]
    public void SpikesAndSpinnersSpareThePlayerOnlyWhileTheConsoleIsOpen() {
        OpenMain();
        // While the console is open this spot leaves the player alive; once the journal button
        // closes the console, the same spot kills.
        TestHost.Run("player 200 150", "run 30", "player 260 140", "run 10");
        Assert.NotNull(TestHost.Get().Player);
        TestHost.Run("press MenuJournal", "run 60");
        Assert.False(Flag("biu_manager_open"));
        TestHost.Run("player 200 150", "run 30");
        Assert.Null(TestHost.Get().Player);
    }

    [Fact]
    public void SwapTradesPlacesAndYouOnASlotDoesNotWin() {
        BiuManager manager = OpenRules("won_swap");
        Swap swap = manager.objects.OfType<Swap>().Single();
        Do(Left);
        Assert.Equal(new Vector2(8, 100), manager.you.Position);
        Assert.False(Flag("won_swap"));
        // The first Left leaves you at 8,100 with no win; the second trades places with the swap,
        // and the flag comes only once the swap stands where you stood.
        Do(Left);
        Assert.Equal(new Vector2(0, 100), manager.you.Position);
        Assert.Equal(new Vector2(8, 100), swap.Position);
        Assert.True(Flag("won_swap"));
    }

    [Fact]
    public void BombPushedIntoAWallRemovesBothAndUndoBringsThemBack() {
        BiuManager manager = OpenRules("won_bomb");
        Bomb bomb = manager.objects.OfType<Bomb>().Single();
        Wall wall = manager.objects.OfType<Wall>().Single();
        Do(Right);
        Assert.False(bomb.Visible || bomb.Collidable || wall.Visible || wall.Collidable);
        Assert.Equal(new Vector2(0, 120), manager.you.Position);
        TestHost.Run("press Grab", "run 12");
        Assert.True(bomb.Visible && bomb.Collidable && wall.Visible && wall.Collidable);
        Do(Right, Right, Right, Right);
        Assert.True(Flag("won_bomb"));
    }

    [Fact]
    public void OnlyAGoldenBombBreaksASuperWallAndABoardWithoutGoalsNeverWins() {
        BiuManager manager = OpenRules("won_golden");
        TestHost.Run("flag biu_golden_bomb_upgrade off");
        // With the upgrade flag off, the push into the super wall is refused and leaves no
        // history; Dash rebuilds the board before the second try.
        Do(Right);
        Assert.True(manager.objects.OfType<WallSuper>().Single().Collidable);
        Assert.Empty(manager.History);
        TestHost.Run("flag biu_golden_bomb_upgrade on", "press Dash", "run 5");
        Do(Right);
        Assert.False(manager.objects.OfType<WallSuper>().Single().Collidable);
        Do(Right, Right);
        Assert.Equal(new Vector2(16, 140), manager.you.Position);
        Assert.False(Flag("won_golden"));
    }

    [Fact]
    public void StepsClearTilesAndTheBoardIsWonOnlyWhenAllAreCleared() {
        BiuManager manager = OpenRules("won_tile");
        Do(Right);
        Assert.Equal(1, manager.objects.OfType<Tile>().Count(t => t.Visible));
        Assert.False(Flag("won_tile"));
        Do(Right);
        Assert.True(Flag("won_tile"));
    }

    [Fact]
    public void YouNeitherLeavesTheBoardNorPushesAPieceOffIt() {
        BiuManager manager = OpenRules("won_edge");
        Do(Left, Up, Right);
        Assert.Equal(new Vector2(0, 180), manager.you.Position);
        Assert.Equal(new Vector2(8, 180), manager.objects.OfType<Rock>().Single().Position);
        Assert.Empty(manager.History);
    }
}
