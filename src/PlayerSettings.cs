using UnityEngine;
using Meldelin;
using System.Collections.Generic;

namespace IslandDefence {

    /// <summary>
    /// Static store for preferences. OnGameLoaded must run once before anything reads these values,
    /// since it restores them from PlayerPrefs and subscribes the handlers that apply changes.
    /// </summary>
    public class PlayerSettings {
        public static int[] HighScores = new int[Constants.NUM_THEMES];
        protected static Object Singleton;

        /// <summary>
        /// The current active theme of the game.
        /// </summary>
        /// <value> The id of the current theme. </value>
        public static int CurrentTheme { get; protected set; }

        /// <summary>
        /// Is the game running in fullscreen or not.
        /// </summary>
        /// <value> True if fullscreen, otherwise false. </value>
        public static bool Fullscreen { get; protected set; }

        /// <summary>
        ///  What resolution is the game currently set to run at.
        /// </summary>
        /// <value> The selected index of the resolution from the array. </value>
        public static int SelectedResolution { get; protected set; }

        /// <summary>
        /// Are edge scrolling boundaries for moving the camera enabled or disabled
        /// </summary>
        /// <value> True for enabled, false for disabled. </value>
        public static bool EdgeScrolling { get; protected set; }


        /// <summary>
        /// The volume of the music.
        /// </summary>
        /// <value> 0.0f being min and 1.0f being max. </value>
        public static float MusicVolume { get; protected set; }

        /// <summary>
        /// The volume of the sound effects.
        /// </summary>
        /// <value> 0.0f being min and 1.0f being max. </value>
        public static float SoundEffectVolume { get; protected set; }

        public static List<int> SavedSeeds { get; protected set; }

        public static void OnGameLoaded() {
            // A new object stands in as the subscriber identity for the static handlers, since a
            // static class has no instance to pass.
            Singleton = new Object();
            // Subscribing before the publishes below lets the handlers apply each restored value
            // and write it back to PlayerPrefs.
            SubscribeToEvents();

            // Read before the resolution event so that SetResolution uses the saved fullscreen
            // mode.
            Fullscreen = PlayerPrefs.GetInt(Constants.PREFERRED_FULLSCREEN_KEY, 1) == 1;
            // -1 means no resolution was saved, and in that case the current screen mode is kept;
            // so it is when the saved index is not in this display's list.
            int prefResIndex = PlayerPrefs.GetInt(Constants.PREFERRED_RESOLUTION_KEY, -1);
            if (prefResIndex > -1 && prefResIndex < Screen.resolutions.Length) {
                EventSystem.Publish(new ResolutionChangedEvent(prefResIndex));
            }
            // Stored values are clamped to each setting's range before use: water 0–1, shadows
            // 0–3, vsync 0–1, clouds 0–2.
            int prefWaterSetting = Mathf.Clamp(PlayerPrefs.GetInt(Constants.PREFERRED_WATER_KEY, 1), 0, 1);
            EventSystem.Publish(new WaterQualityChangedEvent(prefWaterSetting));

            int prefShadowSetting = Mathf.Clamp(PlayerPrefs.GetInt(Constants.PREFERRED_SHADOW_KEY, 3), 0, 3);
            EventSystem.Publish(new ShadowQualityChangedEvent(prefShadowSetting));

            int prefVSyncSetting = Mathf.Clamp(PlayerPrefs.GetInt(Constants.PREFERRED_VSYNC_KEY, 1), 0, 1);
            EventSystem.Publish(new VSyncChangedEvent(prefVSyncSetting == 1));


            int preferredCloudSetting = Mathf.Clamp(PlayerPrefs.GetInt(Constants.PREFERRED_CLOUD_KEY, 2), 0, 2);
            EventSystem.Publish(new CloudQualityChangedEvent(preferredCloudSetting));

            EdgeScrolling = PlayerPrefs.GetInt(Constants.PREFERRED_EDGE_SCROLLING, 1) == 1;

            // Restored before ThemeUpdatedEvent is published and before any wave payout or score
            // uses it as an index.
            CurrentTheme = PlayerPrefs.GetInt(Constants.THEME_KEY, 0);

            // Volumes are clamped to 0–1 here on load. The change handlers store whatever value
            // they receive.
            MusicVolume = Mathf.Clamp(PlayerPrefs.GetFloat(Constants.PREFERRED_MUSIC_VOLUME_KEY, 1.0f), 0.0f, 1.0f);
            EventSystem.Publish(new MusicVolumeChangedEvent(MusicVolume));

            SoundEffectVolume = Mathf.Clamp(PlayerPrefs.GetFloat(Constants.PREFERRED_SOUND_VOLUME_KEY, 1.0f), 0.0f, 1.0f);
            EventSystem.Publish(new SoundEffectVolumeChangedEvent(SoundEffectVolume));

            // Published last so that listeners see every other setting already restored.
            EventSystem.Publish(new ThemeUpdatedEvent(CurrentTheme));
            EventSystem.Publish(new PlayerSettingsLoadedEvent());
        }

