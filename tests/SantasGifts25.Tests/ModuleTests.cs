/*
 * Loads a small map through the shared host and checks that the loaded module is the mod's own
 * module type. It also checks that the spawned player's state machine carries each of the five
 * named states the mod adds.
 */
using System.Linq;
using Celeste.Mod.SantasGifts25;
using Xunit;

namespace SantasGifts25.Tests;

public class ModuleTests {
    [Fact]
    public void LoadRegistersTheModuleStatesOnASpawnedPlayer() {
        TestHost.Run("aim 0 0", $"load {TestHost.Map("floor.xml")}", "run 1");
        Assert.IsType<SantasGifts25Module>(TestHost.Get().Module);
        var machine = TestHost.Get().Player.StateMachine;
        // Every index below StateCount is named, so each state is found by its name whatever index
        // it was given.
        var names = Enumerable.Range(0, machine.StateCount).Select(machine.GetStateName).ToList();
        Assert.Contains("StMagic", names);
        Assert.Contains("Airship", names);
        Assert.Contains("Spaceship", names);
        Assert.Contains("SantasGifts25/Moss", names);
        Assert.Contains("StBezierFly", names);
    }
}
