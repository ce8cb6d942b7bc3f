/*
 * A one-shot trigger whose "cutscene" number picks what happens on entry. The options are: start
 * the intro, Alex or end cutscene; lock the d-bedroom 948 ID; or strip dashes and backpack before
 * the lobby cutscene. It removes itself whatever the number is. Cases 0 to 3 also add its own ID
 * to DoNotLoad so it does not come back when the room reloads.
 */
using System.Collections;
using System.Collections.Generic;
using Celeste.Mod.Entities;
using Celeste.Mod.SantasGifts25.Cutscenes;
using Celeste.Mod.SantasGifts25.ModImports;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Entities.LilacIsle {
    [CustomEntity("SantasGifts25/LilacIsleCutsceneTrigger")]
    public class CustomCutsceneTrigger : Trigger {
        public int cutscene;
        public EntityID ID;
        public CustomCutsceneTrigger(EntityData data, Vector2 offset, EntityID id) : base(data, offset) {
            cutscene = data.Int("cutscene");
            ID = id;
        }

        public override void OnEnter(Player player) {
            base.OnEnter(player);
            switch (cutscene) {
                case 0:
                    Scene.Add(new IntroCutscene(player));
                    (Scene as Level).Session.DoNotLoad.Add(ID);
                    break;
                case 1:
                    Scene.Add(new AlexCutscene(player));
                    (Scene as Level).Session.DoNotLoad.Add(ID);
                    break;
                case 2:
                    SantasGifts25Module.Session.BlockFailureMessage = true;
                    // A missing timer yields null, which GetValueOrDefault turns into 0, so the ID
                    // is locked just as with an expired timer.
                    long? ms = Engine.Scene?.Entities?.FindFirst<ExpireTimer>()?.RemainingMilliseconds;
                    if (ms.GetValueOrDefault() <= 0) { // no time left/initialized as none, so we *can* lock the ex-death
                        player.level.Session.DoNotLoad.Add(new EntityID("d-bedroom", 948));
                    }
                    (Scene as Level).Session.DoNotLoad.Add(ID);
                    break;
                case 3: {
                    
                    SantasGifts25Module.Session.FunUIComplete = true;
                    ExpireTimer timer = Scene.Entities.FindFirst<ExpireTimer>();
                    // The end cutscene receives whether time was still left on the timer.
                    Scene.Add(new EndCutscene(player, timer.RemainingMilliseconds > 0));
                    (Scene as Level).Session.DoNotLoad.Add(ID);
                    break;
                }
                case 4: {
                    player.Dashes = 0;
                    (Scene as Level).Session.Inventory.Dashes = 0;
                    (Scene as Level).Session.Inventory.Backpack = false;
                    player.ResetSprite(PlayerSpriteMode.MadelineNoBackpack);
                    player.ForceCameraUpdate = true;
                    Scene.Add(new LobbyCutscene(player));
                    // This fades the music out; LobbyCutscene.MakeVisible sets the same parameter
                    // back to 1.
                    Audio.SetMusicParam("fade", 0f);
                    break;
                }
            }
            this.RemoveSelf();
        }

        /// <summary>
        /// Looks up a camera reference frame by key and returns the coroutine that zooms the level
        /// to it over the given number of seconds.
        /// </summary>
        public static IEnumerator ZoomToFrame(Level level, string easykey, float duration = 1f) {
            return ExcamImports.Level_ZoomToCameraReferenceFrame(level, ExcamImports.Get_CameraReferenceFrame(level, easykey), duration);
        }
    }
}
