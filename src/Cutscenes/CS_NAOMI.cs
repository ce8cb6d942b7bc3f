/*
 * Stages an intro through prefixed session flags that fade to black and bring in mist, rain, a
 * vignette and a title. It then starts music, pushes the player right, runs a dialog, advances
 * music progress and adds a LifeBar. A skip sets the flags to their final values, adds the LifeBar
 * if there is none, applies the music and progress, and moves the player to a start node.
 */
using System.Collections;
using Celeste.Mod.Entities;
using static Celeste.Mod.SantasGifts25.States.Airship;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Cutscenes;

[CustomEvent("SSC2025/NAOMIIntro")]
public class CS_NAOMI : CutsceneEntity {

    public Player player;
    public LifeBar lifebar;

    public CS_NAOMI(EventTrigger trigger, Player player, string eventID) : base(cameraLock: true) {
        this.player = player;
    }

    public override void OnBegin(Level level) {
        Add(new Coroutine(Cutscene(Level)));
    }

    public override void OnEnd(Level level) {
        if (WasSkipped) {
            Flag("FadeToBlack");
            Flag("Mist");
            Flag("Rain");
            Flag("Vignette", false);
            Flag("Title");
            // Adds a LifeBar only if the coroutine has not already created one.
            if (lifebar == null) {
                Scene.Add(lifebar = new LifeBar());
            }
            level.Session.Audio.Music.Event = SFX.EventnameByHandle("event:/welvitia/ssc25/music/alien_manifest");
            level.Session.Audio.Music.Progress = 1;
            level.Session.Audio.Apply(false);
            player.Position = CutsceneNode.Find("welvitia_NAOMI_StartNode").Position;
        }

    }

    public IEnumerator Cutscene(Level level) {
        yield return 1.0f;
        Flag("FadeToBlack");
        yield return 6f;
        Flag("Mist");
        Flag("FadeToBlack", false);
        yield return 0.5f;
        Flag("Rain");
        yield return 1f;
        Flag("Vignette");
        Flag("Title");
        yield return 1.5f;
        level.Session.Audio.Music.Event = SFX.EventnameByHandle("event:/welvitia/ssc25/music/alien_manifest");
        level.Session.Audio.Apply(false);
        Flag("FadeToBlack");
        yield return 2.5f;
        player.Speed.X = 200f;
        yield return 0.5f;
        // Every 0.1 seconds the speed is scaled by 0.8 and truncated to an integer, so from 200 it
        // runs 160, 128, 102, 81 and on to 2, 1, 0 over 20 steps; truncation is what lets it reach
        // exactly zero.
        while (player.Speed.X > 0f) {
            player.Speed.X = (int)(player.Speed.X * 0.8);
            yield return 0.1f;
        }

        yield return 1f;
        yield return Textbox.Say("welvitia_NAOMI_Intro");
        level.Session.Audio.Music.Progress = 1;
        level.Session.Audio.Apply(false);
        yield return 1f;
        Flag("Vignette", false);
        yield return 1.5f;
        Scene.Add(lifebar = new LifeBar());
        EndCutscene(level);
    }

    /// <summary>
    /// Every flag name gets the "welvitia_NAOMI_" prefix, so "Mist" becomes "welvitia_NAOMI_Mist".
    /// </summary>
    void Flag(string flagName, bool val = true) {
        ((Level) Scene).Session.SetFlag("welvitia_NAOMI_" + flagName, val);
    }

}
