/*
 * Turns the player left, sets the shroomappear flag and plays a radio dialog whose trigger plays a
 * statue-break sound. On a skip, OnEnd plays that sound and sets the flag itself so the scene's
 * effects still happen. It always restores state 0 and stops the static.
 */
using System.Collections;
using Celeste.Mod.Entities;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Cutscenes;

[CustomEvent("SSC2025/MyceliaTower")]
public class CS_MyceliaTower : CutsceneEntity {

    public FMOD.Studio.EventInstance radioSfx;

    public Player player;

    public Level level;

    public CS_MyceliaTower(EventTrigger trigger, Player player, string eventID) : base(cameraLock: true) {
        this.player = player;
    }

    public override void OnBegin(Level level) {
        this.level = level;
        player.StateMachine.State = Player.StDummy;
        Add(new Coroutine(Cutscene(level)));
    }

    public override void OnEnd(Level level) {
        player.StateMachine.State = 0;
        radioSfx?.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        if (WasSkipped) {
            Audio.Play("event:/game/05_mirror_temple/seeker_statue_break");
            level?.Session.SetFlag("welvitia_mycelia_shroomappear");
        }
    }

    public IEnumerator Cutscene(Level level) {
        yield return 1f;
        player.Facing = Facings.Left;
        yield return 0.5f;
        level?.Session.SetFlag("welvitia_mycelia_shroomappear");
        radioSfx = Audio.Play("event:/welvitia/ssc25/sfx/radio_static");
        yield return Textbox.Say("welvitia_mycelia_tower", GrowSound);
        radioSfx.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        EndCutscene(level);
    }

    /// <summary>
    /// Runs from the dialog's trigger; it plays the sound and returns.
    /// </summary>
    public IEnumerator GrowSound() {
        yield return Audio.Play("event:/game/05_mirror_temple/seeker_statue_break");
    }


} 
