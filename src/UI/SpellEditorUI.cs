/*
 * A full-screen HUD editor for building a spell from plugin pieces held in the mod session:
 * SpellCreator maps each piece to the pieces it links to, and SpellCreatorPositions holds each
 * piece's rectangle on a scrollable canvas. The nested SelectedOutline component moves a cursor
 * and records the piece under it in selected. The entity's Update, which runs its components first
 * through base.Update, then reads selected to move, resize, link or delete that piece, or switches
 * to an inventory grid where Jump adds a new piece at the cursor. Cancel builds the spell through
 * the session and returns the player to the normal state.
 */
using Celeste.Mod.CommunalHelper;
using Celeste.Mod.SantasGifts25.Plugins;
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Celeste.Mod.SantasGifts25.UI;

[Tracked]
public class SpellEditorUI : Entity
{
    private Dictionary<char, MTexture> Characters;
    /// <summary>
    /// The order must match the glyphs from left to right on the font sheet, because the
    /// constructor pairs the i-th character with the i-th 3x5 cell.
    /// </summary>
    readonly char[] charset = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ\"'`-_/1234567890!?[](){}.,;:<>+=%&^*~".ToCharArray();
    float scale = 1f;
    /// <summary>
    /// Canvas scroll in screen pixels: added to stored rectangles when drawing, subtracted from the
    /// cursor when hit testing, and clamped to -1000..32 on each axis.
    /// </summary>
    Vector2 Offset;

    const int padding = 128;
    /// <summary>
    /// One pixel larger than the engine view; these set the extents of the grid, the frame and the
    /// hint row.
    /// </summary>
    readonly float ViewWidth = Engine.Width + 1;
    readonly float ViewHeight = Engine.Height + 1;

    static SantasGifts25ModuleSession Session => SantasGifts25Module.Session;
    static SantasGifts25ModuleSaveData SaveData => SantasGifts25Module.SaveData;

    /// <summary>
    /// Piece under the cursor, rewritten by SelectedOutline on every update; attacher holds an
    /// activator waiting for the second press of a link.
    /// </summary>
    TriggerPlugin selected;
    TriggerPlugin attacher;

    /// <param name="plugin"></param>
    /// <returns>[Outline color, fill color]</returns>
    Color[] Colors(TriggerPlugin plugin)
    {
        // Matches on the runtime type, so any ActivatorPlugin gets the magenta pair and every
        // other plugin gets the teal pair; callers use element 0 at half alpha as the box fill and
        // for link lines, and element 1 for the border.
        return plugin switch
        {
            ActivatorPlugin => [new Color(220, 100, 220), new Color(255, 127, 255)],
            _ => [new Color(47, 114, 100, 77), new Color(39, 91, 80, 179)]
        };
    }

    Color[] Colors(Type plugin)
    {
        // Type-based variant for the inventory, where only types exist; a type is magenta when it
        // appears among the subclasses returned for ActivatorPlugin.
        return CommunalHelper.Extensions.GetSubClasses(typeof(ActivatorPlugin)).Contains(plugin) switch
        {
            true => [new Color(220, 100, 220), new Color(255, 127, 255)],
            false => [new Color(47, 114, 100, 77), new Color(39, 91, 80, 179)]
        };
    }

    Vector2 CameraPos
    {
        get { return Offset + new Vector2(ViewWidth / 2, ViewHeight / 2); }
    }

    Vector2 Camera()
    {
        return Offset + new Vector2(ViewWidth / 2, ViewHeight / 2);
    }

    /// <summary>
    /// Index into InventoryOrder of the highlighted inventory cell; it wraps in Update and is reset
    /// to 0 whenever the inventory closes.
    /// </summary>
    int SelectedIndex;

    SelectedOutline cursor;

    /// <summary>
    /// While true, Update handles only inventory input and the cursor stops moving.
    /// </summary>
    bool InInventory;

