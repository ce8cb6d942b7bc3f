// Stand-in for the game's Textbox, MiniTextbox and BirdTutorialGui: text shown on the HUD, typed but never drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste;

/// <summary>
/// A dialog box: types its line one character a frame (lastChar is the last one typed), then runs the event
/// callbacks it was handed, in order, and closes. Say is the routine a cutscene yields on.
/// </summary>
[Tracked]
public class Textbox : Entity {
    public readonly string DialogID;
    public readonly string Text;
    public readonly Func<IEnumerator>[] Events;
    public char lastChar;
    public int Index;
    public bool Opened = true;

    public Textbox(string dialog, params Func<IEnumerator>[] events) {
        Tag = Tags.HUD;
        DialogID = dialog;
        Text = Dialog.Clean(dialog);
        Events = events ?? Array.Empty<Func<IEnumerator>>();
        Add(new Coroutine(RunRoutine()));
    }

    public static IEnumerator Say(string dialog, params Func<IEnumerator>[] events) {
        Textbox textbox = new(dialog, events);
        Engine.Scene.Add(textbox);
        while (textbox.Opened) yield return null;
    }

    private IEnumerator RunRoutine() {
        for (Index = 0; Index < Text.Length; Index++) {
            lastChar = Text[Index];
            yield return null;
        }
        foreach (Func<IEnumerator> e in Events)
            if (e != null) yield return e();
        Opened = false;
        RemoveSelf();
    }

    public override void Update() => On.Celeste.Textbox.UpdateHooks.Invoke(this);
    public void orig_Update() => base.Update();
}

/// <summary>A short line in the corner: replaces any other one, types, stays three seconds and leaves.</summary>
public class MiniTextbox : Entity {
    public readonly string Text;
    public int Index;

    public MiniTextbox(string dialogId) {
        Tag = Tags.HUD | Tags.TransitionUpdate;
        Text = Dialog.Clean(dialogId);
        Add(new Coroutine(Routine()));
    }

    public override void Added(Scene scene) {
        foreach (MiniTextbox other in scene.Entities.OfType<MiniTextbox>().ToList())
            if (other != this) other.RemoveSelf();
        base.Added(scene);
    }

    private IEnumerator Routine() {
        for (Index = 0; Index < Text.Length; Index++) yield return null;
        yield return 3f;
        RemoveSelf();
    }
}

/// <summary>A tutorial bubble by an entity: its info and controls; Scale follows Open.</summary>
public class BirdTutorialGui : Entity {
    public Entity Entity;
    public object Info;
    public List<object> Controls;
    public bool Open;
    public float Scale;

    public BirdTutorialGui(Entity entity, Vector2 position, object info, params object[] controls) {
        AddTag(Tags.HUD);
        Entity = entity;
        Position = position;
        Info = info;
        Controls = controls.ToList();
    }

    public override void Update() {
        Scale = Calc.Approach(Scale, Open ? 1f : 0f, Engine.RawDeltaTime * 8f);
        base.Update();
    }
}
