/*
 * Tracks an aiming point each frame and draws a cursor image there in the pixel HUD layer.
 * Position is in HUD space and TruePosition is in world space, which is HUD space plus the camera
 * position. With a controller the point sits 64 units from the player along the last stick
 * direction. Otherwise it follows the mouse. DeadRoutine opens the end menu after a death delay.
 */
using System.Collections;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities;

[Tracked(false)]
public class Cursor : RoguelikeEntity
{
   public Vector2 TruePosition;
   public Vector2 TrueCenter;
   public Vector2 StickAimPrev;

   private readonly MTexture Sprite;
   private float fadeAlpha;

   public Cursor(Vector2 position) : base(position)
   {
        Depth = -1000000000;
        Tag |= TagsExt.SubHUD | Tags.PauseUpdate;
        Sprite = GFX.Game["rpg/pixelhud/cursor/cursor"];
        StickAimPrev = Vector2.Zero;
   }

   public override void Update()
   {
        Camera cam = Scene.Camera;

        // Controller aim needs a tracked RpgPlayer; if none is found, the cursor keeps its
        // previous position.
        if (MInput.ControllerHasFocus)
        {
            RpgPlayer player = Scene.Tracker.GetEntity<RpgPlayer>();
            if (player != null)
            {
                Vector2 stick = MInput.GamePads[Input.Gamepad].GetRightStick();
                if (stick == Vector2.Zero)
                {
                    stick = MInput.GamePads[Input.Gamepad].GetLeftStick();
                }

                // A released stick leaves StickAimPrev unchanged, so the cursor stays in the last
                // aimed direction. Before any input it is zero and the cursor sits on the player's
                // centre.
                if (stick != Vector2.Zero)
                {
                    stick.Normalize();
                    StickAimPrev = stick;
                }
                TruePosition = TrueCenter = player.Center + StickAimPrev * 64;

                Position = TruePosition - cam.Position;
            }
        }
        else
        {
            MouseState mouse = Mouse.GetState();
            // This is the inverse of the 6x pixel-HUD scaling, which maps window pixels back to
            // the 320x180 HUD space the cursor is drawn in.
            Matrix matrix = Matrix.CreateScale(6f) * Engine.ScreenMatrix;

            // Positioning the mouse
            Position = Vector2.Transform(new Vector2(mouse.X, mouse.Y), Matrix.Invert(matrix));
            TruePosition = Position + cam.Position;
            TrueCenter = Center + cam.Position;
        }

        base.Update();
   }

   public override void Render()
   {
        // Shifted up and left by 4 units so the image sits around Position rather than hanging
        // from it.
        Sprite.Draw(Position - Vector2.One * 4);

        base.Render();
   }

   /// <summary>
   /// Coroutine: waits 3 seconds, then drops in the end menu from above the screen (y = -1080) with
   /// a sound.
   /// </summary>
   public IEnumerator DeadRoutine()
   {
        yield return 3f;

        Scene.Add(new EndMenu(new Vector2(0f, -1080f), false));
        Audio.Play(SFX.ui_game_memorial_text_in);

        yield return null;
   }
}
