/*
 * Scripts a bridge crossing that ends in a fall. The camera pans between named cutscene nodes, and
 * the radio dialogs share one static sound that is paused and resumed. The player walks and
 * auto-jumps across the bridge while session flags drive shaking and debris, and is left falling
 * when the scene ends. OnEnd stops the static; on a skip it also sets the blackout flag and moves
 * the player to the teleport node.
 */
using System.Collections;
using Celeste.Mod.Entities;
using FMOD.Studio;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Cutscenes;

[CustomEvent("SSC2025/EscallaFall")]
public class CS_EscallaFall : CutsceneEntity {

    public Player player;

    public Level level;

    public EventInstance radioSfx;

    public Coroutine zoomRoutine;

    public CS_EscallaFall(EventTrigger trigger, Player player, string eventID) : base(cameraLock: true) {
        this.player = player;
    }

    public void SetFlag(string flagname, bool flag) {
        level.Session.SetFlag(flagname, flag);
    }
    
    public void SetState(int state) {
        player.StateMachine.state = state;
    }

    public override void OnBegin(Level level) {
        this.level = level;
        player.ForceCameraUpdate = false;
        SetState(11);
        Add(new Coroutine(Cutscene(Level)));
    }

    public override void OnEnd(Level level) {
        radioSfx?.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        if (WasSkipped) {
            SetFlag("welvitia_escalla_blackout", true);
            player.Position = CutsceneNode.Find("welvitia_escalla_teleportNode").Position;
        }
    }

    public IEnumerator Cutscene(Level level) {
        Add(zoomRoutine = Zoom("welvitia_escalla_shrine0", 4f));
        // Waits until the camera pan coroutine is no longer active before the radio line; the
        // later pans start without waiting, so they run while the player walks.
        while (zoomRoutine != null && zoomRoutine.Active) {
            yield return null;
        }
        yield return TalkRadio("welvitia_escalla_shrine0");
        Add(zoomRoutine = Zoom("welvitia_escalla_shrine1", 3.5f));
        while (zoomRoutine != null && zoomRoutine.Active) {
            yield return null;
        }
        // False resumes the static instance paused by the previous TalkRadio call instead of
        // starting a new one.
        yield return TalkRadio("welvitia_escalla_shrine1", false);
        Add(zoomRoutine = Zoom("welvitia_escalla_shrine2", 6.5f));

        yield return 0.5f;
        yield return Walk("welvitia_escalla_bridge0", 0.8f);
        SetFlag("welvitia_escalla_shake0", true);
        Audio.Play("event:/welvitia/ssc25/sfx/bridge_shake");
        yield return 0.65f;
        SetFlag("welvitia_escalla_shake0", false);
        yield return Textbox.Say("welvitia_escalla_bridge0");

        Add(zoomRoutine = Zoom("welvitia_escalla_shrine3", 6.5f));
        yield return 0.5f;
        yield return Jump(0.1f, 1f);
        yield return Jump(0.3f, 0.8f);
        yield return Jump(0.3f, 1.5f);
        yield return Walk("welvitia_escalla_bridge1", 0.5f);
        
        SetFlag("welvitia_escalla_shake0", true);
        Audio.Play("event:/welvitia/ssc25/sfx/bridge_break");
        yield return 1.2f;
        player.Facing = Facings.Left;
        yield return 0.6f;

        SetFlag("welvitia_escalla_debris0", true);
        // OnEnd does not reset the player state, so state 18 and the bigFall animation remain
        // after the scene.
        SetState(18);
        player.Sprite.Play("bigFall");
        
        EndCutscene(level);
    }

    public Coroutine Zoom(string nodename, float duration) {   
        return new Coroutine(CameraTo(CutsceneNode.Find(nodename).Position, duration));
    }

    /// <summary>
    /// When newmsg is true, a fresh static instance is started and stored in radioSfx; when it is
    /// false, an earlier call must already have created it. In both cases the static is paused once
    /// the dialog closes.
    /// </summary>
    public IEnumerator TalkRadio(string dialogID, bool newmsg = true) {
        if (newmsg) {
            radioSfx = Audio.Play("event:/welvitia/ssc25/sfx/radio_static");
        }
        else {
            radioSfx.setPaused(false);
        }
        yield return Textbox.Say(dialogID);
        radioSfx.setPaused(true);
    }

    /// <summary>
    /// Jumps with AutoJump set for hangtime seconds, then holds the coroutine for holdtime seconds
    /// so the next step waits that long.
    /// </summary>
    public IEnumerator Jump(float hangtime, float holdtime) {
        player.Jump();
        player.AutoJump = true;
        player.AutoJumpTimer = hangtime;
        yield return holdtime;
    }

    public IEnumerator Walk(string nodename, float speed) {
        yield return player.DummyWalkTo((CutsceneNode.Find(nodename)).X, false, speed);
    }

} 
