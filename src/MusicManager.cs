using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;

namespace IslandDefence
{
    /// <summary>
    /// Controls which music is playing during menu and in game states.
    /// Games in-game music increases in pitch every 3 waves up to 12 semitones higher until the end of the game
    /// 
    /// In addition, at the end of a wave, a low pass filter is added to the in-game music for 4 seconds, then faded out
    /// 
    /// On game over, a short game over jingle is played followed by a return to the menu music
    /// </summary>
    public class MusicManager : Meldelin.LANBEVIAGameObject
    {
        /// <summary>
        /// Constant fade time in seconds for various music fade effects
        /// </summary>
        protected const float STANDARD_FADE_TIME = 1.0f;
        /// <summary>
        /// Used for both the dip into the filter and the rise back out of it.
        /// </summary>
        protected const float LOW_PASS_FADE_TIME = 0.5f;

        /// <summary>
        /// Constant low pass filter values
        /// </summary>
        protected const float MIN_LOW_PASS = 100.0f;
        /// <summary>
        /// The music runs at this cutoff when no wave effect is active.
        /// </summary>
        protected const float MAX_LOW_PASS = 22000.0f;

        /// <summary>
        /// Constant values for the low pass wave crossing length
        /// </summary>
        protected const float LOW_PASS_STAY_TIME = 4.0f;

        /// <summary>
        /// Constant value indicating how many waves before the music pitches up
        /// </summary>
        protected const int MUSIC_PITCH_UP_WAVE_INTERVAL = 3;

        /// <summary>
        /// Each entry is the percentage of extra pitch for that many semitones, for example 12.246
        /// gives a ratio of 1.12246 for 2 semitones. Index 12 is 100, which is double speed, one
        /// octave up.
        /// </summary>
        protected static readonly float[] PITCH_SEMITONES = new float[] { 0.0f, 5.946f, 12.246f, 18.921f, 25.992f, 33.484f, 41.421f, 49.831f, 58.74f, 68.179f, 78.18f, 88.775f, 100.0f };

        //Constant menu music volume modifier
        protected const float MENU_MUSIC_VOLUME_MODIFIER = 0.7f;

        /// <summary>
        /// Audio mixer references
        /// </summary>
        protected static AudioMixer audioMixer;
        /// <summary>
        /// All three groups are taken from the one mixer loaded in LoadResources.
        /// </summary>
        protected static AudioMixerGroup standardMusicMixerGroup;
        protected static AudioMixerGroup inGameMixerGroup;
        /// <summary>
        /// Looked up here but not used by any of the music sources.
        /// </summary>
        protected static AudioMixerGroup soundEffectsMixerGroup;

        /// <summary>
        /// Audio source references
        /// </summary>
        protected static AudioSource menuMusicSource;
        /// <summary>
        /// This is the only source whose pitch changes with wave progress.
        /// </summary>
        protected static AudioSource inGameMusicSource;
        protected static AudioSource waveCompleteSource;
        /// <summary>
        /// Game over and wave complete play once; only the menu and in-game sources loop.
        /// </summary>
        protected static AudioSource gameOverSource;

        /// <summary>
        /// Audio clips stored within the manager
        /// </summary>
        protected static AudioClip menuMusic;
        /// <summary>
        /// Indexed by the current theme, so the order must match the theme indices: tropical,
        /// arctic, alien.
        /// </summary>
        protected static AudioClip[] inGameMusicClips;

        /// <summary>
        /// Root sound gameobject containing all audio sources
        /// </summary>
        protected GameObject soundParent;

        /// <summary>
        /// Timer instances that wait for a time before executing a callback
        /// </summary>
        protected static Meldelin.Timer fadeToGameMusicTimer;
        /// <summary>
        /// Also used for the game over pitch fade, so whichever starts later replaces the other.
        /// </summary>
        protected static Meldelin.Timer pitchIncreaseTimer;
        protected static Meldelin.Timer lowPassFadeTimer;
        /// <summary>
        /// Kept out of StopAllTimers, so the jingle's delayed menu restart outlives wave and menu
        /// changes.
        /// </summary>
        protected static Meldelin.Timer gameOverReplayTimer;

        //Audio volume update multiplier
        const float VOLUME_UPDATE_MOD = -50.0f;

