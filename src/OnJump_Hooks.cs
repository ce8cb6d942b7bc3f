namespace Celeste.Mod.SantasGifts25;

/// <summary>
/// Fires the "onJump" spell part: every jump activates each tracked FA_OnJump, as FA_OnThrow's hook
/// does for throws. Load and Unload must be paired so the hook is not left attached or added twice.
/// </summary>
public static class OnJump_Hooks
{
    public static void Load()
    {
        On.Celeste.Player.Jump += Hook_Jump;
    }

    public static void Unload()
    {
        On.Celeste.Player.Jump -= Hook_Jump;
    }

    private static void Hook_Jump(On.Celeste.Player.orig_Jump orig, Player player, bool particles, bool playSfx)
    {
        // An activator told to ignore the next jump skips this one and clears the flag.
        if (player.Scene != null)
        {
            foreach (FA_OnJump activator in player.Scene.Tracker.GetEntities<FA_OnJump>())
            {
                if (activator._ignoreNextJump)
                    activator._ignoreNextJump = false;
                else
                    activator.ActivateAll();
            }
        }
        orig(player, particles, playSfx);
    }
}
