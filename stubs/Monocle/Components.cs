// Stand-in for Monocle's Coroutine, Alarm, Tween, Ease and StateMachine components.
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Monocle;

/// <summary>
/// Steps an IEnumerator once a frame: null waits a frame, a float waits that many seconds, an IEnumerator runs nested,
/// a SwapImmediately ends the current one and runs its inner one in its place, starting in the same frame.
/// </summary>
public class Coroutine : Component {
    public bool RemoveOnComplete = true;
    public bool UseRawDeltaTime;
    public bool Finished { get; private set; }
    private readonly Stack<IEnumerator> enumerators = new();
    private float waitTimer;
    private bool ended;

    public Coroutine(IEnumerator functionCall, bool removeOnComplete = true) : base(true, false) {
        enumerators.Push(functionCall);
        RemoveOnComplete = removeOnComplete;
    }

    public Coroutine(bool removeOnComplete = true) : base(false, false) {
        RemoveOnComplete = removeOnComplete;
        Finished = true;
    }

    public override void Update() {
        ended = false;
        if (waitTimer > 0f) {
            waitTimer -= UseRawDeltaTime ? Engine.RawDeltaTime : Engine.DeltaTime;
            return;
        }
        if (enumerators.Count == 0) return;
        IEnumerator now = enumerators.Peek();
        if (now.MoveNext() && !ended) {
            switch (now.Current) {
                case int i: waitTimer = i; break;
                case float f: waitTimer = f; break;
                case IEnumerator inner: enumerators.Push(inner); break;
                case SwapImmediately swap:
                    enumerators.Pop();
                    enumerators.Push(swap.Inner);
                    Update();
                    break;
            }
        } else if (!ended) {
            enumerators.Pop();
            if (enumerators.Count == 0) {
                Finished = true;
                Active = false;
                if (RemoveOnComplete) RemoveSelf();
            }
        }
    }

    public void Cancel() => On.Monocle.Coroutine.CancelHooks.Invoke(this);
    public void orig_Cancel() {
        Active = false;
        Finished = true;
        waitTimer = 0f;
        enumerators.Clear();
        ended = true;
    }

    public void Replace(IEnumerator functionCall) {
        Active = true;
        Finished = false;
        waitTimer = 0f;
        enumerators.Clear();
        enumerators.Push(functionCall);
        ended = true;
    }

    public IEnumerator Current => enumerators.Count > 0 ? enumerators.Peek() : null;
}

/// <summary>Yielded from a coroutine: swap the running routine for this one at once.</summary>
public class SwapImmediately {
    public IEnumerator Inner;
    public SwapImmediately(IEnumerator inner) => Inner = inner;
}

public class Alarm : Component {
    public enum AlarmMode { Persist, Oneshot, Looping }
    public Action OnComplete;
    public AlarmMode Mode { get; private set; }
    public float Duration { get; private set; }
    public float TimeLeft { get; private set; }

    private Alarm(AlarmMode mode) : base(false, false) => Mode = mode;

    public static Alarm Create(AlarmMode mode, Action onComplete, float duration = 1f, bool start = false) {
        var alarm = new Alarm(mode) { OnComplete = onComplete };
        alarm.Duration = duration;
        if (start) alarm.Start();
        return alarm;
    }

    public static Alarm Set(Entity entity, float duration, Action onComplete, AlarmMode alarmMode = AlarmMode.Oneshot) {
        Alarm alarm = Create(alarmMode, onComplete, duration, true);
        entity.Add(alarm);
        return alarm;
    }

    public override void Update() {
        TimeLeft -= Engine.DeltaTime;
        if (TimeLeft > 0f) return;
        TimeLeft = 0f;
        OnComplete?.Invoke();
        if (Mode == AlarmMode.Looping) Start();
        else if (Mode == AlarmMode.Oneshot) RemoveSelf();
        else if (TimeLeft <= 0f) Active = false;
    }

    public void Start() { Active = true; TimeLeft = Duration; }
    public void Start(float duration) { Duration = duration; Start(); }
    public void Stop() => Active = false;
}

public class Tween : Component {
    public enum TweenMode { Persist, Oneshot, Looping, YoyoOneshot, YoyoLooping }
    public Ease.Easer Easer;
    public Action<Tween> OnUpdate;
    public Action<Tween> OnComplete;
    public Action<Tween> OnStart;
    public bool UseRawDeltaTime;
    public TweenMode Mode { get; private set; }
    public float Duration { get; private set; }
    public float TimeLeft { get; private set; }
    public float Percent { get; private set; }
    public float Eased { get; private set; }
    public bool Reverse { get; private set; }
    private bool startedReversed;

    private Tween(TweenMode mode, Ease.Easer easer, float duration) : base(false, false) {
        Mode = mode;
        Easer = easer;
        Duration = Math.Max(duration, 1E-6f);
    }

