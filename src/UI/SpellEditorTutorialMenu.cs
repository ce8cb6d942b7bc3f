/*
 * Adds a pause-menu button, shown while the session flag is set, that replays a presentation as a
 * cutscene. Pressing it removes any spell editor, starts a skippable cutscene and attaches
 * InteractRoutine to the player. That routine fades to black, starts the computer sounds, shows
 * the presentation until it ends, then zooms back, frees the player and fades in. SkipInteraction
 * is the skip path and undoes the same state at once. The static fields carry this state between
 * the button, the routine, the skip and Blackout.
 */
using Celeste;
using Celeste.Mod.SantasGifts25.Entities;
using Celeste.Mod.SantasGifts25.Utils;
using FMOD.Studio;
using Mono.Cecil.Cil;
using Monocle;
using MonoMod.Cil;
using System.Collections;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.SantasGifts25.UI;

public static class SpellEditorTutorialMenu
{
    private static bool ShouldAddMenu => SantasGifts25Module.Session.ShouldAddReferenceMenu;
    /// <summary>
    /// inCutscene blocks a second replay from the button, stops a pause-menu build from replacing
    /// the running presentation, and tells Blackout when to remove itself.
    /// </summary>
    private static bool inCutscene;
    private static EventInstance usingSfx;
    private static Coroutine routine;
    private static float interactStartZoom;
    
    private static CustomPresentation presentation;
    private static Blackout blackout;

    public static void Load()
    {
        Everest.Events.Level.OnCreatePauseMenuButtons += Hook_OnCreatePauseMenuButtons;
    }

    public static void Unload()
    {
        Everest.Events.Level.OnCreatePauseMenuButtons -= Hook_OnCreatePauseMenuButtons;
    }

    private static void Hook_OnCreatePauseMenuButtons(Level level, TextMenu menu, bool minimal)
    {
        if (!ShouldAddMenu)
            return;

        // A new presentation is made on every pause-menu build outside a replay, even if the button
        // is never pressed. The replay makes its own once its sound instance has started.
        if (!inCutscene)
            presentation = new CustomPresentation(usingSfx);

        // The new button goes right after the Retry button, which is found by its type and
        // localized label; if no such button is found, the menu is left unchanged.
        int retryIndex = menu.Items.FindIndex((item) => item.GetType() == typeof(TextMenu.Button) && (item as TextMenu.Button).Label == Dialog.Clean("menu_pause_retry"));
        if (retryIndex < 0) 
            return;

        menu.Insert(++retryIndex, new TextMenu.Button(Dialog.Clean("SSC2025_nova_rewatchPresentation"))
        {
            OnPressed = () =>
            {
                if (!inCutscene)
                {
                    // The spell editor is removed first, even when the player check below then
                    // stops the replay.
                    SpellEditorUI editor = level.Tracker.GetEntity<SpellEditorUI>();
                    if (editor != null)
                    {
                        level.Remove(editor);
                    }
                    var player = level.Tracker.GetEntity<Player>();
                    if (player is null)
                        return;

                    if (usingSfx != null)
                    {
                        Audio.SetParameter(usingSfx, "end", 1f);
                        Audio.Stop(usingSfx);
                    }

                    inCutscene = true;
                    interactStartZoom = level.ZoomTarget;
                    // SkipInteraction becomes the level's skip handler, so a skip runs it instead
                    // of letting the routine finish.
                    level.StartCutscene(SkipInteraction, true, false, false);
                    player.Add(routine = new Coroutine(InteractRoutine(player, level)));
                }
                // The menu's cancel handler runs on every press, closing the pause menu as backing
                // out would, even when a replay is already running.
                menu.OnCancel.Invoke();
            }
        });
    }

    private static IEnumerator InteractRoutine(Player player, Scene scene)
    {
        if (scene is not Level level)
            yield break;
        
        // The zoom saved by the button is overwritten here with the current Zoom, and the
        // zoom-back step returns to this value.
        interactStartZoom = level.Zoom;

        player.StateMachine.State = 11;
        player.StateMachine.Locked = true;

        bool finishedWipe = false;
        FadeWipe wipe = new FadeWipe(scene, wipeIn: false, onComplete: () => finishedWipe = true);

        while (!finishedWipe)
        {
            // Once the fade-out is past 90%, the blackout is added so the screen stays black under
            // the presentation after the wipe ends.
            if (wipe.Percent > 0.9)
            {
                scene.Add(blackout = new Blackout());
            }
            yield return null;
        }

        usingSfx = Audio.Play("event:/state/cafe_computer_active", player.Position);
        presentation = new CustomPresentation(usingSfx);
        Audio.Play("event:/new_content/game/10_farewell/cafe_computer_on", player.Position);
        Audio.Play("event:/new_content/game/10_farewell/cafe_computer_startupsfx", player.Position);

        scene.Add(presentation);
        while (presentation.Viewing)
        {
            yield return null;
        }

        // (160, 90) is the centre of the 320x180 gameplay view.
        yield return level.ZoomTo(new Vector2(160f, 90f), interactStartZoom, 1f);

        player.StateMachine.Locked = false;
        player.StateMachine.State = 0;

        inCutscene = false;
        level.EndCutscene();

        Audio.SetAltMusic(null);
        level.Remove(blackout);
        wipe = new(scene, wipeIn: true, onComplete: null);
    }

    private static void SkipInteraction(Level level)
    {
        Audio.SetAltMusic(null);
        inCutscene = false;

        level.ZoomSnap(new Vector2(160f, 90f), interactStartZoom);

        if (usingSfx != null)
        {
            Audio.SetParameter(usingSfx, "end", 1f);
            usingSfx.release();
        }

        presentation?.RemoveSelf();
        presentation = null;

        // Removing the coroutine stops InteractRoutine, so its own ending steps never run after a
        // skip.
        routine?.RemoveSelf();
        routine = null;

        Player player = level.Tracker.GetEntity<Player>();
        if (player != null)
        {
            player.StateMachine.Locked = false;
            player.StateMachine.State = 0;
        }

        new FadeWipe(level, wipeIn: true, onComplete: null);
    }

    private class Blackout : Entity
    {
        public Blackout() : base(Vector2.Zero)
        {
            Tag = (int) TagsExt.SubHUD;
        }

        public override void Render()
        {
            Draw.Rect(-100, -100, 2500, 2500, Color.Black);
        }

        public override void Update()
        {
            base.Update();

            // Both the normal ending and a skip clear inCutscene, and this is how the blackout
            // goes away after a skip.
            if (!inCutscene)
            {
                Scene.Remove(this);
            }
        }
    }
}
