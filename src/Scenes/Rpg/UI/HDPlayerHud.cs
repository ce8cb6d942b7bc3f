/*
 * Shows an "Interact" button prompt in the bottom-right corner of the HUD. The prompt fades in
 * while the player can interact and fades out when not, and a textbox sound plays each time that
 * state changes.
 */
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.UI;

public class HDPlayerHud : RoguelikeEntity
{
    private bool interactStateLastFrame;
    private float InteractButtonOpacity;
    private float InteractButtonOpacityTarget;

    /// <summary>
    /// Bound to F and the gamepad A button; it is used only to pick the prompt icon.
    /// </summary>
    private VirtualButton FKey;

    public HDPlayerHud(Vector2 position) : base(position)
    {
        AddTag(Tags.HUD);
        AddTag(Tags.PauseUpdate);

        Binding FKeyBinding = new Binding();
        FKeyBinding.Add(Microsoft.Xna.Framework.Input.Keys.F);
        FKeyBinding.Add(Microsoft.Xna.Framework.Input.Buttons.A);
        FKey = new VirtualButton(FKeyBinding, Input.Gamepad, 0.08f, 0.2f);
    }

    public override void Update()
    {
        // The opacity approaches last frame's target at 4 per second, so a full fade takes 0.25 s
        // and starts one frame after the state changes.
        InteractButtonOpacity = Calc.Approach(InteractButtonOpacity, InteractButtonOpacityTarget, 4f * Engine.DeltaTime);
        InteractButtonOpacityTarget = Player.CanInteract ? 1.0f : 0.0f;

        if (interactStateLastFrame != Player.CanInteract)
        {
            Audio.Play(Player.CanInteract ? "event:/ui/game/textbox_other_in" : "event:/ui/game/textbox_other_out");
        }

        interactStateLastFrame = Player.CanInteract;

        base.Update();
    }

    public override void Render()
    {
        RenderInteractButton();
        base.Render();
    }

    private void RenderInteractButton()
    {
        MTexture mTexture = Input.GuiButton(FKey, "Interact");
        int width = mTexture.Width;
        int height = mTexture.Height;
        float Padding = 40f;
        // Example: a 200x80 icon lands at (1680, 960), 40 px from the right and bottom edges.
        Vector2 position = new Vector2(1920 - width - Padding, 1080 - height - Padding);
        mTexture.Draw(position, Vector2.Zero, Color.White * InteractButtonOpacity);
    }
}
