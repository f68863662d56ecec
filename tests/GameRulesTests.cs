/*
 * Scene tests for the rules behind the player's state and the interface: credits and score,
 * settings loaded from PlayerPrefs, modal dialogs, wave generation by wave number, and
 * achievements unlocked from kill and cash counts. Most tests set PlayerPrefs or static state
 * first. They then call LoadSettings, publish game events or call static managers, and read the
 * results back through static properties.
 */
using System.Collections.Generic;
using System.Linq;
using Meldelin;
using UnityEngine;
using Xunit;

namespace IslandDefence.Tests
{
    public class PlayerTests : SceneTest
    {
        [Fact]
        public void CreditsOnlyMoveInPlayAndAnOverdraftThrows()
        {
            LoadSettings();
            new GameObject("Player", typeof(Player));
            // Clearing takes the player out of play, so the AddResources call below is expected to
            // change nothing until a game starts.
            EventSystem.Publish(new ClearEverythingEvent());
            Player.AddResources(100);
            Assert.Equal(0, Player.Resources);

            // Starting a game is expected to set the credits to 250, with no trace of the ignored
            // 100.
            EventSystem.Publish(new StartGameEvent());
            Assert.Equal(250, Player.Resources);
            Assert.True(Player.CanAfford(250));
            Assert.False(Player.CanAfford(251));

            // An overdraft throws and leaves the balance as it was, while an affordable removal of
            // 50 takes it from 250 to 200.
            Assert.Throws<UnityException>(() => Player.RemoveResources(300));
            Assert.Equal(250, Player.Resources);
            Player.RemoveResources(50);
            Assert.Equal(200, Player.Resources);
        }

        [Fact]
        public void ScoreIsScaledByTheTheme()
        {
            // With theme 2 saved, a score of 10 is expected to be recorded as 20.
            PlayerPrefs.SetInt(Constants.THEME_KEY, 2);
            LoadSettings();
            new GameObject("Player", typeof(Player));
            EventSystem.Publish(new ClearEverythingEvent());
            EventSystem.Publish(new StartGameEvent());

            Player.AddScore(10);

            Assert.Equal(20, Player.PlayerScore);
        }
    }

    public class PlayerSettingsTests : SceneTest
    {
        [Fact]
        public void SavedValuesAreRestoredAndClamped()
        {
            PlayerPrefs.SetInt(Constants.PREFERRED_SHADOW_KEY, 9);
            PlayerPrefs.SetInt(Constants.PREFERRED_CLOUD_KEY, -4);
            PlayerPrefs.SetFloat(Constants.PREFERRED_MUSIC_VOLUME_KEY, 3f);
            PlayerPrefs.SetFloat(Constants.PREFERRED_SOUND_VOLUME_KEY, 0.25f);
            PlayerPrefs.SetInt(Constants.PREFERRED_EDGE_SCROLLING, 0);
            PlayerPrefs.SetInt(Constants.PREFERRED_RESOLUTION_KEY, 0);

            // Each saved value is read and clamped. Shadow 9 becomes 3, cloud -4 becomes 0 and
            // music 3 becomes 1, while sound 0.25 is in range and kept. The clamped ints are
            // expected back in PlayerPrefs.
            LoadSettings();

            Assert.Equal(3, PlayerPrefs.GetInt(Constants.PREFERRED_SHADOW_KEY));
            Assert.Equal(0, PlayerPrefs.GetInt(Constants.PREFERRED_CLOUD_KEY));
            Assert.Equal(1f, PlayerSettings.MusicVolume);
            Assert.Equal(0.25f, PlayerSettings.SoundEffectVolume);
            Assert.False(PlayerSettings.EdgeScrolling);
            Assert.Equal(Screen.resolutions[0].width, Screen.width);
        }

        [Fact]
        public void ASavedResolutionThisDisplayLacksKeepsTheScreenAndTheRestLoads()
        {
            int width = Screen.width;
            // An index equal to the resolution count points one past the last entry. It must leave
            // the screen width as it was, without stopping the other settings from loading.
            PlayerPrefs.SetInt(Constants.PREFERRED_RESOLUTION_KEY, Screen.resolutions.Length);
            PlayerPrefs.SetInt(Constants.PREFERRED_EDGE_SCROLLING, 0);

            LoadSettings();

            Assert.Equal(width, Screen.width);
            Assert.False(PlayerSettings.EdgeScrolling);
        }
    }

