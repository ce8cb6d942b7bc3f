// Stand-in for Monocle's Wiggler, SineWave and Chooser: a decaying wobble, a sine wave over time, a weighted random pick.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Monocle;

/// <summary>A wobble: Value = cos(2π·frequency·t) times a strength that falls from 1 to 0 over the duration.</summary>
public class Wiggler : Component {
    public bool UseRawDeltaTime;
    public float Value { get; private set; }
    public float Counter { get; private set; }
    private float sineCounter;
    private float increment;
    private float sineAdd;
    private Action<float> onChange;
    private bool removeSelfOnFinish;

    private Wiggler() : base(false, false) { }

    public static Wiggler Create(float duration, float frequency, Action<float> onChange = null, bool start = false, bool removeSelfOnFinish = false) {
        var wiggler = new Wiggler {
            increment = 1f / duration,
            sineAdd = MathHelper.TwoPi * frequency,
            onChange = onChange,
            removeSelfOnFinish = removeSelfOnFinish,
        };
        if (start) wiggler.Start();
        else wiggler.Active = false;
        return wiggler;
    }

    public void Start() {
        Counter = 1f;
        sineCounter = 0f;
        Active = true;
        Value = 1f;
        onChange?.Invoke(Value);
    }

    public void Start(float duration, float frequency) {
        increment = 1f / duration;
        sineAdd = MathHelper.TwoPi * frequency;
        Start();
    }

    public void Stop() => Active = false;

    public override void Update() {
        float dt = UseRawDeltaTime ? Engine.RawDeltaTime : Engine.DeltaTime;
        sineCounter += sineAdd * dt;
        Counter -= increment * dt;
        if (Counter <= 0f) {
            Counter = 0f;
            Active = false;
            if (removeSelfOnFinish) RemoveSelf();
        }
        Value = (float)Math.Cos(sineCounter) * Counter;
        onChange?.Invoke(Value);
    }
}

/// <summary>A sine wave running in time: Value = sin(Counter), Counter grows by 2π·Frequency·Rate per second.</summary>
public class SineWave : Component {
    public float Frequency;
    public float Rate = 1f;
    public bool UseRawDeltaTime;
    public Action<float> OnUpdate;
    private float counter;

    public SineWave() : this(1f) { }

    /// <summary>A wave of the given frequency (cycles a second), started at the given offset (radians).</summary>
    public SineWave(float frequency, float offset = 0f) : base(true, false) {
        Frequency = frequency;
        Counter = offset;
    }

    public float Value { get; private set; }

    public float Counter {
        get => counter;
        set {
            counter = (value + MathHelper.TwoPi * 4f) % (MathHelper.TwoPi * 4f);
            Value = (float)Math.Sin(counter);
        }
    }

    public override void Update() {
        Counter += MathHelper.TwoPi * Frequency * Rate * (UseRawDeltaTime ? Engine.RawDeltaTime : Engine.DeltaTime);
        OnUpdate?.Invoke(Value);
    }

}

/// <summary>Picks one of its choices at random, each as likely as its weight.</summary>
public class Chooser<T> {
    private readonly List<(T Value, float Weight)> choices = new();

    public Chooser() { }
    public Chooser(T firstChoice, float weight) => Add(firstChoice, weight);
    public Chooser(params T[] choices) {
        foreach (T choice in choices) Add(choice, 1f);
    }

    public int Count => choices.Count;
    public float TotalWeight => choices.Sum(c => c.Weight);

    public Chooser<T> Add(T choice, float weight) {
        choices.Add((choice, Math.Max(weight, 0f)));
        return this;
    }

    public T Choose() {
        if (choices.Count == 0) return default;
        if (choices.Count == 1) return choices[0].Value;
        float roll = Calc.Random.NextFloat() * TotalWeight;
        foreach (var (value, weight) in choices) {
            if (roll < weight) return value;
            roll -= weight;
        }
        return choices[^1].Value;
    }

    /// <summary>Reads "a" or "a:2,b:1" (a choice and its weight, 1 when left out).</summary>
    public static Chooser<T> FromString(string data) {
        var chooser = new Chooser<T>();
        foreach (string part in data.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)) {
            string[] pair = part.Split(':');
            T value = (T)Convert.ChangeType(pair[0].Trim(), typeof(T), CultureInfo.InvariantCulture);
            float weight = pair.Length > 1 ? float.Parse(pair[1], CultureInfo.InvariantCulture) : 1f;
            chooser.Add(value, weight);
        }
        return chooser;
    }
}