    /// <summary>
    /// Rebuilds both inventory collections; a type appears only if SaveData.Unlocks contains it,
    /// and entries follow the fixed order of the types array, which is also the order SelectedIndex
    /// walks.
    /// </summary>
    public void SetupInventory()
    {
        InventoryTypes = [];
        InventoryOrder = [];
        // A missing or empty list is seeded with four starting names.
        if (SaveData.UnlockStrings == null || SaveData.UnlockStrings.Count == 0)
            SaveData.UnlockStrings = ["onDash", "onJump", "onThrow", "sp_Activate"];
        Type[] types = [
                typeof(onDash), typeof(onJump), typeof(Delay), typeof(onThrow),
                typeof(sp_Activate), typeof(sp_Fireball), typeof(sp_Freeze), typeof(sp_Wind), typeof(sp_Watchtower)
            ];
        foreach (Type type in types)
        {
            if (!SaveData.Unlocks.Contains(type))
                continue;

            // A factory is stored rather than an instance, and Update calls it at each placement
            // to get the plugin to add.
            InventoryTypes.Add(type, TriggerPlugin.GetCtor(type));
            InventoryOrder.Add(type);
        }
    }

    MTexture grab, jump, dash, open;

    public Dictionary<Type, Func<TriggerPlugin>> InventoryTypes;
    public List<Type> InventoryOrder;

    public SpellEditorUI() : base(Vector2.Zero)
    {
        // Drawn on the SubHUD tag at a very low depth so it sits over gameplay, and published as
        // CurrSpellUI.
        Depth = -100000;
        Tag = TagsExt.SubHUD;
        SantasGifts25Module.SpellData.CurrSpellUI = this;

        Characters = [];
        MTexture spr = GFX.Game["SSC2025/grog/TriggerTextFont/pico8_font"];
        // Glyph cells are 3 pixels wide with a 1-pixel gap, so j starts at 1 and steps by 4; for
        // example 'c' (i = 2) is cut at x = 9. The loop stops at the sheet width or at the end of
        // charset, whichever comes first.
        for (int i = 0, j = 1; j < spr.Width && i < charset.Length; i++, j += 4)
        {
            Characters[charset[i]] = spr.GetSubtexture(j, 0, 3, 5);
        }

        SetupInventory();

        // Render draws Components.First() as the cursor, and this is the only component added
        // here.
        Add(cursor = new SelectedOutline(this));

        // Button glyphs are fetched once for the current bindings and reused by RenderBindings on
        // every frame.
        grab = Input.GuiButton(Input.Grab);
        dash = Input.GuiButton(Input.Dash);
        jump = Input.GuiButton(Input.Jump);
        open = Input.GuiButton(SantasGifts25Module.Settings.OpenSpellCreator.Button);
    }