    public class DialogTests : SceneTest
    {
        [Fact]
        public void AConfirmReleasesTheBackKeyAndADialogItOpensStaysOpen()
        {
            BuildScene(112);
            ModalController modal = Object.FindObjectOfType<ModalController>();
            int cancelled = 0;
            ModalController.ShowModal("First", "Yes", () => { }, "No", () => cancelled++);
            // Confirming closes the dialog, so a back-key press on the next frame must not reach
            // its cancel action.
            modal.ConfirmButton.onClick.Invoke();
            Input.Press("Pause Menu");
            Frames(1);
            Assert.Equal(0, cancelled);

            // The confirm action opens a second dialog, and that dialog must outlast the confirm
            // that launched it, showing Second.
            ModalController.ShowModal("First", "Yes", () => ModalController.ShowModal("Second", "Yes", null, "No"), "No");
            modal.ConfirmButton.onClick.Invoke();
            Assert.True(ModalController.ModalOpen);
            Assert.Equal("Second", modal.Content.text);
        }
    }

    public class WaveGeneratorTests : SceneTest
    {
        private static WaveDefinition Wave(int number)
        {
            // Sets the wave number through SetStatic before generating, so each call yields the
            // wave for that number.
            SetStatic(typeof(EnemySpawnManager), "CurrentWaveNumber", number);
            return WaveGenerator.GenerateWave();
        }

        private static IEnumerable<SpawnDefinition> All(WaveDefinition wave)
        {
            // A missing ground or air array counts as empty, so waves without air spawns still
            // enumerate.
            return (wave.GroundSpawns ?? new SpawnDefinition[0]).Concat(wave.AirSpawns ?? new SpawnDefinition[0]);
        }

        [Fact]
        public void WavesGrowWithinLevelsAndKnownEnemies()
        {
            var ground = new[] { "Scout", "Tank", "Disruptor", "Dreadnought" };
            var air = new[] { "Copter", "Jet", "StealthDrone", "FlyingFortress" };
            int previous = 0;
            // Samples every fifth wave from 0 to 60, and each total spawn count must be at least
            // the one before it.
            for (int number = 0; number <= 60; number += 5)
            {
                WaveDefinition wave = Wave(number);
                Assert.NotEmpty(wave.GroundSpawns);
                Assert.All(wave.GroundSpawns, s => Assert.Contains(s.Name.ToString(), ground));
                Assert.All(wave.AirSpawns ?? new SpawnDefinition[0], s => Assert.Contains(s.Name.ToString(), air));
                Assert.All(All(wave), s => Assert.InRange(s.Level, 0, 4));
                Assert.All(All(wave), s => Assert.True(s.SpawnTimeout > 0));
                int total = All(wave).Count();
                Assert.True(total >= previous, "wave " + number + " is smaller than the one before");
                previous = total;
            }
            // Air units are expected by wave 10, and wave 40 must carry a higher total of levels
            // than wave 5.
            Assert.NotEmpty(Wave(10).AirSpawns);
            Assert.True(All(Wave(40)).Sum(s => s.Level) > All(Wave(5)).Sum(s => s.Level));
        }
    }

    public class StatManagerTests : SceneTest
    {
        [Fact]
        public void KillAndCashAchievementsUnlockOnceAtTheirThresholds()
        {
            var unlocked = new List<string>();
            var owner = new GameObject("Listener");
            EventSystem.Subscribe<UnlockAchievementEvent>(e => unlocked.Add(e.AchievementName), owner);

            // Each kill passes an amount of 10. From these 260 kills the test expects only the two
            // kill achievements, each once and in order.
            for (int i = 0; i < 260; i++)
            {
                StatManager.OnEnemyDestroyed(10);
            }
            Assert.Equal(new[] { Constants.ACHIEVEMENT_100_ENEMIES, Constants.ACHIEVEMENT_250_ENEMIES }, unlocked);

            unlocked.Clear();
            // One kill carrying LOTS_OF_CASH_AMOUNT unlocks the cash achievement, and the next
            // kill must not repeat it.
            StatManager.OnEnemyDestroyed(Constants.LOTS_OF_CASH_AMOUNT);
            StatManager.OnEnemyDestroyed(10);
            Assert.Equal(new[] { Constants.ACHIEVEMENT_LOTS_OF_CASH }, unlocked);
            // 260 plus 2 kills make 262, so the stored total is expected to start from zero in
            // each test.
            Assert.Equal(262, PlayerPrefs.GetInt(Constants.TOTAL_ENEMIES_DESTROYED_KEY));
        }
    }
}
