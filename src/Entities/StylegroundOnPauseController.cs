/*
 * Keeps tagged stylegrounds animating while the game is paused. On awake it gathers every
 * background and foreground backdrop whose tags include SSC25_ followed by the entity's tag
 * attribute. Each paused frame it updates each of those backdrops once, and on the first unpaused
 * frame afterwards it updates each one eleven times.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Entities;

[CustomEntity("SantasGifts25/StylegroundOnPauseController")]
public class StylegroundOnPauseController : Entity {
    private List<Backdrop> SGs = new List<Backdrop>();
    private string SGTag;
    private bool wasPaused = false;
    public StylegroundOnPauseController(EntityData data, Vector2 offset) : base(data.Position + offset) {
        // The PauseUpdate tag lets this Update run while the level is paused.
        Tag |= (int)Tags.PauseUpdate;
        SGTag = "SSC25_" + data.Attr("tag", "");
    }

    public override void Awake(Scene scene) {
        Level level = scene as Level;
        foreach (Backdrop backdrop in level.Background.Backdrops) {
            if (backdrop.Tags.Contains(SGTag)) {
                if (backdrop != null) {
                    SGs.Add(backdrop);
                }
            }
        }
        foreach (Backdrop backdrop in level.Foreground.Backdrops) {
            if (backdrop.Tags.Contains(SGTag)) {
                if (backdrop != null) {
                    SGs.Add(backdrop);
                }
            }
        }
    }

    public override void Update() {
        base.Update();
        foreach (Backdrop sg in SGs)
        {
            if (Scene.Paused)
            {
                sg.Update(Scene);
                wasPaused = true;
            }
            else if (wasPaused)
            {
                // Runs only on the first unpaused frame after a pause and gives each tagged
                // backdrop 11 updates in that single frame.
                for (int i = 0; i < 11; i++)
                {
                    sg.Update(Scene);
                }
            }
        }
        // Cleared after the loop, so every tagged backdrop gets the extra updates.
        if (!Scene.Paused)
            wasPaused = false;
    }
}
