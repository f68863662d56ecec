// Stand-in for the Unity engine's audio (AudioClip, AudioSource, AudioListener, UnityEngine.Audio.AudioMixer and
// AudioMixerGroup): silent clips with a length, sources with a play clock in real time, mixers holding the
// values of their exposed parameters.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioRolloffMode
    {
        Logarithmic = 0,
        Linear = 1,
        Custom = 2
    }

    /// <summary>A silent clip: a name and a length in seconds.</summary>
    public sealed class AudioClip : Object
    {
        [SerializeField]
        private float clipLength;

        internal AudioClip(string name, float length)
        {
            this.name = name;
            clipLength = length;
        }

        private AudioClip()
        {
        }

        public float length
        {
            get { return clipLength; }
        }

        public override string ToString()
        {
            return name;
        }
    }

    public class AudioListener : Behaviour
    {
        public override string ToString()
        {
            return "AudioListener";
        }
    }

    /// <summary>
    /// Plays its clip on a clock of real time times pitch; stops at the clip's end unless looping. Without a clip,
    /// or while disabled, it does not play. Disabling it stops it; enabling it plays it when playOnAwake.
    /// </summary>
    public class AudioSource : Behaviour
    {
        private static readonly List<AudioSource> playingSources = new List<AudioSource>();

        public AudioClip clip;
        public bool loop;
        /// <summary>
        /// Of the settings from volume down to dopplerLevel, only volume is read, and only by
        /// ToString. The stub makes no sound, whereas Unity uses volume, the mixer group and the 3D
        /// settings to mix, pan and fade the sound with distance.
        /// </summary>
        public float volume = 1f;
        public float pitch = 1f;
        public bool playOnAwake = true;
        public AudioMixerGroup outputAudioMixerGroup;
        public float spatialBlend;
        public bool spatialize;
        public float spread;
        public float minDistance = 1f;
        public float maxDistance = 500f;
        public AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic;
        public float dopplerLevel = 1f;

        [NonSerialized]
        private bool playing;
        [NonSerialized]
        private bool paused;
        [NonSerialized]
        private float position;

        static AudioSource()
        {
            Host.Register(FramePhase.Clocks, Step);
        }

        public bool isPlaying
        {
            get { return playing; }
        }

        public void Play()
        {
            // Playing a source that is disabled or on an inactive object just returns here, while
            // Unity also refuses but logs a warning.
            if (clip == null || !gameObject.InScene || !isActiveAndEnabled)
            {
                return;
            }
            position = 0f;
            paused = false;
            playing = true;
            if (!playingSources.Contains(this))
            {
                playingSources.Add(this);
            }
        }

        public void Stop()
        {
            playing = false;
            paused = false;
            position = 0f;
            playingSources.Remove(this);
        }

        public void Pause()
        {
            if (playing)
            {
                playing = false;
                paused = true;
                playingSources.Remove(this);
            }
        }

        /// <summary>Resumes a paused source; a stopped one stays stopped.</summary>
        public void UnPause()
        {
            if (paused && clip != null && isActiveAndEnabled)
            {
                paused = false;
                playing = true;
                if (!playingSources.Contains(this))
                {
                    playingSources.Add(this);
                }
            }
        }

        private void OnEnable()
        {
            if (playOnAwake)
            {
                Play();
            }
        }

        private void OnDisable()
        {
            Stop();
        }

        private static void Step()
        {
            float dt = Time.unscaledDeltaTime;
            foreach (AudioSource source in playingSources.ToArray())
            {
                if (source.destroyed || !source.playing || source.clip == null)
                {
                    source.playing = false;
                    playingSources.Remove(source);
                    continue;
                }
                // A negative pitch moves the clock forward here just as a positive one does,
                // whereas Unity plays the clip backwards.
                source.position += dt * Mathf.Abs(source.pitch);
                float length = source.clip.length;
                if (source.position >= length)
                {
                    if (!source.loop)
                    {
                        source.Stop();
                    }
                    else
                    {
                        source.position = length > 0f ? source.position % length : 0f;
                    }
                }
            }
        }

        public override string ToString()
        {
            if (clip == null)
            {
                return "AudioSource no clip";
            }
            string state = playing ? "playing" : paused ? "paused" : "stopped";
            string text = "AudioSource " + clip.name + " " + state;
            if (playing || paused)
            {
                text += " " + position.ToString("0.00", CultureInfo.InvariantCulture) + "/" + clip.length.ToString("0.00", CultureInfo.InvariantCulture) + "s";
            }
            if (loop)
            {
                text += " loop";
            }
            if (volume != 1f)
            {
                text += " volume " + volume.ToString("0.##", CultureInfo.InvariantCulture);
            }
            if (pitch != 1f)
            {
                text += " pitch " + pitch.ToString("0.###", CultureInfo.InvariantCulture);
            }
            return text;
        }
    }
}

namespace UnityEngine.Audio
{
    /// <summary>A mixer asset: its groups and the values of its exposed parameters.</summary>
    public class AudioMixer : Object
    {
        [SerializeField]
        private List<AudioMixerGroup> groups = new List<AudioMixerGroup>();
        [NonSerialized]
        private Dictionary<string, float> parameters = new Dictionary<string, float>();

        internal AudioMixer()
        {
        }

        internal void AddGroup(string groupName)
        {
            groups.Add(new AudioMixerGroup(this, groupName));
        }

        internal void ExposeParameter(string parameterName, float value)
        {
            parameters[parameterName] = value;
        }

        /// <summary>
        /// The groups whose path matches: groups hang under the first one ("Master"), so "Sound Effects" and
        /// "Master/Sound Effects" both find the group named "Sound Effects".
        /// </summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            var found = new List<AudioMixerGroup>();
            foreach (AudioMixerGroup group in groups)
            {
                string path = group == groups[0] ? group.name : groups[0].name + "/" + group.name;
                if (string.IsNullOrEmpty(subPath) || group.name == subPath || path == subPath || path.EndsWith("/" + subPath, StringComparison.Ordinal))
                {
                    found.Add(group);
                }
            }
            return found.ToArray();
        }

        /// <summary>Sets an exposed parameter; false (and nothing set) for a name the asset does not expose.</summary>
        public bool SetFloat(string name, float value)
        {
            if (!parameters.ContainsKey(name))
            {
                return false;
            }
            parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            return parameters.TryGetValue(name, out value);
        }

        public override string ToString()
        {
            var parts = new List<string>();
            foreach (KeyValuePair<string, float> pair in parameters)
            {
                parts.Add(pair.Key + " " + pair.Value.ToString("0.##", CultureInfo.InvariantCulture));
            }
            return "AudioMixer " + name + " (" + string.Join(", ", parts) + ")";
        }
    }

    public class AudioMixerGroup : Object
    {
        internal AudioMixerGroup(AudioMixer mixer, string name)
        {
            audioMixer = mixer;
            this.name = name;
        }

        private AudioMixerGroup()
        {
        }

        public AudioMixer audioMixer { get; private set; }

        public override string ToString()
        {
            return name;
        }
    }
}
