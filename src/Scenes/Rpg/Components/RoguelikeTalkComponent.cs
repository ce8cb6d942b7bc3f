/*
 * Lets the player talk to an entity by standing in its area and pressing F or gamepad A. The
 * static PlayerOver field lets only one component claim the player at a time, and every removal
 * path releases that claim. Each Update recomputes the player's CanInteract flag from the overlap.
 * A successful talk runs the callback once and then removes the component.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;
using Celeste;
using Microsoft.Xna.Framework.Input;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Components
{
    public class RoguelikeTalkComponent : Component
    {
        /// <summary>
        /// Shared across all instances. Whichever component currently holds it blocks every other
        /// component from registering the player as over it.
        /// </summary>
        public static RoguelikeTalkComponent PlayerOver;
        public bool Enabled = true;
        /// <summary>
        /// Only Width, Height and Bottom are read. The area's top-left corner is always the entity
        /// position.
        /// </summary>
        public Rectangle Bounds;
        public Vector2 DrawAt;
        public Action<RpgPlayer> OnTalk;
        private float cooldown;
        private float hoverTimer;
        private float disableDelay;

        public RoguelikeTalkComponent(Rectangle bounds, Vector2 drawAt, Action<RpgPlayer> onTalk) : base(true, true)
        {
            Bounds = bounds;
            DrawAt = drawAt;
            OnTalk = onTalk;
        }

        public static bool TalkPressed() =>
            MInput.Keyboard.Pressed(Keys.F) ||
            (MInput.ControllerHasFocus && MInput.GamePads[Input.Gamepad].Pressed(Buttons.A));

        public override void Update()
        {
            var player = (Entity.Scene as RpgGameScene).Player;

            // Sets the flag on the shared player each frame, so with several components the one
            // updated last decides its value.
            player.CanInteract = player.CollideRect(new Rectangle((int)Entity.X, (int)Entity.Y, Bounds.Width, Bounds.Height));

            // Also requires the player's bottom to be above the area's bottom edge plus 4 pixels,
            // and no other component to hold PlayerOver.
            bool playerOver = disableDelay < 0.05f && player.CanInteract && player.Bottom < Entity.Y + Bounds.Bottom + 4 && (PlayerOver == null || PlayerOver == this);

            if (playerOver) hoverTimer += Engine.DeltaTime;

            if (PlayerOver == this && !playerOver) PlayerOver = null;
            else if (playerOver) PlayerOver = this;

            // Requires the scene to be unpaused, the component to be enabled, and a callback to be
            // set.
            if (playerOver && TalkPressed()
                    && Enabled && !Scene.Paused && OnTalk != null)
            {
                OnTalk(player);
                player.CanInteract = false;
                // Removing the component makes each talk one-shot; Removed then clears PlayerOver.
                RemoveSelf();
            }
            base.Update();
        }

        /// <summary>
        /// Removed, EntityRemoved and SceneEnd all release the static claim. A stale reference
        /// would otherwise stop every other talk component from ever activating.
        /// </summary>
        public override void Removed(Entity entity)
        {
            if (PlayerOver == this) PlayerOver = null;
            base.Removed(entity);
        }

        public override void EntityRemoved(Scene scene)
        {
            if (PlayerOver == this) PlayerOver = null;
            base.EntityRemoved(scene);
        }

        public override void SceneEnd(Scene scene)
        {
            if (PlayerOver == this) PlayerOver = null;
            base.SceneEnd(scene);
        }

        public override void DebugRender(Camera camera)
        {
            // Shows the area actually tested: entity position plus Bounds size.
            Draw.HollowRect(Entity.X, Entity.Y, Bounds.Width, Bounds.Height, Color.Green);
            base.DebugRender(camera);
        }
    }
}
