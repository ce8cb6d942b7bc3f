/*
 * Plays a sound effect while any textbox's last shown character is one particular emoji, using a
 * shared countdown of updates to space out the repeats.
 */
using Celeste;
using Celeste.Mod;
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod.Cil;
using Celeste.Mod.SantasGifts25.Triggers;
using Celeste.Mod.SantasGifts25.Entities;
using static Celeste.Textbox;
using Celeste.Mod.Registry;

namespace Celeste.Mod.SantasGifts25.Utils;

public static class TennaText {
    private static int delay;

    public static void Load()
    {
        On.Celeste.Textbox.Update += Hook_TextboxUpdate;
    }
    public static void Unload()
    {
        On.Celeste.Textbox.Update -= Hook_TextboxUpdate;
    }

    private static void Hook_TextboxUpdate(On.Celeste.Textbox.orig_Update orig, Textbox textbox)
    {
        // delay is shared by all textboxes. While the emoji stays last, the sound plays on one
        // update and again six updates later, after delay counts down from 5 to 0.
        if (Emoji.TryGet("SSC2025/nova/SWMG", out char emo) && emo == textbox.lastChar && delay == 0)
        {
            Audio.Play("event:/ssc4_nova_more/swmg");
            delay = 5;
        }
        else if (delay > 0)
        {
            delay--;
        }
        orig(textbox);
    }
}
