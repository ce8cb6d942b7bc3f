/*
 * Runs a scripted radio conversation when a custom event fires. OnBegin fetches the player's
 * ShipStats component and starts the Cutscene coroutine. The coroutine sets a fade-in session flag
 * and turns the ship sprite toward (1, 0). It then wraps most textboxes in radio sounds, sets the
 * fade-out flag and ends after five seconds.
 */
using Celeste.Mod.Entities;
using static Celeste.Mod.SantasGifts25.States.Spaceship;
using Monocle;
namespace Celeste.Mod.SantasGifts25.Cutscenes {
    [CustomEvent("SSC2025/Cyanil")]
    public class CS_Cyanil : CutsceneEntity {
        private ShipStats stats;
        private Player player;
        private FMOD.Studio.EventInstance radiosfx;
        
        public CS_Cyanil(EventTrigger trigger, Player player, string eventID) : base(true, false) {
            this.player = player;
        }

        public override void OnBegin(Level level) {
            // If the player has no ShipStats, the field keeps its current value, which is null on
            // a new instance.
            stats = player.Components.Get<ShipStats>() ?? stats;
            Add(new Coroutine(Cutscene(level)));
        }

        public override void OnEnd(Level level) {
            // Only the most recently started radio sound is held here, so this stops a sound left
            // playing by a skip in mid-line.
            radiosfx?.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);

            // A skip never reaches the coroutine's last steps, so the fade-out flag is set here
            // instead.
            if (WasSkipped) {
                level.Session.SetFlag("welvitia_cyanil_fadeout");
            }
        }
            
        public System.Collections.IEnumerator Cutscene(Level level) {
            level.Session.SetFlag("welvitia_cyanil_fadein");
            stats.ship.SpriteDir(new(1, 0));

            yield return 4f;

            radiosfx = Audio.Play("event:/welvitia/ssc25/sfx/radio_static");
            yield return Textbox.Say("welvitia_cyanil_passover");

            radiosfx.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);

            yield return 0.5f;

            radiosfx = Audio.Play("event:/welvitia/ssc25/sfx/radio_receive");
            yield return Textbox.Say("welvitia_cyanil_radio");

            radiosfx.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            
            yield return 0.5f;

            // This line is shown without any radio sound.
            yield return Textbox.Say("welvitia_escalla_cavenote");

            radiosfx = Audio.Play("event:/welvitia/ssc25/sfx/radio_static");
            yield return Textbox.Say("welvitia_cyanil_report");

            radiosfx.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);

            yield return 0.5f;

            yield return Textbox.Say("welvitia_cyanil_please");

            level.Session.SetFlag("welvitia_cyanil_fadeout");
            // Waits after the fade-out flag so the fade can play before the cutscene ends.
            yield return 5f;
            EndCutscene(level);
        } 
    }
}