        private static void SubscribeToEvents() {
            EventSystem.Subscribe<ResolutionChangedEvent>(OnResolutionChangedEvent, Singleton);
            EventSystem.Subscribe<WaterQualityChangedEvent>(OnWaterQualityChanged, Singleton);
            EventSystem.Subscribe<ShadowQualityChangedEvent>(OnShadowQualityChanged, Singleton);
            EventSystem.Subscribe<VSyncChangedEvent>(OnVSyncChanged, Singleton);
            EventSystem.Subscribe<FullscreenChangedEvent>(OnFullscreenChanged, Singleton);
            EventSystem.Subscribe<CycleThemeEvent>(OnCycleTheme, Singleton);
            EventSystem.Subscribe<EdgeScrollingUpdatedEvent>(OnEdgeScrollingUpdated, Singleton);
            EventSystem.Subscribe<CloudQualityChangedEvent>(OnCloudQualityChanged, Singleton);
            EventSystem.Subscribe<MusicVolumeChangedEvent>(OnMusicVolumeChanged, Singleton);
            EventSystem.Subscribe<SoundEffectVolumeChangedEvent>(OnSoundEffectVolumeChanged, Singleton);
        }

        private static void OnResolutionChangedEvent(ResolutionChangedEvent e) {
            var res = Screen.resolutions[e.ResolutionIndex];
            // Applies the chosen entry's size and refresh rate together with the current
            // fullscreen flag.
            Screen.SetResolution(res.width, res.height, Fullscreen, res.refreshRate);
            SelectedResolution = e.ResolutionIndex;
            PlayerPrefs.SetInt(Constants.PREFERRED_RESOLUTION_KEY, e.ResolutionIndex);
        }

        private static void OnWaterQualityChanged(WaterQualityChangedEvent e) {
            PlayerPrefs.SetInt(Constants.PREFERRED_WATER_KEY, e.QualityLevel);
            // Actual quality level change requested happens in the water system itself
        }

        private static void OnShadowQualityChanged(ShadowQualityChangedEvent e) {
            PlayerPrefs.SetInt(Constants.PREFERRED_SHADOW_KEY, e.QualityLevel);
            // A level outside 0–3 is still saved, but the shadow settings stay unchanged.
            switch (e.QualityLevel) {
                case 0: // Off
                    QualitySettings.shadows = ShadowQuality.Disable;
                    break;
                case 1: // Low
                    QualitySettings.shadows = ShadowQuality.All;
                    QualitySettings.shadowResolution = ShadowResolution.Medium;
                    QualitySettings.shadowDistance = 400.0f;
                    break;
                case 2: // Medium
                    QualitySettings.shadows = ShadowQuality.All;
                    QualitySettings.shadowResolution = ShadowResolution.High;
                    QualitySettings.shadowDistance = 600.0f;
                    break;
                case 3: // High
                    QualitySettings.shadows = ShadowQuality.All;
                    QualitySettings.shadowResolution = ShadowResolution.VeryHigh;
                    QualitySettings.shadowDistance = 1000.0f;
                    break;
            }
        }

        private static void OnVSyncChanged(VSyncChangedEvent e) {
            PlayerPrefs.SetInt(Constants.PREFERRED_VSYNC_KEY, e.Enabled ? 1 : 0);
            // A value of 1 waits for every vertical blank, and 0 turns vsync off.
            QualitySettings.vSyncCount = e.Enabled ? 1 : 0;
        }

        private static void OnFullscreenChanged(FullscreenChangedEvent e) {
            PlayerPrefs.SetInt(Constants.PREFERRED_FULLSCREEN_KEY, e.Value ? 1 : 0);
            Fullscreen = e.Value;
            // Toggling fullscreen keeps the current screen resolution and changes only the mode.
            var res = Screen.currentResolution;
            Screen.SetResolution(res.width, res.height, Fullscreen, res.refreshRate);
        }

        private static void OnCycleTheme(CycleThemeEvent e) {
            // Cycling wraps at both ends. With 3 themes, stepping back from 0 gives 2 and stepping
            // forward from 2 gives 0.
            CurrentTheme += e.Direction;
            if (CurrentTheme < 0) {
                CurrentTheme = Constants.NUM_THEMES - 1;
            }

            if (CurrentTheme >= Constants.NUM_THEMES) {
                CurrentTheme = 0;
            }
            
            PlayerPrefs.SetInt(Constants.THEME_KEY, CurrentTheme);
            // Saved before publishing so that listeners reacting to the new theme find it already
            // stored.
            EventSystem.Publish(new ThemeUpdatedEvent(CurrentTheme));
        }

        private static void OnEdgeScrollingUpdated(EdgeScrollingUpdatedEvent e) {
            EdgeScrolling = e.Enabled;
            PlayerPrefs.SetInt(Constants.PREFERRED_EDGE_SCROLLING, e.Enabled ? 1 : 0);
        }

        private static void OnCloudQualityChanged(CloudQualityChangedEvent e) {
            PlayerPrefs.SetInt(Constants.PREFERRED_CLOUD_KEY, e.QualityLevel);
        }

        private static void OnMusicVolumeChanged(MusicVolumeChangedEvent e) {
            MusicVolume = e.Value;
            PlayerPrefs.SetFloat(Constants.PREFERRED_MUSIC_VOLUME_KEY, e.Value);
        }

        private static void OnSoundEffectVolumeChanged(SoundEffectVolumeChangedEvent e) {
            SoundEffectVolume = e.Value;
            PlayerPrefs.SetFloat(Constants.PREFERRED_SOUND_VOLUME_KEY, e.Value);
        }
    }

    /// <summary>
    /// Called once as soon as the player settings have been loaded
    /// </summary>
    public class PlayerSettingsLoadedEvent : Meldelin.Event {

    }

}
