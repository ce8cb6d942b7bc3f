/*
 * A bird NPC that loops a tutorial of four panels, each shown for two seconds, then hides them and
 * waits two more seconds. It repeats while the player is to its right and startles and flies away
 * once the player's X is at or left of its own. With no player, playerX counts as 0.
 */
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.Entities;

namespace Celeste.Mod.SantasGifts25.Entities.LilacIsle;

[CustomEntity("SantasGifts25/SpeedBoosterTutorial")]
public class SpeedBoosterTutorial : BirdNPC {
    public SpeedBoosterTutorial(EntityData data, Vector2 s) : base(data, s) {
        // Stored in BirdNPC's tutorialRoutine field and added to the entity, so it runs from
        // creation.
        Add(tutorialRoutine = new Coroutine(ShinesparkTutorial()));
        Facing = Facings.Right;
    }
    public IEnumerator ShinesparkTutorial()
    {
        Facing = Facings.Right;
        yield return 0.25f;
        // Only the first pass passes true to ShowTutorial; later repeats pass false.
        bool initGui = true;
        BirdTutorialGui BIRD_RUN = new(this, new Vector2(0f, -16f), GFX.Gui["SSC2025/lilacisle/sp_tut03"], [Dialog.Clean("SSC2025_lilacisle__sp_tut03")]);
        BirdTutorialGui BIRD_STORE = new(this, new Vector2(0f, -16f), GFX.Gui["SSC2025/lilacisle/sp_tut00"], [Dialog.Clean("SSC2025_lilacisle__sp_tut00")]);
        BirdTutorialGui BIRD_INIT = new(this, new Vector2(0f, -16f), GFX.Gui["SSC2025/lilacisle/sp_tut01"], [Dialog.Clean("SSC2025_lilacisle__sp_tut01"), Input.Jump]);
        BirdTutorialGui BIRD_REDIRECT = new(this, new Vector2(0f, -16f), GFX.Gui["SSC2025/lilacisle/sp_tut02"], [Dialog.Clean("SSC2025_lilacisle__sp_tut02")]);
        float playerX;
        do {
            yield return ShowTutorial(BIRD_RUN, initGui);
            Sprite.Play("idleRarePeck");
            yield return 2f;

            // Each new panel is added a frame before the previous one is removed, so the swap
            // shows no gap.
            gui = BIRD_STORE;
            gui.Open = true;
            gui.Scale = 1f;
            Scene.Add(gui);
            yield return null;
            BIRD_RUN.Open = false;
            BIRD_RUN.Scale = 0f;
            Scene.Remove(BIRD_RUN);
            yield return 2f;

            gui = BIRD_INIT;
            gui.Open = true;
            gui.Scale = 1f;
            Scene.Add(gui);
            yield return null;
            BIRD_STORE.Open = false;
            BIRD_STORE.Scale = 0f;
            Scene.Remove(BIRD_STORE);
            yield return 2f;

            gui = BIRD_REDIRECT;
            gui.Open = true;
            gui.Scale = 1f;
            Scene.Add(gui);
            yield return null;
            BIRD_INIT.Open = false;
            BIRD_INIT.Scale = 0f;
            Scene.Remove(BIRD_INIT);
            yield return 2f;

            yield return HideTutorial();
            yield return 2f;
            initGui = false;

            Player player = base.Scene.Tracker.GetEntity<Player>();
            // The loop condition below is checked only after a full cycle, so the bird finishes
            // the sequence even if the player passes it midway.
            playerX = player?.X ?? 0;
        } while (playerX > X);
        yield return StartleAndFlyAway();
    }
}
