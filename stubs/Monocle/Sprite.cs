// Stand-in for Monocle's GraphicsComponent, Image and Sprite: blank frames that really animate (frames advance by delay).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Monocle;

/// <summary>A component drawn at the entity's position plus its own; drawing is a no-op (no GPU).</summary>
public abstract class GraphicsComponent : Component {
    public Vector2 Position;
    public Vector2 Origin;
    public Vector2 Scale = Vector2.One;
    public float Rotation;
    public Color Color = Color.White;
    public SpriteEffects Effects = SpriteEffects.None;

    protected GraphicsComponent(bool active) : base(active, true) { }

    public float X { get => Position.X; set => Position.X = value; }
    public float Y { get => Position.Y; set => Position.Y = value; }

    public bool FlipX {
        get => (Effects & SpriteEffects.FlipHorizontally) != 0;
        set => Effects = value ? Effects | SpriteEffects.FlipHorizontally : Effects & ~SpriteEffects.FlipHorizontally;
    }

    public bool FlipY {
        get => (Effects & SpriteEffects.FlipVertically) != 0;
        set => Effects = value ? Effects | SpriteEffects.FlipVertically : Effects & ~SpriteEffects.FlipVertically;
    }

    public Vector2 RenderPosition {
        get => (Entity?.Position ?? Vector2.Zero) + Position;
        set => Position = value - (Entity?.Position ?? Vector2.Zero);
    }

}

/// <summary>A still texture.</summary>
public class Image : GraphicsComponent {
    public MTexture Texture;

    public Image(MTexture texture) : base(false) => Texture = texture;
    public Image(MTexture texture, bool active) : base(active) => Texture = texture;

    public float Width => Texture?.Width ?? 0;
    public float Height => Texture?.Height ?? 0;

    public override void Render() { }

    public Image SetOrigin(float x, float y) { Origin = new Vector2(x, y); return this; }
    public Image CenterOrigin() { Origin = new Vector2((float)Math.Floor(Width / 2f), (float)Math.Floor(Height / 2f)); return this; }
    public Image SetColor(Color color) { Color = color; return this; }
}

/// <summary>
/// Named animations of frames. Play starts one; each update the frame advances after Delay seconds (scaled by Rate).
/// Past the last frame, OnLastFrame fires; then the animation goes to its Goto (a loop when it names itself) or
/// stops: Animating turns false, CurrentAnimationID turns "" and OnFinish fires. An animation of delay 0 is still. OnFrameChange fires on every frame shown, OnChange on Play.
/// </summary>
public class Sprite : Image {
    public class Animation {
        public float Delay;
        public MTexture[] Frames = Array.Empty<MTexture>();
        public Chooser<string> Goto;
    }

    public float Rate = 1f;
    public Action<string> OnFinish;
    public Action<string> OnFrameChange;
    public Action<string> OnLastFrame;
    public Action<string, string> OnChange;
    public Dictionary<string, Animation> animations = new(StringComparer.Ordinal);
    public Animation currentAnimation;
    public float animationTimer;
    public Atlas atlas;
    public string Path;

    public Sprite(Atlas atlas, string path) : base(null, true) {
        this.atlas = atlas;
        Path = path ?? "";
    }

    public Dictionary<string, Animation> Animations => animations;
    public bool Animating { get; private set; }
    public string CurrentAnimationID { get; private set; } = "";
    public int CurrentAnimationFrame { get; private set; }
    public int CurrentAnimationTotalFrames => currentAnimation?.Frames.Length ?? 0;

    private MTexture[] GetFrames(string path, int[] frames = null) {
        List<MTexture> all = (atlas ?? new Atlas()).GetAtlasSubtextures(Path + path);
        if (all.Count == 0) all = new List<MTexture> { (atlas ?? new Atlas())[Path + path] };
        if (frames == null || frames.Length == 0) return all.ToArray();
        return frames.Select(i => all[Math.Clamp(i, 0, all.Count - 1)]).ToArray();
    }

