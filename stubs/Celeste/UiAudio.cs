// Stand-in for the game's Audio, SFX, AudioState, SoundSource, SoundEmitter and SurfaceIndex: handles that play nothing.
using System.Collections.Generic;
using System.Linq;
using FMOD.Studio;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste;

/// <summary>Hands out FMOD handles for event paths and records the music, ambience and parameters it is told.</summary>
public static class Audio {
    private static readonly List<EventInstance> live = new();

    public static string CurrentMusic { get; private set; }
    public static string CurrentAltMusic { get; private set; }
    public static string CurrentAmbience { get; private set; }
    public static EventInstance CurrentMusicEventInstance { get; private set; }
    public static EventInstance CurrentAltMusicEventInstance { get; private set; }
    public static EventInstance CurrentAmbienceEventInstance { get; private set; }
    public static bool PauseGameplaySfx;

    /// <summary>A started instance of the event, or null for no path.</summary>
    public static EventInstance CreateInstance(string path, Vector2? position = null) {
        if (string.IsNullOrEmpty(path)) return null;
        live.RemoveAll(e => e.Released || e.State == PLAYBACK_STATE.STOPPED);
        // The position argument is never used here, so no instance gets a 3D position; in the
        // game, a position that is given is set on the new instance.
        EventInstance instance = new(path);
        live.Add(instance);
        return instance;
    }

    /// <summary>A one-shot: created, started and released at once (as a one-shot frees itself when done).</summary>
    public static EventInstance Play(string path) => Play(path, null, null, 0f);
    public static EventInstance Play(string path, Vector2 position) => Play(path, (Vector2?)position, null, 0f);
    public static EventInstance Play(string path, string param, float value) => Play(path, null, param, value);
    public static EventInstance Play(string path, Vector2 position, string param, float value) => Play(path, (Vector2?)position, param, value);

    private static EventInstance Play(string path, Vector2? position, string param, float value) {
        EventInstance instance = CreateInstance(path, position);
        if (instance == null) return null;
        if (param != null) instance.setParameterValue(param, value);
        instance.start();
        instance.release();
        return instance;
    }

    public static bool IsPlaying(EventInstance instance) => instance != null && instance.State == PLAYBACK_STATE.PLAYING;

    public static void Stop(EventInstance instance, bool allowFadeOut = true) =>
        instance?.stop(allowFadeOut ? STOP_MODE.ALLOWFADEOUT : STOP_MODE.IMMEDIATE);

    public static void SetParameter(EventInstance instance, string param, float value) => instance?.setParameterValue(param, value);

    /// <summary>Switches the music to the event (null for none); false when it is already that event.</summary>
    public static bool SetMusic(string path, bool startPlaying = true, bool allowFadeOut = true) {
        if (string.IsNullOrEmpty(path)) path = null;
        if (path == CurrentMusic) return false;
        Stop(CurrentMusicEventInstance, allowFadeOut);
        CurrentMusicEventInstance?.release();
        CurrentMusic = path;
        CurrentMusicEventInstance = Track(path, startPlaying);
        return true;
    }

    public static bool SetAltMusic(string path) {
        if (string.IsNullOrEmpty(path)) path = null;
        if (path == CurrentAltMusic) return false;
        Stop(CurrentAltMusicEventInstance);
        CurrentAltMusicEventInstance?.release();
        CurrentAltMusic = path;
        CurrentAltMusicEventInstance = Track(path, true);
        return true;
    }

    public static bool SetAmbience(string path, bool startPlaying = true) {
        if (string.IsNullOrEmpty(path)) path = null;
        if (path == CurrentAmbience) return false;
        Stop(CurrentAmbienceEventInstance);
        CurrentAmbienceEventInstance?.release();
        CurrentAmbience = path;
        CurrentAmbienceEventInstance = Track(path, startPlaying);
        return true;
    }

    private static EventInstance Track(string path, bool start) {
        if (path == null) return null;
        EventInstance instance = new(path);
        if (start) instance.start();
        return instance;
    }

    public static void SetMusicParam(string param, float value) => CurrentMusicEventInstance?.setParameterValue(param, value);

    public static EventInstance CreateSnapshot(string name, bool start = true) {
        EventInstance snapshot = new(name);
        if (start) snapshot.start();
        return snapshot;
    }

    public static void ReleaseSnapshot(EventInstance snapshot) {
        snapshot?.stop(STOP_MODE.ALLOWFADEOUT);
        snapshot?.release();
    }

    /// <summary>Stops every sound effect still held (music, ambience and snapshots are not on the bus).</summary>
    public static void BusStopAll(string path, bool immediate = false) {
        // The path argument is ignored: this stops only the instances this stub still holds from
        // CreateInstance, while the game stops every event on the FMOD bus named by the path.
        foreach (EventInstance instance in live.ToArray())
            instance.stop(immediate ? STOP_MODE.IMMEDIATE : STOP_MODE.ALLOWFADEOUT);
        live.Clear();
    }
}