    public override void Update()
    {
        base.Update();
        SantasGifts25Module.Session.ShouldAddReferenceMenu = true;
        // Cancel closes the inventory if it is open; otherwise it finishes the editor. In both
        // cases the dash, jump and grab presses and buffers are consumed, so the same press does
        // not also act in gameplay.
        if (Input.MenuCancel.Pressed)
        {
            Input.MenuCancel.ConsumePress();
            if (InInventory)
            {
                InInventory = false;
                SelectedIndex = 0;
            }
            else
            {
                // MakeSpell runs before RemoveSelf. Scene is still set right afterwards because
                // Monocle applies entity removal at the end of the frame.
                SantasGifts25Module.Session.MakeSpell(Scene);
                RemoveSelf();
                Scene.Tracker.GetEntity<Player>().StateMachine.State = Player.StNormal;
            }
            Input.Dash.ConsumeBuffer();
            Input.Dash.ConsumePress();
            Input.Jump.ConsumeBuffer();
            Input.Jump.ConsumePress();
            Input.Grab.ConsumeBuffer();
            Input.Grab.ConsumePress();
            return;
        }
        if (InInventory)
        {
            if (Input.Jump)
            {
                Input.Jump.ConsumePress();
                // The new piece goes at the cursor converted to canvas coordinates and shifted 75
                // pixels up and left; for example, cursor (400,300) with Offset (-100,0) gives
                // (425,225).
                Session.AddSpellTrigger(InventoryTypes[InventoryOrder[SelectedIndex]](), cursor.Position - Offset - 75 * Vector2.One);
                InInventory = false;
                SelectedIndex = 0;
                return;
            }

            if (Input.MenuRight.Pressed)
            {
                SelectedIndex++;
            }
            if (Input.MenuLeft.Pressed)
            {
                SelectedIndex--;
            }

            // Wraps both ways: moving past the last entry gives 0 and moving below 0 gives the
            // last entry, so with five entries Right from index 4 goes to 0.
            if (SelectedIndex > InventoryTypes.Count - 1)
            {
                SelectedIndex = 0;
            }
            if (SelectedIndex < 0)
            {
                SelectedIndex = InventoryTypes.Count - 1;
            }
            return;
        }

        // The order of priority is opening the inventory, then scrolling with Grab held while
        // neither Jump nor Dash is pressed, then editing the selected piece.
        if (SantasGifts25Module.Settings.OpenSpellCreator.Pressed)
        {
            SantasGifts25Module.Settings.OpenSpellCreator.ConsumePress();
            InInventory = true;
        }
        else if (Input.Grab && !Input.Jump && !Input.DashPressed)
        {
            // Scrolls the canvas against the held direction by 8 pixels per frame, so holding
            // Right brings content from the right into view.
            if (Input.MenuRight) Offset.X -= 8;
            if (Input.MenuLeft) Offset.X += 8;
            if (Input.MenuUp) Offset.Y += 8;
            if (Input.MenuDown) Offset.Y -= 8;
        }
        else
        {
            // Nothing is under the cursor, or the piece has left the spell. The clamp is repeated
            // here because the early return skips the clamp at the end of Update.
            if (selected == null || !Session.SpellCreator.ContainsKey(selected))
            {
                selected = null;
                Offset = Vector2.Min(Offset, 32f * Vector2.One);
                Offset = Vector2.Max(Offset, -1000f * Vector2.One);
                return;
            }
            // Jump held edits the selected rectangle, resizing it with Grab and moving it
            // otherwise, by 8 pixels per held direction per frame. Rectangle is a struct, so the
            // edited copy must be written back.
            if (Input.Jump && Session.SpellCreatorPositions.Count != 0)
            {
                Rectangle rectangle = Session.SpellCreatorPositions[selected];
                if (Input.Grab)
                {
                    if (Input.MenuRight) rectangle.Width += 8;
                    if (Input.MenuLeft) rectangle.Width -= 8;
                    if (Input.MenuUp) rectangle.Height -= 8;
                    if (Input.MenuDown) rectangle.Height += 8;
                }
                else
                {
                    if (Input.MenuRight) rectangle.X += 8;
                    if (Input.MenuLeft) rectangle.X -= 8;
                    if (Input.MenuUp) rectangle.Y -= 8;
                    if (Input.MenuDown) rectangle.Y += 8;
                }
                // Keeps X in 32..2500, Y in 32..1500, width at least 100, and height at least
                // twice the width divided by the type-name length using integer division; width
                // 120 for onDash (6 letters) forces a height of at least 40.
                rectangle.X = Calc.Clamp(rectangle.X, 32, 2500);
                rectangle.Y = Calc.Clamp(rectangle.Y, 32, 1500);
                rectangle.Width = Math.Max(rectangle.Width, 100);
                rectangle.Height = Math.Max(rectangle.Height, rectangle.Width / selected.GetType().Name.Length * 2);
                Session.SpellCreatorPositions[selected] = rectangle;
            }
            else if (Input.DashPressed)
            {
                Input.Dash.ConsumePress();
                // A link takes two presses. The first, on an activator, stores it as attacher. The
                // second, on a different piece, adds that piece to the attacher's list or removes
                // it if already there, then clears attacher. A second press on the attacher itself
                // changes nothing.
                if (Input.Grab)
                {
                    if (attacher == null || !Session.SpellCreator.ContainsKey(attacher))
                    {
                        if (selected is ActivatorPlugin p)
                            attacher = selected;
                    }
                    else if (attacher != selected && !Session.SpellCreator[attacher].Contains(selected))
                    {
                        Session.SpellCreator[attacher].Add(selected);
                        attacher = null;
                    }
                    else if (Session.SpellCreator[attacher].Contains(selected))
                    {
                        Session.SpellCreator[attacher].Remove(selected);
                        attacher = null;
                    }
                }
                else
                {
                    // Without Grab, Dash deletes the piece through the session and clears the
                    // selection.
                    Session.RemoveSpellTrigger(selected);
                    selected = null;
                }
            }
        }
        // Clamps the scroll so it stops at -1000 and 32 on each axis.
        Offset = Vector2.Min(Offset, 32f * Vector2.One);
        Offset = Vector2.Max(Offset, -1000f * Vector2.One);
    }

