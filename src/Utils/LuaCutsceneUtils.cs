/*
 * Gives cutscene code a coroutine that pushes the player upward at a fixed vertical speed and sets
 * the player's dummy gravity and moving flags. When the coroutine is cancelled or removed, the
 * flags go back to their earlier values. CoroutineWithCancelAction gets this behaviour from three
 * hooks that Load installs.
 */
using Monocle;
using System;
using System.Collections;
using Celeste.Mod.SantasGifts25.Entities;

namespace Celeste.Mod.SantasGifts25.Utils;

public static class LuaCutsceneUtils {

    public static Coroutine PlayerAscendCoroutine(Player player, float speed) {
        // The original values start as false and are filled in on the coroutine's first step, so a
        // cancel before that step restores both flags to false.
        bool origGravity = false;
        bool origMoving = false;

        return new CoroutineWithCancelAction(PlayerAscend(), () => {
            player.DummyGravity = origGravity;
            player.DummyMoving = origMoving;
        });

        IEnumerator PlayerAscend() {
            origGravity = player.DummyGravity;
            origMoving = player.DummyMoving;
            player.DummyGravity = false;
            player.DummyMoving = true;

            // The loop never ends, so the ascent stops only through a cancel or a removal, and
            // both run the restore action.
            while (true) {
                player.Speed.Y = speed;
                yield return null;
            }
        }
    }

    public class CoroutineWithCancelAction : Coroutine {
        private readonly Action onCancel;

        public CoroutineWithCancelAction(IEnumerator functionCall, Action onCancel, bool removeOnComplete = true) : base(functionCall, removeOnComplete) {
            this.onCancel = onCancel;
        }

        internal static void Load() {
            On.Monocle.Coroutine.Cancel += Coroutine_Cancel;
            On.Monocle.Component.Removed += Component_Removed;
            On.Monocle.Component.EntityRemoved += Component_EntityRemoved;
        }

        internal static void Unload() {
            On.Monocle.Coroutine.Cancel -= Coroutine_Cancel;
            On.Monocle.Component.Removed -= Component_Removed;
            On.Monocle.Component.EntityRemoved -= Component_EntityRemoved;
        }

        private static void Coroutine_Cancel(On.Monocle.Coroutine.orig_Cancel orig, Coroutine self) {
            // Each hook runs the action only for an unfinished coroutine, so one that has already
            // completed does not fire it.
            if (self is CoroutineWithCancelAction c && !c.Finished) {
                c.onCancel?.Invoke();
            }

            orig(self);
        }

        private static void Component_Removed(On.Monocle.Component.orig_Removed orig, Component self, Entity entity) {
            if (self is CoroutineWithCancelAction c && !c.Finished) {
                c.onCancel?.Invoke();
            }

            orig(self, entity);
        }

        private static void Component_EntityRemoved(On.Monocle.Component.orig_EntityRemoved orig, Component self, Scene scene) {
            if (self is CoroutineWithCancelAction c && !c.Finished) {
                c.onCancel?.Invoke();
            }

            orig(self, scene);
        }
    }
}
