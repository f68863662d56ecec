using UnityEngine;

namespace IslandDefence
{
    /// <summary>
    /// Plays sound effects excluding music that can be looped and will change pitch on fast the game is
    /// </summary>
    public class LoopedSound : Meldelin.LANBEVIAGameObject
    {
        //Constant value multiplier for pitch increase
        const float PITCH_UP_MOD = 1.5f;

        //Audio source component
        private AudioSource audioSource;

        //Awake, init references and subscribe to game speed changed event
        private void Awake()
        {
            // Requires an AudioSource on the same object.
            audioSource = GetComponent<AudioSource>();
            // Subscribes before setting the starting pitch, so speed changes from here on are
            // picked up.
            Meldelin.EventSystem.Subscribe<GameSpeedChangedEvent>(OnGameSpeedChanged, this);
            // Matches the current speed at spawn. Any scale above 1.1 counts as fast, for example
            // 2x gives pitch 1.5.
            audioSource.pitch = Time.timeScale > 1.1f ? PITCH_UP_MOD : 1.0f;
        }

        //OnDestroy, unsubscribe
        private void OnDestroy()
        {
            // Unsubscribes so that a destroyed source is not called back.
            Meldelin.EventSystem.Unsubscribe<GameSpeedChangedEvent>(OnGameSpeedChanged, this);
        }

        //Checks the game speed changed event, pauses, continues and changes the pitch
        private void OnGameSpeedChanged(GameSpeedChangedEvent e)
        {
            //No audio source, return
            if (audioSource == null)
            {
                // Guards against events arriving when there is no source.
                return;
            }

            //If game speed is 0, pause the sound
            if (Mathf.Approximately(0.0f, GameSpeedManager.GameSpeed))
            {
                // Pausing keeps the play position, so the loop resumes where it stopped.
                audioSource.Pause();
            }
            else
            {
                //Unpause
                if(!audioSource.isPlaying)
                {
                    // A source that was stopped rather than paused does not resume here.
                    audioSource.UnPause();
                }

                //Pitch up if fast mode, pitch down if returned to normal mode
                audioSource.pitch = Time.timeScale > 1.1f ? PITCH_UP_MOD : 1.0f;
            }
        }
    }
}
