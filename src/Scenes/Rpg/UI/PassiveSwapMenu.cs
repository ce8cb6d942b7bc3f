/*
 * A full-screen HUD menu for picking a passive item slot, either to fill or to replace with a
 * newly found item. Left and right move a wrapping selection, and accept confirms it. Confirming
 * drops any previous item back onto the floor at the spawn's position. It then stores the new item
 * in that slot, removes the original spawn, shows an item popup and closes the menu. While the
 * menu is open, the cursor is hidden. Slot frames are drawn in 1920x1080 space and item icons in
 * the 6x pixel space.
 */
using System;
using Celeste.Mod.SantasGifts25.Scenes.Rpg.Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Monocle;

namespace Celeste.Mod.SantasGifts25.Scenes.Rpg.UI;

public class PassiveSwapMenu : RoguelikeEntity
{
    private readonly Color SelectedOutlineColor = Color.White;
    private readonly Color SelectedOutlineColor2 = Color.LightBlue;
    private readonly Color DeselectedOutlineColor = Color.Gray;

    private readonly Color BackgroundColor = Calc.HexToColor("#12173D");

    private readonly ItemSpawn Spawn;
    private readonly Entities.PlayerInventory.PassiveItem NewItem;
    private readonly Entities.PlayerInventory.PassiveItem[] InventoryItems;

    private float colorTimer;
    
    /// <summary>
    /// Index into InventoryItems. Left and right wrap with modulo, so the array needs at least one
    /// slot.
    /// </summary>
    private int CurrentSelected;

    private float Opacity;

    private readonly string Header = "ssc2025_bunnerfly_pick";

    private VirtualButton FKey;

    public PassiveSwapMenu(Vector2 position, ItemSpawn spawn, Entities.PlayerInventory.PassiveItem newItem,
        Entities.PlayerInventory.PassiveItem[] inventoryItems, int itemCount, int? startSelected) : base(position)
    {
        Tag |= Tags.HUD;
        Spawn = spawn;
        NewItem = newItem;
        InventoryItems = inventoryItems;

        // Six or more owned items switches the header dialog key from picking to replacing.
        if (itemCount >= 6)
        {
            Header = "ssc2025_bunnerfly_replace";
        }

        if (startSelected != null)
        {
            CurrentSelected = (int)startSelected;
        }

        // Only used to draw the button prompt. Acceptance itself goes through AcceptCheck, which
        // also takes Enter.
        FKey = new VirtualButton(new Binding
        {
            Keys.F,
            Buttons.A
        }, Input.Gamepad, 0.08f, 0.2f);
    }

    public override void Awake(Scene scene)
    {
        base.Awake(scene);
        Tracker.GetEntity<Cursor>().Visible = false;
    }

    /// <summary>
    /// Keyboard F or Enter always counts. Gamepad A counts only while the controller has focus.
    /// </summary>
    public static bool AcceptCheck()
    {
        if (MInput.Keyboard.Pressed(Keys.F) || MInput.Keyboard.Pressed(Keys.Enter))
        {
            return true;
        }

        if (MInput.ControllerHasFocus)
        {
            return MInput.GamePads[Input.Gamepad].Pressed(Buttons.A);
        }

        return false;
    }

    public override void Update()
    {
        colorTimer += Engine.DeltaTime * 4f;
        // Fades in from 0 to 1 at 4 per second, taking 0.25 s. All menu colours are multiplied by
        // this value.
        Opacity = Calc.Approach(Opacity, 1, 4f * Engine.DeltaTime);

        if (Input.MenuRight.Pressed || MInput.Keyboard.Pressed(Keys.D))
        {
            CurrentSelected = (CurrentSelected + 1) % InventoryItems.Length;
        }

        if (Input.MenuLeft.Pressed || MInput.Keyboard.Pressed(Keys.A))
        {
            // Adding the length before the modulo keeps the index non-negative. For example, with
            // 6 slots, 0 moves to (0 - 1 + 6) % 6 = 5.
            CurrentSelected = (CurrentSelected - 1 + InventoryItems.Length) % InventoryItems.Length;
        }

        // Navigation runs first, so a move and an accept on the same frame confirm the slot just
        // moved to.
        if (AcceptCheck())
        {
            Tracker.GetEntity<Cursor>().Visible = true;
            
            if (InventoryItems[CurrentSelected] != null)
            {
                Scene.Add(new ItemSpawn(Spawn.Position, InventoryItems[CurrentSelected]));
            }

            Player.Inventory.ReplaceItem(NewItem, CurrentSelected);
            
            Spawn.RemoveSelf();
            Player.ToggleIdleState(0.01f);
            Audio.Play("event:/snowy_ssc4/sfx/itempickup");
            
            Scene.Add(new ItemHud(Vector2.Zero, NewItem.Sprite, NewItem.Name, NewItem.Description, NewItem.Description2));
            RemoveSelf();
        }

        base.Update();
    }

