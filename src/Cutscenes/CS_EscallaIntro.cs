/*
 * Scripts the player's arrival with the player frozen. The player walks to and jumps at two nodes
 * and creeps forward in two slower 32-pixel steps. Two radio messages share one static sound,
 * which is started once, paused between them and resumed for the second. OnEnd restores the player
 * state and stops the static, places the player at the intro node on a skip, and sets the ranOnce
 * flag on every end.
 */
using System.Collections;
using Celeste.Mod.Entities;
using FMOD.Studio;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Cutscenes;

[CustomEvent("SSC2025/EscallaIntro")]
public class CS_EscallaIntro : CutsceneEntity {

    public Player player;

    public Level level;

    public EventInstance radioSfx;

    public CS_EscallaIntro(EventTrigger trigger, Player player, string eventID) : base(cameraLock: true) {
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
        player.ForceCameraUpdate = true;
        SetState(11);
        Add(new Coroutine(Cutscene(Level)));
    }

    public override void OnEnd(Level level) {
        SetState(0);
        radioSfx?.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        if (WasSkipped) {
            // The intro node is the last walk target, so a skip puts the player where the scripted
            // walk ends.
            player.Position = CutsceneNode.Find("welvitia_escalla_intro").Position;
            player.ForceCameraUpdate = true;
        }
        SetFlag("welvitia_escalla_ranOnce", true);
    }

    public IEnumerator Cutscene(Level level) {
        yield return Walk("welvitia_escalla_jump0", 0.5f);
        // A hold time of zero lets the next walk begin about a frame after the jump.
        yield return Jump(0.1f, 0f);
        // Each step targets 32 pixels past the current X, first at half speed and then, after a
        // one-second pause, at quarter speed.
        yield return player.DummyWalkTo(player.Position.X + 32f, speedMultiplier: 0.5f);
        yield return 1.0f;
        yield return player.DummyWalkTo(player.Position.X + 32f, speedMultiplier: 0.25f);
        yield return TalkRadio("welvitia_escalla_intro0");
        yield return Walk("welvitia_escalla_jump1", 0.5f);
        yield return Jump(0.1f, 0f);
        yield return Walk("welvitia_escalla_intro", 0.5f);

        yield return 0.5f;
        yield return TalkRadio("welvitia_escalla_intro1", false);
        EndCutscene(level);
    }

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
