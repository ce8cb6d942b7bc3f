/*
 * When the player enters, this either leaves the map for the collab lobby as a give-up exit or
 * switches to the RPG scene. The RPG switch happens only when the longname option is set and the
 * session flag "playmap" is not. It starts at the room named by roomName, which defaults to room1.
 */
using Celeste;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod.Utils;
using Microsoft.Xna.Framework.Graphics;
using Celeste.Mod.FemtoHelper.Entities;
using Celeste.Mod.SantasGifts25.Entities;
using Celeste.Mod.CollabUtils2;
using Celeste.Mod.CollabUtils2.UI;
using Celeste.Mod.SantasGifts25.Scenes.Rpg;
using MonoMod.RuntimeDetour;
using MonoMod.Cil;
using Mono.Cecil.Cil;

namespace Celeste.Mod.SantasGifts25.Triggers;

[CustomEntity("SantasGifts25/LobbyExitTrigger")]
public class LobbyExitTrigger : Trigger {
    public bool ImTooLazyToMakeANewTriggerAndPluginSoItsHardcodedIntoThisOneFuckIt;
    public LobbyExitTrigger(EntityData data, Vector2 offset) : base(data, offset) {
        ImTooLazyToMakeANewTriggerAndPluginSoItsHardcodedIntoThisOneFuckIt = data.Bool("longname", false);
    }

    public override void OnEnter(Player player) {
        base.OnEnter(player);
        
        if (!ImTooLazyToMakeANewTriggerAndPluginSoItsHardcodedIntoThisOneFuckIt) {
            Engine.Scene = new LevelExitToLobby(LevelExit.Mode.GiveUp, (SceneAs<Level>()).Session);
        } else {
            // When playmap is already set, no scene switch happens and the player stays in the
            // level.
            if (!(SceneAs<Level>()).Session.GetFlag("playmap")) {
                Engine.Scene = new RpgGameScene(SceneAs<Level>(), SourceData.Attr("roomName", "room1"));
            } else {
                ImTooLazyToMakeANewTriggerAndPluginSoItsHardcodedIntoThisOneFuckIt = true;
            }
        }
    }
}
