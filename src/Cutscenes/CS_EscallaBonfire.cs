/*
 * Ends in the same call that begins it, and OnEnd lights the tracked bonfire with a 64-pixel bloom
 * and a 64-to-128 light falloff, sets level lighting to 0.6 and turns the player's light fully on.
 */
using Celeste.Mod.Entities;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Cutscenes;

[CustomEvent("SSC2025/EscallaBonfire")]
public class CS_EscallaBonfire : CutsceneEntity {

    public Player player;
    
    public Bonfire bonfire;

    public CS_EscallaBonfire(EventTrigger trigger, Player player, string eventID) : base(cameraLock: true) {
        this.player = player;
    }

    public override void OnBegin(Level level) {
        bonfire = Scene.Tracker?.GetEntity<Bonfire>();
        EndCutscene(level);
    }

    public override void OnEnd(Level level) {
        bonfire?.SetMode(Bonfire.Mode.Lit);
        level.Lighting.Alpha = 0.6f;
        bonfire.bloom.Radius = 64f;
        bonfire.light.startRadius = 64f;
        bonfire.light.endRadius = 128f;
        player.Light.Alpha = 1f;
    }
} 
