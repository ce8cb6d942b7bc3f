/*
 * Player settings: a toggle to hide map prompts, plus two rebindable buttons that default to M for
 * the spell creator and J for the in-map journal.
 */
using Celeste.Mod.SantasGifts25.Entities;
using Microsoft.Xna.Framework.Input;

namespace Celeste.Mod.SantasGifts25;

public class SantasGifts25ModuleSettings : EverestModuleSettings
{
    public bool HideMapPrompts { get; set; } = false;

    [DefaultButtonBinding(0, Keys.M)]
    public ButtonBinding OpenSpellCreator { get; set; }

        [DefaultButtonBinding(0, Keys.J)]
    public ButtonBinding InMapJournalBind { get; set; }
}