    public void Add(string id, string path) => animations[id] = new Animation { Frames = GetFrames(path) };
    public void Add(string id, string path, float delay) => animations[id] = new Animation { Delay = delay, Frames = GetFrames(path) };
    public void Add(string id, string path, float delay, params int[] frames) =>
        animations[id] = new Animation { Delay = delay, Frames = GetFrames(path, frames) };
    public void Add(string id, string path, float delay, string into) =>
        animations[id] = new Animation { Delay = delay, Frames = GetFrames(path), Goto = Chooser<string>.FromString(into) };
    public void Add(string id, string path, float delay, string into, params int[] frames) =>
        animations[id] = new Animation { Delay = delay, Frames = GetFrames(path, frames), Goto = Chooser<string>.FromString(into) };
    public void Add(string id, string path, float delay, Chooser<string> into) =>
        animations[id] = new Animation { Delay = delay, Frames = GetFrames(path), Goto = into };
    public void AddLoop(string id, string path, float delay) =>
        animations[id] = new Animation { Delay = delay, Frames = GetFrames(path), Goto = new Chooser<string>(id, 1f) };
    public void AddLoop(string id, string path, float delay, params int[] frames) =>
        animations[id] = new Animation { Delay = delay, Frames = GetFrames(path, frames), Goto = new Chooser<string>(id, 1f) };

    public bool Has(string id) => id != null && animations.ContainsKey(id);

    /// <summary>Starts an animation (a blank one-frame loop is made for an id that has none).</summary>
    public void Play(string id, bool restart = false, bool randomizeFrame = false) {
        if (CurrentAnimationID == id && !restart) return;
        // Monocle's Sprite looks the id up among its animations and fails when there is none. This
        // stub adds a blank, still loop instead.
        if (!animations.ContainsKey(id)) AddLoop(id, id, 0f);
        string last = CurrentAnimationID;
        CurrentAnimationID = id;
        currentAnimation = animations[id];
        Animating = currentAnimation.Delay > 0f;
        animationTimer = 0f;
        if (randomizeFrame) {
            animationTimer = Calc.Random.NextFloat(currentAnimation.Delay);
            CurrentAnimationFrame = Calc.Random.Next(Math.Max(1, currentAnimation.Frames.Length));
        } else CurrentAnimationFrame = 0;
        OnChange?.Invoke(last, id);
        SetFrame(CurrentAnimationFrame);
    }

    /// <summary>Plays an animation and waits until it is no longer playing.</summary>
    public IEnumerator PlayRoutine(string id, bool restart = false) {
        Play(id, restart);
        while (Animating && CurrentAnimationID == id) yield return null;
    }

    public void SetAnimationFrame(int frame) {
        animationTimer = 0f;
        CurrentAnimationFrame = frame;
        SetFrame(frame);
    }

    public void Stop() {
        Animating = false;
        currentAnimation = null;
        CurrentAnimationID = "";
    }

    private void SetFrame(int frame) {
        if (currentAnimation == null || currentAnimation.Frames.Length == 0) return;
        Texture = currentAnimation.Frames[Math.Clamp(frame, 0, currentAnimation.Frames.Length - 1)];
        OnFrameChange?.Invoke(CurrentAnimationID);
    }

    public override void Update() {
        if (!Animating || currentAnimation == null || currentAnimation.Delay <= 0f) return;
        animationTimer += Engine.DeltaTime * Rate;
        // The loop can advance several frames in one update when the timer holds more than one
        // delay, while Monocle's Sprite advances at most one frame per update.
        while (Animating && currentAnimation != null && Math.Abs(animationTimer) >= currentAnimation.Delay) {
            int step = Math.Sign(animationTimer);
            animationTimer -= step * currentAnimation.Delay;
            int next = CurrentAnimationFrame + step;
            if (next >= 0 && next < currentAnimation.Frames.Length) {
                CurrentAnimationFrame = next;
                SetFrame(next);
                continue;
            }
            string id = CurrentAnimationID;
            OnLastFrame?.Invoke(id);
            if (CurrentAnimationID != id) return;
            string into = currentAnimation.Goto?.Choose();
            if (into == id) {
                CurrentAnimationFrame = step > 0 ? 0 : currentAnimation.Frames.Length - 1;
                SetFrame(CurrentAnimationFrame);
            } else if (into != null) {
                // Going on to another animation restarts it through Play, so the leftover timer is
                // dropped and the frame is always the first, even when playing backwards. Monocle
                // keeps the timer and starts a backward animation at its last frame.
                Play(into, true);
            } else {
                Animating = false;
                animationTimer = 0f;
                CurrentAnimationID = "";
                currentAnimation = null;
                OnFinish?.Invoke(id);
            }
        }
    }
}