    public override void Removed(Scene scene)
    {
        base.Removed(scene);

        SantasGifts25Module.Session.ShouldAddReferenceMenu = false;
    }

    public override void Render()
    {
        base.Render();
        // Layers from back to front: dim backdrop, grid, pieces with their links, cursor, a black
        // frame masking the canvas edges, button hints, and the inventory on top when open.
        RenderBG();
        RenderGrid(Offset);
        RenderTriggers();
        // The cursor component is created invisible, so base.Render skips it and it is drawn here
        // instead, above the pieces and under the frame.
        Components.First().Render();
        RenderFG();
        RenderBindings();
        if (InInventory)
            RenderInventory();
    }

    public void RenderBG()
    {
        Draw.Rect(0, 0, (Engine.Width + 8), (Engine.Height + 8), Color.Black * 0.9f);
    }

    public void RenderGrid(Vector2 offset)
    {
        // Lines are spaced 64 pixels apart, starting 32 pixels before the scroll offset, so the
        // grid moves with the canvas.
        float r = -32f * scale + offset.X;
        while (r < ViewWidth)
        {
            Draw.Line(new Vector2(r, 0), new Vector2(r, ViewHeight), Color.Gray * 0.5f, 2);
            r += 64f * scale;
        }
        float u = -32 * scale + offset.Y;
        while (u < ViewHeight)
        {
            Draw.Line(new Vector2(0, u), new Vector2(ViewWidth, u), Color.Gray * 0.5f, 2);
            u += 64f * scale;
        }
    }

    public void RenderTriggers()
    {
        foreach (TriggerPlugin p in Session.SpellCreatorPositions.Keys)
        {
            Rectangle t = Session.SpellCreatorPositions[p];
            // Links are drawn before the box, so the lines pass underneath the pieces; each label
            // is the dialog entry keyed by the plugin's type name.
            RenderNodes(p, t);
            Draw.Rect(t.X + Offset.X, t.Y + Offset.Y, t.Width, t.Height, Colors(p)[0] * 0.5f);
            RenderHollowRect(t, 8f, Offset, Colors(p)[1]);
            DrawText(t, t.Center.ToVector2() + Offset, Dialog.Get($"SSC2025_grog_SPELLS_{p.GetType().Name}"));
        }
    }

    public void RenderNodes(TriggerPlugin t, Rectangle rect)
    {
        foreach (TriggerPlugin p in Session.SpellCreator[t])
        {
            Rectangle _t = Session.SpellCreatorPositions[p];
            // Runs a line from this piece's center to each linked piece's center; every linked
            // piece needs an entry in SpellCreatorPositions for this lookup to succeed.
            Draw.Line(rect.Center.ToVector2() + Offset, _t.Center.ToVector2() + Offset, Colors(t)[0], 8);
        }
    }

    public void RenderHollowRect(Rectangle rect, float thickness, Vector2 offset, Color color)
    {
        // Four bands that do not overlap: the top band, left and right columns below it, and a
        // bottom band between the columns, so translucent colors are never painted twice.
        Draw.Rect(rect.Left + offset.X, rect.Top + offset.Y, rect.Width, thickness, color);
        Draw.Rect(rect.Left + offset.X, rect.Top + thickness + offset.Y, thickness, rect.Height - thickness, color);
        Draw.Rect(rect.Right - thickness + offset.X, rect.Top + thickness + offset.Y, thickness, rect.Height - thickness, color);
        Draw.Rect(rect.Left + thickness + offset.X, rect.Bottom - thickness + offset.Y, rect.Width - 2 * thickness, thickness, color);
    }

