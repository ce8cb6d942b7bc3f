/*
 * Registers a debug console command that resets the saved spell unlocks to a fixed set of three.
 */
namespace Celeste.Mod.SantasGifts25;

internal static class Commands
{
    private static SantasGifts25ModuleSaveData SaveData => SantasGifts25Module.SaveData;

    [Command("SSC2025_reset_spells", "Reset spell inventory")]
    private static void OnCommandResetSpells()
    {
        // Assigning a new list drops every other unlock.
        SaveData.UnlockStrings = ["onDash", "onJump", "sp_Activate"];
    }
}
