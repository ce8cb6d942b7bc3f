/*
 * Runs one dialog whose triggers drive the lab scene: the walk up, an alarm with a panic color
 * grade, a teleport to a second node with a new grade and a background flag, a music change during
 * a walk, and a final step left. OnEnd stops the alarm before applying the end state.
 */
using System.Collections;
using Celeste.Mod.Entities;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Cutscenes;

[CustomEvent("SSC2025/MyceliaLab")]
public class CS_MyceliaLab : CutsceneEntity {

    public Player player;

    public Level level;
    public FMOD.Studio.EventInstance alarm;

    public CS_MyceliaLab(EventTrigger trigger, Player player, string eventID) : base(cameraLock: true) {
        this.player = player;
    }

    public override void OnBegin(Level level) {
        player.ForceCameraUpdate = true;
        this.level = level;
        player.StateMachine.State = Player.StDummy;
        Add(new Coroutine(Cutscene(level)));
    }

    /// <summary>
    /// The blackout grade and the leave flag are applied on every end. The player's state is
    /// restored here.
    /// </summary>
    public override void OnEnd(Level level) {
        Audio.Stop(alarm, false);
        player.StateMachine.State = Player.StNormal;
        level.SnapColorGrade("SSC2025/welvitia/blackout");
        level.Session.SetFlag("welvitia_lab_leave");
    }

    public IEnumerator Cutscene(Level level) {
        // Textbox.Say runs these coroutines when the dialog reaches its numbered triggers, in
        // argument order, so reordering them changes which action each trigger fires.
        yield return Textbox.Say("welvitia_mycelia_labapproach",
            LabApproach,
            LabAlarm,
            LabTeleport,
            LabReveal,
            WalkLeft
        );
        EndCutscene(level);
    }

    public IEnumerator LabApproach() {
        yield return player.DummyWalkTo(CutsceneNode.Find("welvitia_lab_node1").X);
    }

    public IEnumerator LabAlarm() {
        yield return 1.5f;
        level.Session.SetFlag("welvitia_lab_alarm");
        alarm = Audio.Play("event:/welvitia/ssc25/sfx/big_warning");
        level.SnapColorGrade("panicattack");
        yield return null;
    }

    public IEnumerator LabTeleport() {
        Camera camera = level.Camera;
        alarm.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        level.Session.SetFlag("welvitia_lab_alarm", false);
        // The camera moves by the same distance as the player, so the view keeps its framing; a
        // player at X 100 sent to a node at X 400 shifts the camera 300 to the right.
        camera.X += CutsceneNode.Find("welvitia_lab_node2").X - player.Position.X;
        player.Position.X = CutsceneNode.Find("welvitia_lab_node2").X;
        Audio.Play("event:/char/badeline/appear");
        level.SnapColorGrade("SSC2025/welvitia/mycelia2");
        yield return 0.25f;
        level.Session.SetFlag("welvitia_mycelia_bg");
    }

    public IEnumerator LabReveal() {
        // Stops 36 pixels short of the third node, so the music switch happens mid-walk before the
        // final 36 pixels.
        yield return player.DummyWalkTo(CutsceneNode.Find("welvitia_lab_node3").X - 36);
        level.Session.Audio.Music.Event = SFX.EventnameByHandle("event:/welvitia/ssc25/music/mycelia_reveal");
        level.Session.Audio.Apply(false);
        yield return player.DummyWalkTo(CutsceneNode.Find("welvitia_lab_node3").X);
    }

    public IEnumerator WalkLeft() {
        yield return player.DummyWalkTo(player.Position.X - 16);
    }


} 