        //Awake, creates the sound objects and subscribes to events
        private void Awake()
        {
            // Resources must be loaded before the sources are built, because the sources are given
            // the mixer groups.
            LoadResources();
            InitialiseMusic();

            //Subscribe to events
            Meldelin.EventSystem.Subscribe<FadeInGameMusicEvent>(OnFadeInGameMusic, this);
            Meldelin.EventSystem.Subscribe<RestartInGameMusicEvent>(OnInGameMusicRestarted, this);
            // Every handler uses the static sources, so all of them assume InitialiseMusic has
            // run.
            Meldelin.EventSystem.Subscribe<StartMenuMusicEvent>(OnStartMenuMusic, this);
            Meldelin.EventSystem.Subscribe<WaveFinishedEvent>(OnWaveFinished, this);
            Meldelin.EventSystem.Subscribe<GameOverEvent>(OnGameOver, this);
            Meldelin.EventSystem.Subscribe<MusicVolumeChangedEvent>(OnMusicVolumeChanged, this);
        }

        //Loads all audio and audio mixer resource data
        private void LoadResources()
        {
            //Audio mixer
            audioMixer = Resources.Load("Sound/Mixer") as AudioMixer;

            //Sound clips
            menuMusic = Resources.Load("Sound/Music/LANBEVIA_II_MenuTheme_LOOP") as AudioClip;
            // If a clip is missing, its slot is null and that theme plays nothing.
            inGameMusicClips = new AudioClip[] {
                Resources.Load("Sound/Music/LANBEVIA_II_MainGameLoop_TROPICAL_LOOP") as AudioClip,
                Resources.Load("Sound/Music/LANBEVIA_II_MainGameLoop_ARCTIC_LOOP") as AudioClip,
                Resources.Load("Sound/Music/LANBEVIA_II_MainGameLoop_ALIEN_LOOP") as AudioClip };

            //Audio mixer groups
            standardMusicMixerGroup = audioMixer.FindMatchingGroups("Standard Music")[0];
            // Each lookup takes the first match and throws if the mixer has no group of that name.
            inGameMixerGroup = audioMixer.FindMatchingGroups("In-Game Music")[0];
            soundEffectsMixerGroup = audioMixer.FindMatchingGroups("Sound Effects")[0];
        }

        //On play menu music event, play menu music and fade out in-game music
        private void OnStartMenuMusic(StartMenuMusicEvent e)
        {
            //Menu music plays already, return
            if (menuMusicSource.isPlaying)
            {
                // Keeps the menu loop from restarting when the event is published again.
                return;
            }

            //Either in game music is playing or there is no music at all, start menu music
            StopAllMusic();
            // StartMenuMusic stops everything again, so the StopAllMusic above is also done inside
            // it.
            StartMenuMusic();
        }

        // On fade in game music event, stop and start music
        private void OnFadeInGameMusic(FadeInGameMusicEvent e)
        {
            // Starts a cross-fade rather than switching straight away.
            FadeToInGameMusic();
        }

        //On restart in game music event, stop and start music
        private void OnInGameMusicRestarted(RestartInGameMusicEvent e)
        {
            //Stop in game music and start again
            StopAllMusic();
            // StartInGameMusic also resets the pitch and the filter, so any wave effects are lost.
            StartInGameMusic();
        }

        // On wave finished, increase pitch and play wave complete music/jingle
        private void OnWaveFinished(WaveFinishedEvent e)
        {
            //Prevents wave finish event on last wave
            if (Player.IsPlaying)
            {
                // Stopping first cancels any pitch rise or filter dip still running from the
                // previous wave.
                StopAllTimers();
                // The jingle plays on top of the in-game loop without stopping it.
                PlayWaveCompleteMusic();
                // Both effects are timers, so they overlap in time.
                CreateLowPassEffect();
                // This runs only every third wave; on other waves it returns early.
                IncreaseInGameMusicPitch();
            }
        }

        //On game over, stop in game music and set game over jingle to timer for restart of music
        private void OnGameOver(GameOverEvent e)
        {
            //Stop all timers, we don;'t want to restart in-game music or continue playing
            StopAllTimers();

            //Set in-game music to fade out faster
            FadeOutInGameMusic();
            // The jingle starts at once while the in-game music fades over one second.
            PlayGameOverMusic();
        }

