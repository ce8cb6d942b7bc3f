/*
 * Plays a dark-cave scene with the player frozen and lighting fully dark. A lighter flickers three
 * times, the player walks to the tracked bonfire and crouches, and the bonfire is lit while
 * lighting, ambience and the player's light are raised. A second dialog then ends the scene. OnEnd
 * restores the player state, repeats the lit setup only on a skip so a skip lands in the same
 * state, and sets a session flag on every end.
 */
using System.Collections;
using Celeste.Mod.Entities;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Cutscenes;

[CustomEvent("SSC2025/EscallaCave")]
public class CS_EscallaCave : CutsceneEntity {

    public Player player;

    public Level level;

    public Bonfire bonfire;

    public CS_EscallaCave(EventTrigger trigger, Player player, string eventID) : base(cameraLock: true) {
        this.player = player;
    }

    public void SetFlag(string flagname, bool flag = true) {
        level.Session.SetFlag(flagname, flag);
    }

    public void SetState(int state) {
        player.StateMachine.state = state;
    }

    public override void OnBegin(Level level) {
        this.level = level;
        // The player's light starts at zero, so the only player light comes from each LightFlicker
        // pulse.
        player.Light.Alpha = 0.0f;
        player.ForceCameraUpdate = true;
        SetState(11);

        bonfire = Scene.Tracker?.GetEntity<Bonfire>();

        level.Lighting.Alpha = 1.0f;
        Add(new Coroutine(Cutscene(level)));
    }

    public override void OnEnd(Level level) {
        SetState(0);
        
        if (WasSkipped) {
            bonfire?.SetMode(Bonfire.Mode.Lit);
            level.Lighting.Alpha = 0.5f;
            bonfire.bloom.Radius = 64f;
            bonfire.light.startRadius = 64f;
            bonfire.light.endRadius = 128f;
            player.Light.Alpha = 0.9f;
            
        }
        SetFlag("welvitia_escalla_caveScene");
    }

    public IEnumerator Cutscene(Level level) {
        yield return 2f;
        yield return LightFlicker();
        yield return 3f;
        yield return LightFlicker();
        yield return 1f;
        yield return LightFlicker();
        yield return 2f;
        yield return Textbox.Say("welvitia_escalla_cave0");
        // Stops 12 pixels right of the bonfire to crouch; the later walk moves 4 more pixels, to
        // 16 right, before the player turns left to face it.
        yield return player.DummyWalkTo((bonfire).X + 12f);
        player.DummyAutoAnimate = false;
        player.Sprite.Play("duck");
        yield return 0.5f;
        bonfire?.SetMode(Bonfire.Mode.Lit);
        // Ambience volume is set both in the session audio state and on the ambience instance that
        // is currently playing.
        level.Session.Audio.AmbienceVolume = 1f;
        Audio.CurrentAmbienceEventInstance?.setVolume(1f);
        level.Lighting.Alpha = 0.5f;
        bonfire.bloom.Radius = 64f;
        bonfire.light.startRadius = 64f;
        bonfire.light.endRadius = 128f;
        player.Light.Alpha = 0.9f;
        yield return 1f;
        player.Sprite.Play("idle");
        yield return 0.2f;
        yield return player.DummyWalkTo((bonfire).X + 16f);
        yield return 0.3f;
        player.Facing = Facings.Left;
        yield return 0.5f;

        yield return Textbox.Say("welvitia_escalla_cave1");
        EndCutscene(level);
    }

    public IEnumerator LightFlicker() {
        Audio.Play("event:/welvitia/ssc25/sfx/lighter_flick");
        player.Light.Alpha = 1.0f;
        // Fades the light from 1.0 by 0.04 per frame, about 25 frames, and returns once it reaches
        // zero or below; the lighter sound plays once per call.
        while (player.Light.Alpha > 0.0f) {
            player.Light.Alpha -= 0.04f;
            yield return null;
        }
    }
} 
