// Stand-in for FMOD Studio's event instances: a handle that keeps what it is told and plays nothing.
using System.Collections.Generic;

namespace FMOD {
    public enum RESULT { OK, ERR_INVALID_HANDLE }
}

namespace FMOD.Studio {
    public enum STOP_MODE { ALLOWFADEOUT, IMMEDIATE }
    public enum PLAYBACK_STATE { PLAYING, STOPPED }

    /// <summary>One event (or snapshot) by its path: started, paused, stopped and released only as state.</summary>
    public class EventInstance {
        public readonly string Path;
        public readonly Dictionary<string, float> Parameters = new();
        public PLAYBACK_STATE State = PLAYBACK_STATE.STOPPED;
        public bool Paused;
        public bool Released;
        public float Volume = 1f;
        public float Pitch = 1f;
        public int TimelinePosition;

        public EventInstance(string path) => Path = path;

        public RESULT start() { if (Released) return RESULT.ERR_INVALID_HANDLE; State = PLAYBACK_STATE.PLAYING; return RESULT.OK; }
        public RESULT stop(STOP_MODE mode) { State = PLAYBACK_STATE.STOPPED; return RESULT.OK; }
        public RESULT release() { Released = true; return RESULT.OK; }
        public RESULT setPaused(bool paused) { Paused = paused; return RESULT.OK; }
        public RESULT setVolume(float volume) { Volume = volume; return RESULT.OK; }
        public RESULT setPitch(float pitch) { Pitch = pitch; return RESULT.OK; }
        public RESULT setTimelinePosition(int position) { TimelinePosition = position; return RESULT.OK; }
        public RESULT setParameterValue(string name, float value) { Parameters[name] = value; return RESULT.OK; }
    }
}
