/*
 * After a five-second wait, plays two radio dialogs. Between them the receive sound is paused and
 * the music switches to a new track, then the sound resumes at lower volume for the second dialog.
 * A music parameter is raised afterward. OnEnd sets the final-heart flag and restores the player
 * on every end, and on a skip switches to the same music.
 */
using System.Collections;
using Celeste.Mod.Entities;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Cutscenes;

[CustomEvent("SSC2025/MyceliaEnd")]
public class CS_Mycelia_End : CutsceneEntity {

    public Player player;

    public FMOD.Studio.EventInstance radiosfx;

    public CS_Mycelia_End(EventTrigger trigger, Player player, string eventID) : base(cameraLock: true) {
        this.player = player;
    }

    public override void OnBegin(Level level) {
        player.StateMachine.State = 11;
        Add(new Coroutine(Cutscene(level)));
    }

    public override void OnEnd(Level level) {
        level.Session.SetFlag("welvitia_final_heart");
        player.StateMachine.State = Player.StNormal;
        radiosfx?.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        if (WasSkipped) {
            level.Session.Audio.Music.Event = SFX.EventnameByHandle("event:/welvitia/ssc25/music/nightingale");
                level.Session.Audio.Apply(false);
        }
    }

    public IEnumerator Cutscene(Level level) {
        yield return 5f;
        radiosfx = Audio.Play("event:/welvitia/ssc25/sfx/radio_receive");
        yield return Textbox.Say("welvitia_mycelia_all1");
        radiosfx.setPaused(true);

        yield return 1f;

        level.Session.Audio.Music.Event = SFX.EventnameByHandle("event:/welvitia/ssc25/music/nightingale");
        level.Session.Audio.Apply(false);
        
        yield return 1f;
        // Volume 0.45 is set before unpausing, so the resumed radio is quieter than during the
        // first dialog.
        radiosfx.setVolume(0.45f);
        radiosfx.setPaused(false);
        yield return Textbox.Say("welvitia_mycelia_all2");
        
        level.Session.Audio.Music.Param("ethereal", 1f);
        level.Session.Audio.Apply(false);

        EndCutscene(level);
    }

} 
