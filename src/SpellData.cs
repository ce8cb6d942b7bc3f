/*
 * Shared spell state held in a static module field: it maps each built Trigger to its
 * TriggerPlugin and back, and keeps the current spell editor UI.
 */
using System.Collections.Generic;
using Celeste.Mod.SantasGifts25.Plugins;
using Celeste.Mod.SantasGifts25.UI;

namespace Celeste.Mod.SantasGifts25{
    public class SpellData
    {
        public Dictionary<Trigger, TriggerPlugin> Spell;
        public Dictionary<TriggerPlugin, Trigger> SpellInv; // Fancy Hacks for speed.
        public SpellEditorUI CurrSpellUI;
        public SpellData(){
            Spell = new Dictionary<Trigger, TriggerPlugin>();
            SpellInv = new Dictionary<TriggerPlugin, Trigger>();
        }
    }
}