    public override void Render()
    {
        base.Render();

        Vector2 screenCenter = new Vector2(1920, 1080) / 2;
        ActiveFont.Draw(Dialog.Clean(Header), new Vector2(screenCenter.X, screenCenter.Y - 175), Vector2.One * 0.5f, Vector2.One,
            Color.White);

        // Slots are 210 wide with 20 between them, centred on the screen. For 6 slots the total is
        // 1360, so startX = 960 - 680 = 280, and slot i starts at 280 + 230·i, ending at 1640.
        float totalWidth = 210 * InventoryItems.Length + 20 * (InventoryItems.Length - 1);
        float startX = screenCenter.X - totalWidth * 0.5f;
        for (int i = 0; i < InventoryItems.Length; i++)
        {
            float x = startX + 210f * i + 20 * i;

            Draw.Rect(new Vector2(x, screenCenter.Y - 105), 210f, 210f, CurrentSelected == i ? GetSelectedColor() * Opacity : DeselectedOutlineColor * Opacity);
            // A 190-square background inset by 10 on each side leaves a 10-pixel outline of the
            // colour drawn behind it.
            Draw.Rect(new Vector2(x + 10, screenCenter.Y - 95), 190f, 190f, BackgroundColor * Opacity);
        }

        RenderInteractButton();

        SpriteBatch spriteBatch = Draw.SpriteBatch;
        // The batch is restarted with the pixel-HUD settings so item icons are drawn with point
        // sampling at 6x.
        spriteBatch.End();
        spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp,
            DepthStencilState.None,
            RasterizerState.CullNone, null, Engine.ScreenMatrix * Matrix.CreateScale(6f));
        for (int i = 0; i < InventoryItems.Length; i++)
        {
            // The same slot layout plus the 10-pixel inset. It is divided by 6 below to convert
            // into the 6x space, where a draw scale of 2 makes each icon pixel 12 screen pixels.
            float x = startX + 10 + 210f * i + 20 * i;

            (InventoryItems[i]?.Texture)?.Draw(
                new Vector2(x, screenCenter.Y - 95) / 6,
                Vector2.Zero,
                Color.White * Opacity,
                Vector2.One * 2);
        }

        // Restores exactly the hires renderer's batch settings, because that renderer ends the
        // batch after this Render returns.
        spriteBatch.End();
        spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None,
            RasterizerState.CullNone, null, Engine.ScreenMatrix);
    }

    private void RenderInteractButton()
    {
        MTexture buttonTextImage = Input.GuiButton(FKey, "Swap Item");
        int textWidth = buttonTextImage.Width;
        int textHeight = buttonTextImage.Height;

        float padding = 40f;
        // Places the prompt's top-left corner so that the image ends 40 pixels from the right and
        // bottom screen edges.
        Vector2 bottomRight = new Vector2(1920 - textWidth - padding, 1080 - textHeight - padding);

        buttonTextImage.Draw(bottomRight, Vector2.Zero, Color.White * Opacity);
    }

    private Color GetSelectedColor()
    {
        // Maps the sine to 0..1 so the outline pulses between white and light blue. colorTimer
        // grows by 4 per second, giving a period of about 1.57 s.
        float t = (float)Math.Sin(colorTimer) * 0.5f + 0.5f;
        return Color.Lerp(SelectedOutlineColor, SelectedOutlineColor2, t);
    }
}
