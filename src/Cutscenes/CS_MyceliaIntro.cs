/*
 * Holds the player still for three seconds, then plays radio static over one dialog and ends,
 * returning the player to state 0.
 */
using System.Collections;
using Celeste.Mod.Entities;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Cutscenes;

/// <summary>
/// The static is stopped when the dialogue ends, or by OnEnd on a skip.
/// </summary>
[CustomEvent("SSC2025/MyceliaIntro")]
public class CS_MyceliaIntro : CutsceneEntity {

    public FMOD.Studio.EventInstance radioSfx;

    public Player player;

    public CS_MyceliaIntro(EventTrigger trigger, Player player, string eventID) : base(cameraLock: true) {
        this.player = player;
    }

    public override void OnBegin(Level level) {
        // The dummy state keeps player input from moving the player during the timed wait and the
        // dialog.
        player.StateMachine.State = Player.StDummy;
        Add(new Coroutine(Cutscene(level)));
    }

    public override void OnEnd(Level level) {
        player.StateMachine.State = 0;
        radioSfx?.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
    }

    public IEnumerator Cutscene(Level level) {
        yield return 3f;
        radioSfx = Audio.Play("event:/welvitia/ssc25/sfx/radio_static");
        yield return Textbox.Say("welvitia_mycelia_intro");
        radioSfx.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        EndCutscene(level);
    }

} 