        //Updates the volume of the music in the mixer
        private void OnMusicVolumeChanged(MusicVolumeChangedEvent e)
        {
            //Converts the value to -50 - 0, this is to get around the -80 - 20 range and getting linear volume change
            float vol = (1.0f - e.Value) * VOLUME_UPDATE_MOD;
            // Value 1 gives 0 dB, 0.5 gives -25 dB and 0 gives -50 dB. Both groups get the same
            // attenuation.
            standardMusicMixerGroup.audioMixer.SetFloat("StandardVolume", vol);
            // The exposed mixer parameter names must match these strings exactly.
            inGameMixerGroup.audioMixer.SetFloat("InGameVolume", vol);
        }

        //Creates all sound groups that parent each sound object
        private void InitialiseMusic()
        {
            //Create Root
            soundParent = new GameObject("Sound");

            //Menu music group
            GameObject menuMusicGroup = new GameObject("Menu Music", typeof(AudioSource));
            // Every music source sits under the one Sound root.
            menuMusicGroup.transform.SetParent(soundParent.transform);

            //Source setup
            menuMusicSource = menuMusicGroup.GetComponent<AudioSource>();
            // The menu and in-game sources loop; the jingles play once.
            menuMusicSource.loop = true;
            menuMusicSource.outputAudioMixerGroup = standardMusicMixerGroup;

            //In game music group
            GameObject inGameMusicGroup = new GameObject("In Game Music", typeof(AudioSource));
            inGameMusicGroup.transform.SetParent(soundParent.transform);

            //Source setup
            inGameMusicSource = inGameMusicGroup.GetComponent<AudioSource>();
            inGameMusicSource.loop = true;
            // Goes through the in-game group, so the low pass and in-game volume parameters affect
            // only this source.
            inGameMusicSource.outputAudioMixerGroup = inGameMixerGroup;

            //Game over group
            GameObject gameOverGroup = new GameObject("Game Over Music", typeof(AudioSource));
            gameOverGroup.transform.SetParent(soundParent.transform);

            //Source setup
            gameOverSource = gameOverGroup.GetComponent<AudioSource>();
            gameOverSource.outputAudioMixerGroup = standardMusicMixerGroup;
            // The clip is assigned once here; play calls only restart it.
            gameOverSource.clip = Resources.Load("Sound/Music/LANBEVIA_II_EndGameJingle") as AudioClip;

            //wave complete group
            GameObject waveGroup = new GameObject("Wave Complete Music", typeof(AudioSource));
            waveGroup.transform.SetParent(soundParent.transform);

            //Source setup
            waveCompleteSource = waveGroup.GetComponent<AudioSource>();
            waveCompleteSource.outputAudioMixerGroup = standardMusicMixerGroup;
            // Shares the standard group, so the wave low pass does not filter this jingle.
            waveCompleteSource.clip = Resources.Load("Sound/Music/LANBEVIA_II_WaveComplete") as AudioClip;
        }

        //Starts the menu music
        private void StartMenuMusic()
        {
            //Stop all sounds
            StopAllMusic();
            // StopAllMusic already stops these timers; calling it again does no harm.
            StopAllTimers();

            //Reset and play the menu music
            menuMusicSource.Stop();
            // Full menu volume is 0.7, which is also the starting point of the fade to in-game
            // music.
            menuMusicSource.volume = MENU_MUSIC_VOLUME_MODIFIER;
            menuMusicSource.pitch = 1.0f;
            menuMusicSource.clip = menuMusic;
            // The menu loop always starts from the beginning.
            menuMusicSource.Play();
        }

        //Fades from menu music to game music
        private void FadeToInGameMusic()
        {
            //Stop current timers
            StopAllTimers();

            //Set fade timer to fade out the menu music, then start the in-game music
            fadeToGameMusicTimer = Meldelin.Timer.CreateTimer(gameObject,
                                            STANDARD_FADE_TIME,
                                            StartInGameMusic,
                                            (float t, float nt) =>
                                            {
                                                // Volume falls in a straight line from 0.7 to 0 over
                                                // one second, for example 0.35 at the halfway point.
                                                menuMusicSource.volume = MENU_MUSIC_VOLUME_MODIFIER - (nt * MENU_MUSIC_VOLUME_MODIFIER);
                                                //In-game music volume is handled by the mixer and is hopefully synced up nice :/
                                            },
                                            true,
                                            true,
                                            false,
                                            false,
                                            true);
        }