    public static Tween Create(TweenMode mode, Ease.Easer easer = null, float duration = 1f, bool start = false) {
        var tween = new Tween(mode, easer, duration);
        if (start) tween.Start();
        return tween;
    }

    public static Tween Set(Entity entity, TweenMode tweenMode, float duration, Ease.Easer easer, Action<Tween> onUpdate, Action<Tween> onComplete = null) {
        Tween tween = Create(tweenMode, easer, duration, true);
        tween.OnUpdate += onUpdate;
        tween.OnComplete += onComplete;
        entity.Add(tween);
        return tween;
    }

    public static Tween Position(Entity entity, Vector2 targetPosition, float duration, Ease.Easer easer, TweenMode tweenMode = TweenMode.Oneshot) {
        Vector2 start = entity.Position;
        return Set(entity, tweenMode, duration, easer, t => entity.Position = Vector2.Lerp(start, targetPosition, t.Eased));
    }

    public override void Update() {
        TimeLeft -= UseRawDeltaTime ? Engine.RawDeltaTime : Engine.DeltaTime;
        Percent = Math.Max(0f, TimeLeft) / Duration;
        if (!Reverse) Percent = 1f - Percent;
        Eased = Easer != null ? Easer(Percent) : Percent;
        OnUpdate?.Invoke(this);
        if (TimeLeft > 0f) return;
        TimeLeft = 0f;
        OnComplete?.Invoke(this);
        switch (Mode) {
            case TweenMode.Persist: Active = false; break;
            case TweenMode.Oneshot: Active = false; RemoveSelf(); break;
            case TweenMode.Looping: Start(Reverse); break;
            case TweenMode.YoyoOneshot:
                if (Reverse == startedReversed) { Start(!Reverse); startedReversed = !Reverse; }
                else { Active = false; RemoveSelf(); }
                break;
            case TweenMode.YoyoLooping: Start(!Reverse); break;
        }
    }

    public void Start() => Start(false);
    public void Start(bool reverse) {
        startedReversed = Reverse = reverse;
        TimeLeft = Duration;
        Eased = Percent = Reverse ? 1f : 0f;
        Active = true;
        OnStart?.Invoke(this);
    }

    public void Start(float duration, bool reverse = false) {
        Duration = duration;
        Start(reverse);
    }

    public void Stop() => Active = false;
    public void Reset() { TimeLeft = Duration; Eased = Percent = Reverse ? 1f : 0f; }
}

/// <summary>Easing curves over 0..1.</summary>
public static class Ease {
    public delegate float Easer(float t);

    public static readonly Easer Linear = t => t;
    public static readonly Easer SineIn = t => -(float)Math.Cos(MathHelper.PiOver2 * t) + 1f;
    public static readonly Easer SineOut = t => (float)Math.Sin(MathHelper.PiOver2 * t);
    public static readonly Easer SineInOut = t => -(float)Math.Cos(MathHelper.Pi * t) / 2f + 0.5f;
    public static readonly Easer QuadIn = t => t * t;
    public static readonly Easer QuadOut = Invert(QuadIn);
    public static readonly Easer QuadInOut = Follow(QuadIn, QuadOut);
    public static readonly Easer CubeIn = t => t * t * t;
    public static readonly Easer CubeOut = Invert(CubeIn);
    public static readonly Easer CubeInOut = Follow(CubeIn, CubeOut);
    public static readonly Easer QuintIn = t => t * t * t * t * t;
    public static readonly Easer QuintOut = Invert(QuintIn);
    public static readonly Easer QuintInOut = Follow(QuintIn, QuintOut);
    public static readonly Easer ExpoIn = t => (float)Math.Pow(2.0, 10.0 * (t - 1f));
    public static readonly Easer ExpoOut = Invert(ExpoIn);
    public static readonly Easer ExpoInOut = Follow(ExpoIn, ExpoOut);
    public static readonly Easer BackIn = t => t * t * (2.70158f * t - 1.70158f);
    public static readonly Easer BackOut = Invert(BackIn);
    public static readonly Easer BackInOut = Follow(BackIn, BackOut);
    public static readonly Easer BigBackIn = t => t * t * (4f * t - 3f);
    public static readonly Easer BigBackOut = Invert(BigBackIn);
    public static readonly Easer BigBackInOut = Follow(BigBackIn, BigBackOut);
    public static readonly Easer ElasticIn = t => t == 0f || t == 1f ? t : -(float)(Math.Pow(2.0, 10.0 * (t - 1f)) * Math.Sin((t - 1.075f) * MathHelper.TwoPi / 0.3f));
    public static readonly Easer ElasticOut = Invert(ElasticIn);
    public static readonly Easer ElasticInOut = Follow(ElasticIn, ElasticOut);
    public static readonly Easer BounceOut = t => {
        if (t < 1f / 2.75f) return 7.5625f * t * t;
        if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
        if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
        t -= 2.625f / 2.75f;
        return 7.5625f * t * t + 0.984375f;
    };
    public static readonly Easer BounceIn = Invert(BounceOut);
    public static readonly Easer BounceInOut = Follow(BounceIn, BounceOut);

