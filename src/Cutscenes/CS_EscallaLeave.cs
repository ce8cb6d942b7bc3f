/*
 * Waits one frame and ends. OnBegin only starts that coroutine and OnEnd does nothing, so the
 * scene holds its camera lock for that frame alone.
 */
using System.Collections;
using Celeste.Mod.Entities;
using Monocle;
using FMOD.Studio;

namespace Celeste.Mod.SantasGifts25.Cutscenes;

[CustomEvent("SSC2025/EscallaLeave")]
public class CS_EscallaLeave : CutsceneEntity {

    public Player player;

    public EventInstance shipSfx;

    public CS_EscallaLeave(EventTrigger trigger, Player player, string eventID) : base(cameraLock: true) {
        this.player = player;
    }

    public override void OnBegin(Level level) {
        Add(new Coroutine(Cutscene(level)));
    }

    public override void OnEnd(Level level) {

    }

    public IEnumerator Cutscene(Level level) {
        yield return null;

        EndCutscene(level);
    }
} 