    public void RenderFG()
    {
        // Solid 128-pixel bands on every edge hide canvas content outside the working area, and
        // the white outline marks its inner edge.
        Draw.Rect(0, 0, ViewWidth, padding, Color.Black);
        Draw.Rect(0, 0, padding, ViewHeight, Color.Black);
        Draw.Rect(0, ViewHeight - padding, ViewWidth, padding + 10, Color.Black);
        Draw.Rect(ViewWidth - padding, 0, padding, ViewHeight, Color.Black);
        Draw.HollowRect(padding, padding, ViewWidth - 2 * padding, ViewHeight - 2 * padding, Color.White);

        ActiveFont.Font.DrawOutline(ActiveFont.FontSize.Size, "Spell Editor", new Vector2(ViewWidth / 2f, 42), Vector2.UnitX / 2, Vector2.One, Color.White, 1.0f, Color.Gray);
    }

    public void RenderBindings()
    {
        // Glyphs are drawn at half scale and restored to 1 at the end, so other draws of these
        // textures keep their normal size.
        grab.ScaleFix = dash.ScaleFix = jump.ScaleFix = open.ScaleFix = 0.5f;
        float X = 128;
        // Hints run left to right along the bottom band: each glyph is centered at X, X moves a
        // quarter of the glyph width to place the label, then advances by a font-size multiple
        // plus the padding. The Jump and Dash labels change while Grab is held, matching the
        // resize and link modes in Update.
        jump.DrawCentered(new Vector2(X, ViewHeight - padding + 64));
        X += jump.Width / 4;
        if (!Input.Grab)
        {
            ActiveFont.Font.DrawOutline(ActiveFont.FontSize.Size / 2, "Move Trigger", new Vector2(X, ViewHeight - padding + 64),
            Vector2.UnitY, Vector2.One, Color.White, 1, Color.Gray);
        }
        else
        {
            ActiveFont.Font.DrawOutline(ActiveFont.FontSize.Size / 2, "Scale Trigger", new Vector2(X, ViewHeight - padding + 64),
            Vector2.UnitY, Vector2.One, Color.White, 1, Color.Gray);
        }


        X += ActiveFont.FontSize.Size * 3f + padding;
        dash.DrawCentered(new Vector2(X, ViewHeight - padding + 64));
        X += dash.Width / 4;
        if (!Input.Grab)
        {
            ActiveFont.Font.DrawOutline(ActiveFont.FontSize.Size / 2, "Delete Trigger", new Vector2(X, ViewHeight - padding + 64),
            Vector2.UnitY, Vector2.One, Color.White, 1, Color.Gray);
        }
        else
        {
            ActiveFont.Font.DrawOutline(ActiveFont.FontSize.Size / 2, "Connect/Disconnect Triggers", new Vector2(X, ViewHeight - padding + 64),
            Vector2.UnitY, Vector2.One, Color.White, 1, Color.Gray);
        }

        X += ActiveFont.FontSize.Size * 6f + padding;
        open.DrawCentered(new Vector2(X, ViewHeight - padding + 64));
        X += dash.Width / 4;
        ActiveFont.Font.DrawOutline(ActiveFont.FontSize.Size / 2, "Open Inventory", new Vector2(X, ViewHeight - padding + 64),
        Vector2.UnitY, Vector2.One, Color.White, 1, Color.Gray);

        X += ActiveFont.FontSize.Size * 3f + padding;
        grab.DrawCentered(new Vector2(X, ViewHeight - padding + 64));
        X += grab.Width / 4;
        ActiveFont.Font.DrawOutline(ActiveFont.FontSize.Size / 2, "More Options", new Vector2(X, ViewHeight - padding + 64),
        Vector2.UnitY, Vector2.One, Color.White, 1, Color.Gray);

        grab.ScaleFix = dash.ScaleFix = jump.ScaleFix = open.ScaleFix = 1f;
    }