    public static Easer Invert(Easer easer) => t => 1f - easer(1f - t);
    public static Easer Follow(Easer first, Easer second) => t => t <= 0.5f ? first(t * 2f) / 2f : second(t * 2f - 1f) / 2f + 0.5f;
    public static float UpDown(float eased) => eased <= 0.5f ? eased * 2f : 1f - (eased - 0.5f) * 2f;
}

/// <summary>Runs one state at a time: its update returns the next state; begin, end and a coroutine run on changes.</summary>
public class StateMachine : Component {
    public int state;
    private Action[] begins;
    private Func<int>[] updates;
    private Action[] ends;
    private Func<IEnumerator>[] coroutines;
    private string[] names;
    private readonly Coroutine currentCoroutine;
    public bool ChangedStates;
    public bool Log;
    public bool Locked;
    public int PreviousState { get; private set; }

    public StateMachine(int maxStates = 10) : base(true, false) {
        PreviousState = state = -1;
        begins = new Action[maxStates];
        updates = new Func<int>[maxStates];
        ends = new Action[maxStates];
        coroutines = new Func<IEnumerator>[maxStates];
        names = new string[maxStates];
        currentCoroutine = new Coroutine();
        currentCoroutine.RemoveOnComplete = false;
    }

    public override void Added(Entity entity) {
        base.Added(entity);
        if (Entity.Scene != null && state == -1) State = 0;
    }

    public override void EntityAdded(Scene scene) {
        base.EntityAdded(scene);
        if (state == -1) State = 0;
    }

    public int State {
        get => state;
        set {
            // Log is not read here, unlike Monocle, which logs each state change when it is set.
            if (Locked || state == value) return;
            ChangedStates = true;
            PreviousState = state;
            state = value;
            if (PreviousState != -1 && ends[PreviousState] != null) ends[PreviousState]();
            begins[state]?.Invoke();
            if (coroutines[state] != null) currentCoroutine.Replace(coroutines[state]());
            else currentCoroutine.Cancel();
        }
    }

    public void ForceState(int toState) {
        if (state != toState) State = toState;
        else {
            ChangedStates = true;
            PreviousState = state;
            state = toState;
            if (PreviousState != -1) ends[PreviousState]?.Invoke();
            begins[state]?.Invoke();
            if (coroutines[state] != null) currentCoroutine.Replace(coroutines[state]());
            else currentCoroutine.Cancel();
        }
    }

    public void SetCallbacks(int state, Func<int> onUpdate, Func<IEnumerator> coroutine = null, Action begin = null, Action end = null) {
        EnsureSize(state + 1);
        updates[state] = onUpdate;
        begins[state] = begin;
        ends[state] = end;
        coroutines[state] = coroutine;
    }

    /// <summary>Appends a state after the existing ones and returns its number.</summary>
    public int AddState(Func<int> onUpdate, Func<IEnumerator> coroutine = null, Action begin = null, Action end = null) {
        int index = updates.Length;
        SetCallbacks(index, onUpdate, coroutine, begin, end);
        return index;
    }

    /// <summary>Appends a named state after the existing ones and returns its number.</summary>
    public int AddState(string name, Func<int> onUpdate, Func<IEnumerator> coroutine = null, Action begin = null, Action end = null) {
        int index = AddState(onUpdate, coroutine, begin, end);
        SetStateName(index, name);
        return index;
    }

    /// <summary>A state's name: the one set, else its number as text.</summary>
    public string GetStateName(int state) =>
        state >= 0 && state < names.Length && names[state] != null ? names[state] : state.ToString();

    public void SetStateName(int state, string name) {
        EnsureSize(state + 1);
        names[state] = name;
    }

    public int StateCount => updates.Length;

    private void EnsureSize(int size) {
        if (updates.Length >= size) return;
        Array.Resize(ref begins, size);
        Array.Resize(ref updates, size);
        Array.Resize(ref ends, size);
        Array.Resize(ref coroutines, size);
        Array.Resize(ref names, size);
    }

    public void ReflectState(Entity from, int index, string name) => SetStateName(index, name);

    public override void Update() {
        ChangedStates = false;
        if (state >= 0 && updates[state] != null) State = updates[state]();
        if (currentCoroutine.Active) {
            currentCoroutine.Update();
            if (!ChangedStates && Log && currentCoroutine.Finished) Calc.Log("Finished coroutine of state " + state);
        }
    }

    public static implicit operator int(StateMachine s) => s.state;
}