        //Fades out the in-game music
        private void FadeOutInGameMusic()
        {
            //Stop current timers
            StopAllTimers();

            //Slow down music before return to menu
            float startPitch = inGameMusicSource.pitch;

            //Set fade timer to return the in-game music pitch to normal and fade out its volume
            pitchIncreaseTimer = Meldelin.Timer.CreateTimer(gameObject,
                                            STANDARD_FADE_TIME,
                                            () =>
                                            {
                                                // Sets the exact end values in case the last update
                                                // stopped short of nt = 1.
                                                inGameMusicSource.pitch = 1.0f;
                                                inGameMusicSource.volume = 0.0f;
                                            },
                                            (float t, float nt) =>
                                            {
                                                //Slow down pitch and volume
                                                inGameMusicSource.pitch = Mathf.Lerp(startPitch,
                                                                                     1.0f,
                                                                                     nt);

                                                // Volume falls from 1 to 0 while the pitch lerps
                                                // from its current value back to 1.
                                                inGameMusicSource.volume = 1.0f - nt;
                                            },
                                            true,
                                            true,
                                            false,
                                            false,
                                            true);
        }

        //Starts the in-game music for the current theme
        private void StartInGameMusic()
        {
            // Stopping everything clears the faded-out menu source.
            StopAllTimers();
            StopAllMusic();

            //Set volume and pitch to base
            inGameMusicSource.Stop();
            // The theme index must be in range 0 to 2, or this throws.
            inGameMusicSource.clip = inGameMusicClips[PlayerSettings.CurrentTheme];
            // Volume may be 0 after a game over fade, so it is restored here.
            inGameMusicSource.volume = 1.0f;
            inGameMusicSource.pitch = 1.0f;
            // Opens the filter fully, in case a wave dip was cut off part way.
            inGameMixerGroup.audioMixer.SetFloat("InGameLowPass", MAX_LOW_PASS);
            // The pitch is 1.0 and the filter open before Play, so there is no audible jump.
            inGameMusicSource.Play();
        }

        /// <summary>
        /// Creates the audio transitioning low pass fade effect for the in-game music track.
        /// </summary>
        private void CreateLowPassEffect()
        {
            //First timer goes from high -> low pass pitch fade, then goes back down with a timer
            lowPassFadeTimer = Meldelin.Timer.CreateTimer(gameObject,
                                            LOW_PASS_FADE_TIME,
                                            () =>
                                            {
                                                //First Timer complete
                                                inGameMixerGroup.audioMixer.SetFloat("InGameLowPass", MIN_LOW_PASS);
                                                // The stages run in a chain: 0.5 s down to 100 Hz, 4
                                                // s held there, then 0.5 s back up to 22 kHz. Each
                                                // stage replaces lowPassFadeTimer, so stopping it
                                                // cancels only the stage that is running.
                                                lowPassFadeTimer = Meldelin.Timer.CreateTimer(gameObject,
                                                                                LOW_PASS_STAY_TIME,
                                                                                () =>
                                                                                {
                                                                                    //Second timer complete, fade from low -> high pass again
                                                                                    lowPassFadeTimer = Meldelin.Timer.CreateTimer(gameObject,
                                                                                                                    LOW_PASS_FADE_TIME,
                                                                                                                    () =>
                                                                                                                    {
                                                                                                                        //Third timer complete, back to normal
                                                                                                                        inGameMixerGroup.audioMixer.SetFloat("InGameLowPass", MAX_LOW_PASS);
                                                                                                                    },
                                                                                                                    (float t, float nt) =>
                                                                                                                    {
                                                                                                                        //Update low pass
                                                                                                                        inGameMixerGroup.audioMixer.SetFloat("InGameLowPass", Mathf.Lerp(MIN_LOW_PASS, MAX_LOW_PASS, nt));
                                                                                                                    },
                                                                                                                    true,
                                                                                                                    true,
                                                                                                                    false,
                                                                                                                    false,
                                                                                                                    true);
                                                                                },
                                                                                null,
                                                                                true,
                                                                                false,
                                                                                false,
                                                                                false,
                                                                                true);
                                            },
                                            (float t, float nt) =>
                                            {
                                                //Update low pass
                                                inGameMixerGroup.audioMixer.SetFloat("InGameLowPass", Mathf.Lerp(MAX_LOW_PASS, MIN_LOW_PASS, nt));
                                            },
                                            true,
                                            true,
                                            false,
                                            false,
                                            true);
        }

