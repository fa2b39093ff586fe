// Stand-in for the game's SoundController and SoundData: nothing is heard; plays, stops and volumes are kept.
using System.Collections.Generic;

public class SoundData {
    public enum eClipGroup { CommonBank, EtcBank, GameBank, SELECT }
}

public class SoundController : SingletonMonoBehaviour<SoundController> {
    public enum eChannel { BGM, SE, VOICE1 }

    public enum eAudioMixerGroup { BGM, SE }

    public struct PlayRecord {
        public eChannel channel;
        public SoundData.eClipGroup group;
        public int id;
        public float volume;
    }

    public List<PlayRecord> played = new List<PlayRecord>();
    public List<eChannel> stopped = new List<eChannel>();
    public Dictionary<eAudioMixerGroup, float> volumes = new Dictionary<eAudioMixerGroup, float>();

    public void Play(eChannel channel, SoundData.eClipGroup group, int id, bool loop = false, float pitch = 1f, float pan = 0f, float volume = 1f, int delay = 0) {
        played.Add(new PlayRecord { channel = channel, group = group, id = id, volume = volume });
    }

    public void Stop(eChannel channel, float fadeTime, bool pause) {
        stopped.Add(channel);
    }

    public void SetVolume(eAudioMixerGroup group, float volume) {
        volumes[group] = volume;
    }
}
