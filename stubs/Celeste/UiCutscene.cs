// Stand-in for the game's CutsceneEntity, screen wipes (ScreenWipe, FadeWipe, AngledWipe) and LevelExit.
using System;
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste;

/// <summary>
/// A scripted scene: added to a Level it puts the level in cutscene and runs OnBegin; EndCutscene runs OnEnd and
/// removes it; a skip (the level's or its own) ends it the same way with WasSkipped set.
/// </summary>
public abstract class CutsceneEntity : Entity {
    public bool WasSkipped;
    public bool RemoveOnSkipped = true;
    public bool CameraLock;
    public bool EndingChapterAfter;
    public bool Running { get; private set; }
    public Level Level;

    protected CutsceneEntity(bool cameraLock = true, bool endingChapterAfter = false) {
        CameraLock = cameraLock;
        EndingChapterAfter = endingChapterAfter;
    }

    public override void Added(Scene scene) {
        base.Added(scene);
        Level = scene as Level;
        Start();
    }

    public void Start() {
        Running = true;
        Level?.StartCutscene(SkipCutscene, true, EndingChapterAfter);
        OnBegin(Level);
    }

    public abstract void OnBegin(Level level);
    public abstract void OnEnd(Level level);

    public void SkipCutscene(Level level) {
        if (!Running) return;
        WasSkipped = true;
        EndCutscene(level, RemoveOnSkipped);
    }

    public void EndCutscene(Level level, bool removeSelf = true) {
        if (!Running) return;
        Running = false;
        OnEnd(level);
        level?.EndCutscene();
        if (removeSelf) RemoveSelf();
    }

    /// <summary>Moves the level's camera to the target over the duration.</summary>
    public IEnumerator CameraTo(Vector2 target, float duration, Ease.Easer ease = null, float delay = 0f) {
        ease ??= Ease.CubeInOut;
        if (delay > 0f) yield return delay;
        Vector2 from = Level.Camera.Position;
        for (float p = 0f; p < 1f; p += Engine.DeltaTime / duration) {
            Level.Camera.Position = from + (target - from) * ease(p);
            yield return null;
        }
        Level.Camera.Position = target;
    }
}

/// <summary>A full-screen transition: Percent runs 0 to 1 over Duration, then OnComplete runs and the wipe leaves.</summary>
public abstract class ScreenWipe : Entity {
    public static float WipeDuration = 0.5f;
    public bool WipeIn;
    public float Percent;
    public float Duration = WipeDuration;
    public Action OnComplete;
    public bool Completed { get; private set; }

    protected ScreenWipe(Scene scene, bool wipeIn, Action onComplete = null) {
        WipeIn = wipeIn;
        OnComplete = onComplete;
        Tag = Tags.Global | Tags.HUD | Tags.PauseUpdate | Tags.FrozenUpdate | Tags.TransitionUpdate;
        if (scene is Level level) level.Wipe = this;
        scene.Add(this);
    }

    public override void Update() {
        base.Update();
        if (Completed) return;
        Percent = Calc.Approach(Percent, 1f, Engine.RawDeltaTime / Duration);
        if (Percent < 1f) return;
        Completed = true;
        OnComplete?.Invoke();
        RemoveSelf();
    }
}

public class FadeWipe : ScreenWipe {
    public FadeWipe(Scene scene, bool wipeIn, Action onComplete = null) : base(scene, wipeIn, onComplete) { }
}

public class AngledWipe : ScreenWipe {
    public AngledWipe(Scene scene, bool wipeIn, Action onComplete = null) : base(scene, wipeIn, onComplete) { }
}

/// <summary>The scene that follows leaving a level: it keeps how the level was left and its session.</summary>
public class LevelExit : Scene {
    public enum Mode { SaveAndQuit, GiveUp, Restart, GoldenBerryRestart, Completed, CompletedInterlude }

    public Mode mode;
    public Session Session;

    public LevelExit(Mode mode, Session session) {
        this.mode = mode;
        Session = session;
    }
}