    void RenderInventory()
    {
        // Cells are 150-pixel squares, and each step advances 75 + 128 = 203 pixels, wrapping once
        // X passes the right padding; with a 1921-wide view, nine cells fit per row (X from 128 to
        // 1752).
        const int size = 150;
        RenderBG();
        Vector2 pos = new(padding, padding);
        int i = 0;
        foreach (Type p in InventoryTypes.Keys)
        {
            Rectangle t = new((int)pos.X, (int)pos.Y, size, size);
            Draw.Rect(t, Colors(p)[0] * 0.5f);
            RenderHollowRect(t, 8f, Vector2.Zero, Colors(p)[1]);
            DrawText(t, t.Center.ToVector2(), Dialog.Get($"SSC2025_grog_SPELLS_{p.Name}"));

            // The loop count matches SelectedIndex because InventoryTypes and InventoryOrder were
            // filled in the same loop and entries are only ever added.
            if (i == SelectedIndex)
                Draw.Rect(t, Color.White * 0.25f);

            pos.X += t.Width / 2 + padding;
            if (pos.X > ViewWidth - padding)
            {
                pos.X = padding;
                pos.Y += t.Height / 2 + padding;
            }
            i++;
        }

        ActiveFont.Font.DrawOutline(ActiveFont.FontSize.Size, "Inventory", new Vector2(ViewWidth / 2f, 42), Vector2.UnitX / 2, Vector2.One, Color.White, 1.0f, Color.Gray);
    }

    void DrawText(Rectangle t, Vector2 position, string text, bool inRecursion = false)
    {
        // The size is the smaller of twice the box width per character and a quarter of the width,
        // using integer division; a 200-wide box with a 12-letter label gives min(32, 50) = 32.
        ActiveFont.Font.DrawOutline(Math.Min(t.Width / text.Length * 2, t.Width / 4), text, position,
            new Vector2(0.5f, 0.5f), Vector2.One, Color.White, 1.0f, Color.Gray);
    }

    internal class SelectedOutline : Component
    {
        private SpellEditorUI UI;
        private float t;

        public Vector2 Position;
        private Color color;

        /// <summary>
        /// The component is active but not visible, and the cursor starts at the view center.
        /// </summary>
        public SelectedOutline(SpellEditorUI ui) : base(true, false)
        {
            UI = ui;
            Position = new Vector2(UI.ViewWidth / 2, UI.ViewHeight / 2);
        }

        public override void Update()
        {
            base.Update();
            // The selection is cleared each frame and set again by a 1-pixel hit test at the
            // cursor in canvas coordinates; where pieces overlap, the last one enumerated wins.
            UI.selected = null;
            color = Color.FloralWhite;
            // t cycles from 0 to 1 every two seconds and drives both the ring pulse and the
            // highlight fade.
            t += Engine.DeltaTime / 2;
            if (t > 1) t = 0;

            // The cursor moves 8 pixels per frame on each axis, matching Update's move step so a
            // piece being dragged stays under it; Grab or an open inventory freezes the cursor.
            Position += new Vector2(Input.MenuRight ? 1 : Input.MenuLeft ? -1 : 0, Input.MenuDown ? 1 : Input.MenuUp ? -1 : 0) * (Input.Grab || UI.InInventory ? 0 : 8);

            foreach (TriggerPlugin p in Session.SpellCreatorPositions.Keys)
            {
                if (Session.SpellCreatorPositions[p].Intersects(new Rectangle((int)(Position.X - UI.Offset.X), (int)(Position.Y - UI.Offset.Y), 1, 1)))
                {
                    UI.selected = p;
                    color = Color.White;
                }
            }
        }

        public override void Render()
        {
            base.Render();
            // The ring radius pulses between 12 and 20 pixels.
            Draw.Circle(Position, 16 + (int)(4 * Math.Sin(t * Math.PI * 2)), Color.White * 2, 4f, 160);

            // Both guards skip the highlight when nothing is selected or the selection has no
            // rectangle, which avoids a missing-key lookup.
            if (UI.selected != null && !Session.SpellCreatorPositions.ContainsKey(UI.selected))
                return;

            if (Session.SpellCreatorPositions.Count == 0 || UI.selected == null)
                return;

            Rectangle r = Session.SpellCreatorPositions[UI.selected];
            r.X += (int)UI.Offset.X;
            r.Y += (int)UI.Offset.Y;

            // The alpha is (sin(2πt)·0.5)², which ranges from 0 to 0.25 and peaks twice per cycle.
            Draw.Rect(r, Color.White * (float)Math.Pow(Math.Sin(t * Math.PI * 2) * 0.5, 2));
        }
    }
}
