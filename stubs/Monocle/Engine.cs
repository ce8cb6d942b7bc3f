// Stand-in for Monocle's Engine: time step and scene switching for a host that runs Update only (no renderer).
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Monocle;

public class Engine {
    public static Engine Instance { get; } = new Engine();
    public static GraphicsDeviceManager Graphics => null;
    public static int Width { get; } = 320;
    public static int Height { get; } = 180;
    public static int ViewWidth { get; } = 1920;
    public static int ViewHeight { get; } = 1080;
    public static float DeltaTime { get; set; }
    public static float RawDeltaTime { get; private set; }
    public static float TimeRate = 1f;
    public static float TimeRateB = 1f;
    public static float FreezeTimer;
    public static ulong FrameCounter { get; private set; }
    /// <summary>The matrix from the 1920x1080 view to the screen: the host's screen is the view.</summary>
    public static Matrix ScreenMatrix = Matrix.Identity;
    public static Viewport Viewport = new(0, 0, ViewWidth, ViewHeight);
    /// <summary>A headless window: it keeps its title; it has no handle.</summary>
    public GameWindow Window { get; } = new HeadlessWindow();
    /// <summary>No GPU: always null.</summary>
    public GraphicsDevice GraphicsDevice => null;
    /// <summary>Whether the game window has the focus: a headless host has no window, so never.</summary>
    public bool IsActive => false;
    public static Color ClearColor = Color.Black;
    public static Pooler Pooler { get; } = new();
    public static Commands Commands { get; } = new();

    private static Scene scene, nextScene;

    public static Scene Scene {
        get => scene;
        set => nextScene = value;
    }

    /// <summary>Runs one frame of the current scene at 60 frames a second, then switches scene if one was set.</summary>
    public static void Step() {
        RawDeltaTime = 1f / 60f;
        DeltaTime = RawDeltaTime * TimeRate * TimeRateB;
        FrameCounter++;
        MInput.Update();
        if (FreezeTimer > 0f) FreezeTimer = Math.Max(FreezeTimer - RawDeltaTime, 0f);
        else if (scene != null) {
            scene.BeforeUpdate();
            scene.Update();
            scene.AfterUpdate();
        }
        SwitchScene();
    }

    /// <summary>Ends the old scene and begins the one that was set.</summary>
    public static void SwitchScene() {
        if (nextScene == scene) return;
        Scene last = scene;
        scene?.End();
        scene = nextScene;
        scene?.Begin();
        Instance.OnSceneTransition(last, scene);
    }

    protected virtual void OnSceneTransition(Scene from, Scene to) {
        GC.Collect();
        TimeRate = 1f;
    }
}

/// <summary>The window of a host without a screen.</summary>
public class HeadlessWindow : GameWindow {
    public override bool AllowUserResizing { get; set; }
    public override Point Position { get; set; }
    public override Rectangle ClientBounds => new(0, 0, Engine.ViewWidth, Engine.ViewHeight);
    public override DisplayOrientation CurrentOrientation => DisplayOrientation.LandscapeLeft;
    public override IntPtr Handle => IntPtr.Zero;
    public override string ScreenDeviceName => "headless";
    public override void BeginScreenDeviceChange(bool willBeFullScreen) { }
    public override void EndScreenDeviceChange(string screenDeviceName, int clientWidth, int clientHeight) { }
    protected override void SetSupportedOrientations(DisplayOrientation orientations) { }
    protected override void SetTitle(string title) { }
}

/// <summary>Keeps reusable entities of pooled types.</summary>
public class Pooler {
    private readonly System.Collections.Generic.Dictionary<Type, System.Collections.Generic.Queue<Entity>> pools = new();

    public T Create<T>() where T : Entity, new() {
        if (pools.TryGetValue(typeof(T), out var queue) && queue.Count > 0) return (T)queue.Dequeue();
        return new T();
    }

    internal void EntityRemoved(Entity entity) {
        if (!pools.TryGetValue(entity.GetType(), out var queue)) pools[entity.GetType()] = queue = new();
        queue.Enqueue(entity);
    }
}

[AttributeUsage(AttributeTargets.Class)]
public class Pooled : Attribute { }

/// <summary>The camera: a position and zoom over the 320x180 view.</summary>
public class Camera {
    public Vector2 Position;
    public Vector2 Origin;
    public float Angle;
    public Vector2 Zoom = Vector2.One;
    public Viewport Viewport;

    public Camera() : this(Engine.Width, Engine.Height) { }
    public Camera(int width, int height) => Viewport = new Viewport(0, 0, width, height);

    public float X { get => Position.X; set => Position.X = value; }
    public float Y { get => Position.Y; set => Position.Y = value; }
    public float Left { get => Position.X; set => Position.X = value; }
    public float Top { get => Position.Y; set => Position.Y = value; }
    public float Right { get => Position.X + Viewport.Width; set => Position.X = value - Viewport.Width; }
    public float Bottom { get => Position.Y + Viewport.Height; set => Position.Y = value - Viewport.Height; }
    public Matrix Matrix => Matrix.CreateTranslation(-Position.X, -Position.Y, 0f) * Matrix.CreateScale(Zoom.X, Zoom.Y, 1f);
    public Matrix Inverse => Matrix.Invert(Matrix);
    public Vector2 ScreenToCamera(Vector2 position) => Vector2.Transform(position, Inverse);
    public Vector2 CameraToScreen(Vector2 position) => Vector2.Transform(position, Matrix);
    public void Approach(Vector2 position, float ease) => Position += (position - Position) * ease;
    public void CenterOrigin() => Origin = new Vector2(Viewport.Width / 2f, Viewport.Height / 2f);
    public void UpdateMatrices() { }
}
