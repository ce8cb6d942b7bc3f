// Stand-in for the game's TextMenu and its items (Button, Header, SubHeader, Option, OnOff, Slider) and MenuOptions.
using System;
using System.Collections.Generic;
using FMOD.Studio;
using Monocle;

namespace Celeste;

/// <summary>
/// A vertical menu on the HUD: keeps its items, moves Selection over the selectable ones with Input.MenuUp/Down,
/// hands MenuLeft/Right/Confirm to the current item, and calls OnCancel/OnESC/OnPause on those buttons.
/// </summary>
public class TextMenu : Entity {
    public List<Item> Items = new();
    public int Selection = -1;
    public bool Focused = true;
    public Action OnESC;
    public Action OnCancel;
    public Action OnPause;

    public TextMenu() {
        Tag = Tags.PauseUpdate | Tags.HUD;
    }

    public Item Current => Selection >= 0 && Selection < Items.Count ? Items[Selection] : null;

    public TextMenu Add(Item item) {
        Items.Add(item);
        item.Container = this;
        if (Selection < 0 && item.Hoverable) Selection = Items.Count - 1;
        return this;
    }

    public TextMenu Insert(int index, Item item) {
        Items.Insert(index, item);
        item.Container = this;
        if (Selection >= index) Selection++;
        else if (Selection < 0 && item.Hoverable) Selection = index;
        return this;
    }

    public void Remove(Item item) {
        int index = Items.IndexOf(item);
        if (index < 0) return;
        Items.RemoveAt(index);
        item.Container = null;
        if (Selection > index) Selection--;
        else if (Selection == index) {
            Selection = Items.FindIndex(index, i => i.Hoverable);
            if (Selection < 0) Selection = Items.FindLastIndex(i => i.Hoverable);
        }
    }

    public int IndexOf(Item item) => Items.IndexOf(item);

    /// <summary>Moves to the next selectable item in the direction, staying put when there is none.</summary>
    public void MoveSelection(int direction) {
        for (int i = Selection + direction; i >= 0 && i < Items.Count; i += direction) {
            if (!Items[i].Hoverable) continue;
            Selection = i;
            return;
        }
    }

    public override void Update() {
        base.Update();
        if (Focused) {
            if (Input.MenuDown.Pressed) MoveSelection(1);
            else if (Input.MenuUp.Pressed) MoveSelection(-1);
            Item current = Current;
            if (current != null && current.Hoverable) {
                if (Input.MenuLeft.Pressed) current.LeftPressed();
                if (Input.MenuRight.Pressed) current.RightPressed();
                if (Input.MenuConfirm.Pressed) current.ConfirmPressed();
            }
            if (Input.MenuCancel.Pressed && OnCancel != null) OnCancel();
            else if (Input.ESC.Pressed && OnESC != null) OnESC();
            else if (Input.Pause.Pressed && OnPause != null) OnPause();
        }
    }

    /// <summary>
    /// This draws nothing, unlike the game's TextMenu, which renders its items on the HUD.
    /// </summary>
    public override void Render() { }

    /// <summary>One line of the menu.</summary>
    public abstract class Item {
        public TextMenu Container;
        public bool Selectable;
        public bool Visible = true;
        public bool Disabled;
        public Action OnPressed;

        public bool Hoverable => Selectable && Visible && !Disabled;

        public Item Pressed(Action onPressed) { OnPressed = onPressed; return this; }

        public virtual void ConfirmPressed() => OnPressed?.Invoke();
        public virtual void LeftPressed() { }
        public virtual void RightPressed() { }
    }

    public class Header : Item {
        public string Title;
        public Header(string title) => Title = title;
    }

    public class SubHeader : Item {
        public string Title;
        public bool TopPadding;
        public SubHeader(string title, bool topPadding = true) {
            Title = title;
            TopPadding = topPadding;
        }
    }

    public class Button : Item {
        public string Label;

        public Button(string label) {
            Label = label;
            Selectable = true;
        }

        public override void ConfirmPressed() {
            Audio.Play("event:/ui/main/button_select");
            base.ConfirmPressed();
        }
    }

    /// <summary>A choice among labelled values: left/right step through them, OnValueChange hears the new value.</summary>
    public class Option<T> : Item {
        public string Label;
        public int Index;
        public List<Tuple<string, T>> Values = new();
        public Action<T> OnValueChange;

        public Option(string label) {
            Label = label;
            Selectable = true;
        }

        public T Value => Values.Count == 0 ? default : Values[Index].Item2;

        public Option<T> Add(string label, T value, bool selected = false) {
            Values.Add(new Tuple<string, T>(label, value));
            if (selected) Index = Values.Count - 1;
            return this;
        }

        public override void LeftPressed() => Step(-1);
        public override void RightPressed() => Step(1);

        public override void ConfirmPressed() {
            if (Values.Count == 2) Step(Index == 0 ? 1 : -1);
            else base.ConfirmPressed();
        }

        private void Step(int by) {
            int to = Math.Clamp(Index + by, 0, Values.Count - 1);
            if (to == Index) return;
            Index = to;
            OnValueChange?.Invoke(Value);
        }
    }

    public class OnOff : Option<bool> {
        public OnOff(string label, bool on) : base(label) {
            Add(Dialog.Clean("options_off"), false, !on);
            Add(Dialog.Clean("options_on"), true, on);
        }
    }

    public class Slider : Option<int> {
        public Slider(string label, Func<int, string> values, int min, int max, int value = -1) : base(label) {
            for (int i = min; i <= max; i++) Add(values(i), i, i == value);
        }
    }
}

/// <summary>The game's options menu: controls, video and audio settings as menu items.</summary>
public static class MenuOptions {
    /// <summary>
    /// Both arguments are ignored here, and the items carry fixed values (fullscreen off, vsync on,
    /// both volumes at 10) with no handlers, so changing them applies nothing. The game's options
    /// menu reads its values from the player's settings and writes changes back to them.
    /// </summary>
    public static TextMenu Create(bool inGame = false, EventInstance snapshot = null) {
        TextMenu menu = new();
        menu.Add(new TextMenu.Header(Dialog.Clean("options_title")));
        menu.Add(new TextMenu.SubHeader(Dialog.Clean("options_controls")));
        menu.Add(new TextMenu.Button(Dialog.Clean("options_keyconfig")));
        menu.Add(new TextMenu.Button(Dialog.Clean("options_btnconfig")));
        menu.Add(new TextMenu.SubHeader(Dialog.Clean("options_video")));
        menu.Add(new TextMenu.OnOff(Dialog.Clean("options_fullscreen"), false));
        menu.Add(new TextMenu.OnOff(Dialog.Clean("options_vsync"), true));
        menu.Add(new TextMenu.Slider(Dialog.Clean("options_music"), i => i.ToString(), 0, 10, 10));
        menu.Add(new TextMenu.Slider(Dialog.Clean("options_sounds"), i => i.ToString(), 0, 10, 10));
        menu.Add(new TextMenu.SubHeader(Dialog.Clean("options_language")));
        menu.Add(new TextMenu.Button(Dialog.Clean(Dialog.Language.Label)));
        return menu;
    }
}