        /// <summary>
        /// Increases the pitch of the in-game music depending on the number of waves completed
        /// </summary>
        private void IncreaseInGameMusicPitch()
        {
            //Get new wave number
            int newWave = EnemySpawnManager.CurrentWaveNumber + 1;

            //If next wave is one of the pitch changing intervals
            if(newWave % MUSIC_PITCH_UP_WAVE_INTERVAL != 0)
            {
                // Only waves 3, 6, 9 and so on raise the pitch.
                return;
            }

            //Get index
            int i = Mathf.Clamp(newWave / MUSIC_PITCH_UP_WAVE_INTERVAL, 0, PITCH_SEMITONES.Length - 1);

            //Create timer
            pitchIncreaseTimer = Meldelin.Timer.CreateTimer(gameObject,
                                            STANDARD_FADE_TIME,
                                            () =>
                                            {
                                                // Index 2 gives 1 + 12.246 / 100, a pitch of
                                                // 1.12246.
                                                inGameMusicSource.pitch = 1.0f + PITCH_SEMITONES[i] / 100.0f;
                                            },
                                            (float t, float nt) =>
                                            {
                                                //Raise pitch, from the last step's pitch (past the table's end, the last entry)
                                                inGameMusicSource.pitch = 1.0f + Mathf.Lerp(PITCH_SEMITONES[Mathf.Min(i, newWave / MUSIC_PITCH_UP_WAVE_INTERVAL - 1)] / 100.0f,
                                                                                     PITCH_SEMITONES[i] / 100.0f,
                                                                                     nt);
                                            },
                                            true,
                                            true,
                                            false,
                                            false,
                                            false);
        }

        //Plays the wave complete music at the end of each wave
        private void PlayWaveCompleteMusic()
        {
            // Restarts from the start if the jingle is already playing.
            waveCompleteSource.Play();
        }

        //Plays game over music
        private void PlayGameOverMusic()
        {
            //Play game over tune
            gameOverSource.Play();

            //Set timer to restart music after game over jingle completed
            gameOverReplayTimer = Meldelin.Timer.CreateTimer(gameObject, 10.0f, () =>
            {
                //If the player hasn't made another attempt before the tune finishes and the menu music hasn't already played (possible when waves are 10 seconds long apparently)
                if (!Player.IsPlaying && !menuMusicSource.isPlaying)
                {
                    // Goes back to the menu only if no new game has started and the menu music is
                    // not already playing.
                    StartMenuMusic();
                }
            }, null, true, true, false, false, false);
        }

        /// <summary>
        /// Stops all music immediately
        /// </summary>
        private void StopAllMusic()
        {
            menuMusicSource.Stop();
            inGameMusicSource.Stop();
            gameOverSource.Stop();
            waveCompleteSource.Stop();
            // Leaves the game over replay timer running.
            StopAllTimers();
        }

        //Stops the music fade timer if it exists
        protected static void StopFadeTimer()
        {
            //Stop timer if not null
            if (fadeToGameMusicTimer != null)
            {
                fadeToGameMusicTimer.StopTimer();
                // DestroyImmediate removes the timer component straight away, so no callback fires
                // after this.
                DestroyImmediate(fadeToGameMusicTimer);
                // Clearing the field lets the null check skip work on later calls.
                fadeToGameMusicTimer = null;
            }
        }

        //Stops the pitch increase timer is it exists
        protected static void StopPitchIncreaseTimer()
        {
            //Stop timer if not null
            if (pitchIncreaseTimer != null)
            {
                pitchIncreaseTimer.StopTimer();
                DestroyImmediate(pitchIncreaseTimer);
                pitchIncreaseTimer = null;
            }
        }

        //Stops the low pass fade timer if it exists
        protected static void StopLowPassFadeTimer()
        {
            //Stop timer if not null
            if (lowPassFadeTimer != null)
            {
                lowPassFadeTimer.StopTimer();
                DestroyImmediate(lowPassFadeTimer);
                lowPassFadeTimer = null;
            }
        }

        //Kills the game over music reset timer
        protected static void StopGameOverTimer()
        {
            //Stop timer if not null
            if (gameOverReplayTimer != null)
            {
                gameOverReplayTimer.StopTimer();
                DestroyImmediate(gameOverReplayTimer);
                gameOverReplayTimer = null;
            }
        }

        //Kills all music timers
        protected static void StopAllTimers()
        {
            //Stop timer if not null
            StopFadeTimer();
            StopPitchIncreaseTimer();
            // The game over timer is not stopped here.
            StopLowPassFadeTimer();
        }
    }
}
