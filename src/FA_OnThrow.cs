/*
 * Hooks Player.Throw so that, before the original throw runs, every tracked throw activator in the
 * player's scene activates its triggers. Load and Unload add and remove the hook.
 */
using Celeste.Mod;
using Celeste.Mod.SantasGifts25.Plugins;
using Monocle;

namespace Celeste.Mod.SantasGifts25;

[Tracked(false)]
public class FA_OnThrow(Plugins.TriggerPlugin source) : FakeActivator(source)
{
    public FA_OnThrow() : this(null) { }
    public override FakeActivator ctor(Plugins.TriggerPlugin source) => new FA_OnThrow(source);

    public static void Load()
    {
        On.Celeste.Player.Throw += Hook_Throw;
    }

    public static void Unload()
    {
        On.Celeste.Player.Throw -= Hook_Throw;
    }
    
    private static void Hook_Throw(On.Celeste.Player.orig_Throw orig, Player player)
    {
        // A MoveY value of 1 means down is held, so a downward throw activates nothing.
        if (Input.MoveY.Value != 1)
        {
            foreach (FA_OnThrow activator in player.Scene.Tracker.GetEntities<FA_OnThrow>())
                activator.ActivateAll();
        }
        orig(player);
    }

    public override bool Condition(Player player, Level level) => false; // done in Hook_Throw
}
