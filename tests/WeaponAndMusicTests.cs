/*
 * Tests that run real game frames through the SceneTest helpers: each builds or assembles a scene,
 * pushes game state by publishing events and setting static properties, steps frames, then checks
 * what the game objects show and that no exception or error was logged. WaitForEnemy polls the
 * live enemies once per frame, so the weapon test ends as soon as any enemy is damaged or slowed.
 * The music test depends on its order: the start click, then wave ends with rising wave numbers,
 * then game over.
 */
using Meldelin;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Audio;
using Xunit;

namespace IslandDefence.Tests
{
    /// <summary>
    /// Every weapon type against a live enemy on the route of map 112, and the music through a game,
    /// in the start's scene.
    /// </summary>
    public class WeaponAndMusicTests : SceneTest
    {
        /// <summary>Runs frames until some enemy meets the condition (null after 4000 frames).</summary>
        private static Enemy WaitForEnemy(System.Func<Enemy, bool> done)
        {
            // At the default step of 1/30 s, 4000 frames is about 133 seconds of steps.
            for (int i = 0; i < 4000; i++)
            {
                Frames(1);
                // Enemies are looked up again after every frame because they spawn and die while
                // frames run; the first one in the returned order that passes the condition is
                // returned.
                foreach (Enemy enemy in Object.FindObjectsOfType<Enemy>())
                {
                    if (done(enemy))
                    {
                        return enemy;
                    }
                }
            }
            return null;
        }

        [Theory]
        [InlineData("Gun Tower", 1)]
        [InlineData("Flak Tower", 3)]
        [InlineData("Laser Tower", 1)]
        [InlineData("Missile Tower", 1)]
        [InlineData("Mortar Tower", 1)]
        [InlineData("Temporal Tower", 1)]
        public void EachWeaponTypeFindsAimsAtAndHitsItsTarget(string towerName, int firstWave)
        {
            BuildScene(112);
            // The flak tower starts at wave 3, the others at wave 1; the override is set back to 0
            // once the wait ends, before the asserts, so it is cleared whether or not an enemy was
            // hit.
            Player.WaveOverride = firstWave;
            EventSystem.Publish(new StartGameEvent());
            EventSystem.Publish(new GameSpeedChangedEvent(3));
            Player.AddResources(1000);
            // The tower stands at x 212, z 144, at the ground height there, near the route of map
            // 112.
            var tower = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Buildings/" + towerName),
                new Vector3(212f, MapController.GetHeightAt(212f, 144f), 144f), Quaternion.identity).GetComponent<Tower>();
            tower.Place();
            EventSystem.Publish(new BuildingPlacedEvent(tower));

            bool slows = towerName == "Temporal Tower";
            // The temporal tower counts as having hit when an agent's speed drops below its
            // level's speed; every other tower counts when health drops below its maximum.
            Enemy hit = WaitForEnemy(e => slows ? e.GetComponent<NavMeshAgent>().speed < e.CurrentLevel.Speed
                : e.Health < e.CurrentLevel.MaxHealth);
            Player.WaveOverride = 0;

            Assert.True(hit != null, towerName + " never touched an enemy");
            Assert.Equal(0, Debug.ExceptionCount + Debug.ErrorCount);
        }

        [Fact]
        public void ATurretThatDoesNotIdleHoldsStillWithoutATargetAndAimsWithOne()
        {
            var turret = new GameObject("Turret");
            turret.SetActive(false);
            Transform yaw = new GameObject("Yaw Axis").transform;
            yaw.SetParent(turret.transform);
            var rotator = turret.AddComponent<WeaponRotator>();
            rotator.IdleAnimate = false;
            rotator.YawAxis = yaw;
            turret.SetActive(true);
            // With no target and idling off, the rotator must not report InPosition.
            Frames(2);
            Assert.False(rotator.InPosition);

            // Straight ahead of the axis, which a speed of 0 holds still.
            rotator.Target = new GameObject("Target").transform;
            rotator.Target.position = new Vector3(0f, 0f, 10f);
            Frames(1);
            Assert.True(rotator.InPosition);
            Assert.Equal(0, Debug.ExceptionCount);
        }

        [Fact]
        public void MusicFadesToTheGameRisesEveryThirdWaveDipsAtWaveEndAndEndsWithAJingle()
        {
            BuildScene(112);
            AudioSource menu = GameObject.Find("Menu Music").GetComponent<AudioSource>();
            AudioSource inGame = GameObject.Find("In Game Music").GetComponent<AudioSource>();
            AudioMixer mixer = Resources.Load<AudioMixer>("Sound/Mixer");
            Assert.True(menu.isPlaying);
            Assert.False(inGame.isPlaying);

            Click("Canvas/Menu/New Game Menu(Clone)/Start Button");
            Frames(150);
            Assert.True(inGame.isPlaying);
            // After 150 frames, the menu music counts as faded once it has stopped or its volume
            // is under 0.05.
            Assert.True(!menu.isPlaying || menu.volume < 0.05f);

            // The wave number is set directly before each WaveFinishedEvent: after wave 1 the
            // pitch must still be 1, and after wave 2 it must be above 1.
            SetStatic(typeof(EnemySpawnManager), "CurrentWaveNumber", 1);
            EventSystem.Publish(new WaveFinishedEvent());
            Frames(30);
            Assert.True(GameObject.Find("Wave Complete Music").GetComponent<AudioSource>().isPlaying);
            // A low-pass cutoff under 22000 shows that the wave-end dip was applied.
            Assert.True(mixer.GetFloat("InGameLowPass", out float lowPass) && lowPass < 22000f);
            Frames(150);
            Assert.Equal(1f, inGame.pitch);

            SetStatic(typeof(EnemySpawnManager), "CurrentWaveNumber", 2);
            EventSystem.Publish(new WaveFinishedEvent());
            Frames(150);
            Assert.True(inGame.pitch > 1f);

            EventSystem.Publish(new GameOverEvent());
            Frames(10);
            Assert.True(GameObject.Find("Game Over Music").GetComponent<AudioSource>().isPlaying);
            Assert.Equal(0, Debug.ExceptionCount + Debug.ErrorCount);
        }
    }
}