/// <summary>Event paths by name.</summary>
public static class SFX {
    public const string char_mad_death = "event:/char/mad_death";
    public const string game_05_mirrortemple_button_activate = "event:/game/05/mirrortemple_button_activate";
    public const string game_06_feather_bubble_bounce = "event:/game/06/feather_bubble_bounce";
    public const string game_06_feather_bubble_get = "event:/game/06/feather_bubble_get";
    public const string game_06_feather_bubble_renew = "event:/game/06/feather_bubble_renew";
    public const string game_06_feather_get = "event:/game/06/feather_get";
    public const string game_06_feather_renew = "event:/game/06/feather_renew";
    public const string game_06_feather_state_end = "event:/game/06/feather_state_end";
    public const string game_06_feather_state_loop = "event:/game/06/feather_state_loop";
    public const string game_06_feather_state_warning = "event:/game/06/feather_state_warning";
    public const string game_gen_key_get = "event:/game/general/key_get";
    public const string game_gen_seed_poof = "event:/game/general/seed_poof";
    public const string game_gen_seed_pulse = "event:/game/general/seed_pulse";
    public const string game_general_assist_screenbottom = "event:/game/general/assist_screenbottom";
    public const string ui_game_memorial_text_in = "event:/ui/game/memorial_text_in";

    /// <summary>The event name behind a handle: here every handle is its event path.</summary>
    public static string EventnameByHandle(string handle) => handle;
}

/// <summary>The music and ambience a session keeps, applied to Audio on entering.</summary>
public class AudioState {
    public AudioTrackState Music = new();
    public AudioTrackState Ambience = new();
    public float? AmbienceVolume;

    public void Apply(bool forceSixteenthNoteHack = false) {
        Audio.SetMusic(Music.Event, true, true);
        foreach (KeyValuePair<string, float> p in Music.Parameters) Audio.SetMusicParam(p.Key, p.Value);
        Audio.SetAmbience(Ambience.Event);
        foreach (KeyValuePair<string, float> p in Ambience.Parameters) Audio.CurrentAmbienceEventInstance?.setParameterValue(p.Key, p.Value);
        if (AmbienceVolume.HasValue) Audio.CurrentAmbienceEventInstance?.setVolume(AmbienceVolume.Value);
    }
}

public class AudioTrackState {
    public string Event;
    public Dictionary<string, float> Parameters = new();

    public int Progress {
        get => (int)GetParam("progress");
        set => Param("progress", value);
    }

    public float GetParam(string key) => Parameters.TryGetValue(key, out float value) ? value : 0f;
    public void Param(string key, float value) => Parameters[key] = value;
}

/// <summary>A component that holds one playing event at a time for its entity.</summary>
public class SoundSource : Component {
    public EventInstance instance;
    public string EventName;
    public Vector2 Position;
    public bool DisposeOnTransition = true;

    public SoundSource() : base(true, false) { }
    public SoundSource(string path) : this() => Play(path);

    public bool Playing => Audio.IsPlaying(instance);

    public SoundSource Play(string path, string param = null, float value = 0f) {
        Stop();
        EventName = path;
        instance = Audio.CreateInstance(path, Entity == null ? null : Entity.Position + Position);
        if (instance == null) return this;
        if (param != null) instance.setParameterValue(param, value);
        instance.start();
        return this;
    }

    public SoundSource Param(string param, float value) {
        instance?.setParameterValue(param, value);
        return this;
    }

    public SoundSource Stop(bool allowFadeout = true) {
        Audio.Stop(instance, allowFadeout);
        instance?.release();
        instance = null;
        return this;
    }

    public override void Removed(Entity entity) {
        Stop();
        base.Removed(entity);
    }

    public override void EntityRemoved(Scene scene) {
        Stop();
        base.EntityRemoved(scene);
    }
}

/// <summary>An entity that plays one event where it stands and leaves when it has stopped.</summary>
public class SoundEmitter : Entity {
    public SoundSource Source { get; }

    private SoundEmitter(string sfx) {
        Add(Source = new SoundSource());
        Source.Play(sfx);
    }

    public static SoundEmitter Play(string sfx) {
        SoundEmitter emitter = new(sfx);
        Engine.Scene?.Add(emitter);
        return emitter;
    }

    public override void Update() {
        base.Update();
        if (!Source.Playing) RemoveSelf();
    }
}

/// <summary>The footstep sound paths by a platform's surface index.</summary>
public static class SurfaceIndex {
    /// <summary>
    /// This takes the first Platform in list order, while the game picks among the platforms by
    /// their surface sound priority.
    /// </summary>
    public static Platform GetPlatformByPriority(List<Entity> platforms) => platforms.OfType<Platform>().FirstOrDefault();
    public static string GetPathFromIndex(int index) => "event:/char/surface/" + index;
    public static float GetSoundParamFromIndex(int index) => index;
}
