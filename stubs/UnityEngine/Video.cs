// Stand-in for the Unity engine's video playback (UnityEngine.Video.VideoPlayer, VideoClip): a player with a
// real-time clock that renders nothing.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine.Video
{
    /// <summary>A blank clip: a name; it plays until stopped.</summary>
    public class VideoClip : Object
    {
        internal VideoClip()
        {
        }

        public override string ToString()
        {
            // Gives the bare name, whereas Unity's Object.ToString adds the type in brackets.
            return name;
        }
    }

    public class VideoPlayer : Behaviour
    {
        private static readonly List<VideoPlayer> playingPlayers = new List<VideoPlayer>();

        public VideoClip clip;
        /// <summary>
        /// Nothing is ever drawn into this texture here; Unity's VideoPlayer renders the clip's
        /// frames into it.
        /// </summary>
        public RenderTexture targetTexture;

        [NonSerialized]
        private bool playing;
        [NonSerialized]
        private double position;

        static VideoPlayer()
        {
            Host.Register(FramePhase.Clocks, Step);
        }

        public void Play()
        {
            if (clip == null || !gameObject.InScene || !isActiveAndEnabled)
            {
                return;
            }
            playing = true;
            if (!playingPlayers.Contains(this))
            {
                playingPlayers.Add(this);
            }
        }

        public void Stop()
        {
            playing = false;
            position = 0;
            playingPlayers.Remove(this);
        }

        private void OnDisable()
        {
            Stop();
        }

        private static void Step()
        {
            foreach (VideoPlayer player in playingPlayers.ToArray())
            {
                if (player.destroyed || !player.playing || player.clip == null)
                {
                    player.playing = false;
                    playingPlayers.Remove(player);
                    continue;
                }
                player.position += Time.unscaledDeltaTime;
            }
        }

        public override string ToString()
        {
            if (clip == null)
            {
                return "VideoPlayer no clip";
            }
            return "VideoPlayer " + clip.name + (playing ? " playing " + position.ToString("0.0", CultureInfo.InvariantCulture) + "s" : " stopped");
        }
    }
}
