/*
 * Shows a talk prompt that stays fully slid in, and shows a down arrow as the idle hover graphic
 * whenever the current scene tracks a Planet. Update handles overlap, cooldown and highlighting
 * each frame, and Load and Unload add and remove the IL hook on the prompt's render.
 */
using System;
using Celeste.Mod.SantasGifts25.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod.Cil;

namespace Celeste.Mod.SantasGifts25.Components;
	
public class UniversalTalker : TalkComponent {

    public UniversalTalker(Microsoft.Xna.Framework.Rectangle bounds, Microsoft.Xna.Framework.Vector2 drawAt, Action<Player> onTalk,
    TalkComponent.HoverDisplay hoverDisplay = null) : base(bounds, drawAt, onTalk) {
    	HoverUI.Texture = GFX.Gui["mountainSnow"];
        HoverUI.SfxIn = "event:/ui/game/hotspot_main_in";
        HoverUI.SfxOut = "event:/ui/game/hotspot_main_out";
    }

    public override void Update() {
            if (UI == null) {
                Entity.Scene.Add(UI = new TalkComponentUI(this));
            }
            // Resetting slide and timer every frame keeps the UI from advancing these animation
            // values.
            UI.slide = 1f;
            UI.timer = (float)Math.PI;
            Player entity = (Scene as Level).Tracker.GetEntity<Player>();
            // The player must overlap Bounds shifted by the entity position, the component must
            // have been disabled for under 0.05 seconds, and no other talker may hold PlayerOver.
            bool flag = disableDelay < 0.05f && entity != null && entity.CollideRect(new Rectangle((int)Entity.X + Bounds.X, (int)Entity.Y + Bounds.Y, Bounds.Width, Bounds.Height)) && (PlayerOver == null || PlayerOver == this);
            if (flag) {
                hoverTimer += Engine.DeltaTime;
            } else if (UI.Highlighted) {
                hoverTimer = 0f;
            }
            if (PlayerOver == this && !flag) {
                PlayerOver = null;
            } else if (flag) {
                PlayerOver = this;
            }
            // The cooldown counts down only while the player stays in range.
            if (flag && cooldown <= 0f && entity != null && Input.Talk.Pressed && Enabled && !base.Scene.Paused) {
                cooldown = 0.1f;
                if (OnTalk != null) {
                    OnTalk(entity);
                }
            }
            if (flag) {
                cooldown -= Engine.DeltaTime;
            }
            if (!Enabled) {
                disableDelay += Engine.DeltaTime;
            } else {
                disableDelay = 0f;
            }
            if (flag && hoverTimer > 0.1f) {
                UI.Highlighted = true;
            } else {
                UI.Highlighted = false;
            }
    }

    internal static void Load() {
	IL.Celeste.TalkComponent.TalkComponentUI.Render += HoverIdle;
    }

    internal static void Unload() {
	IL.Celeste.TalkComponent.TalkComponentUI.Render -= HoverIdle;
    }

    public static void HoverIdle(ILContext il) {
	ILCursor cursor = new(il);
	if (!cursor.TryGotoNext(MoveType.After,
		instr => instr.MatchLdstr("hover/idle")))
	    return;
	// The delegate replaces the loaded "hover/idle" string with NewHoverIdle's result. If that
	// string is not found, Render is left unchanged.
	cursor.EmitDelegate<Func<string, string>>(NewHoverIdle);
    }

    private static string NewHoverIdle(string oldstr) {
	var planet = Monocle.Engine.Scene?.Tracker.GetEntity<Planet>();
	if (planet == null) return oldstr;
	return "downarrow";
    }
}
