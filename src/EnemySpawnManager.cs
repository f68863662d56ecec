/*
 * Runs the wave loop and the enemies in it. Awake loads enemy prefabs by name, creates two
 * PathSpawnTimer objects (element 0 for ground spawns, element 1 for air) and subscribes to the
 * game events. A StartWaveEvent generates a wave and hands its ground and air lists to the timers.
 * The timers send SpawnEnemyEvent back, and each enemy is instantiated on EnemyPathManager's
 * ground path. LateUpdate publishes WaveFinishedEvent once the timers are done and no enemy
 * remains, which schedules the next StartWaveEvent 4 seconds later. Despawned enemies cost lives
 * until GameOverEvent, and the static gameOverCalled flag halts the loop.
 */
using Meldelin;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace IslandDefence
{
    public class EnemySpawnManager : LANBEVIAGameObject
    {
        /// <summary>
        /// Parent of every spawned enemy; its child count tells LateUpdate whether any are still
        /// present.
        /// </summary>
        protected static GameObject enemyParent;
        protected static List<PathSpawnTimer> spawnTimers;

        // Resources
        public static Dictionary<string, GameObject> EnemyPrefabs { get; protected set; }


        // State
        public static int CurrentWaveNumber { get; protected set; }
        public static WaveDefinition CurrentWave { get; protected set; }
        /// <summary>
        /// True while no wave is running; it keeps WaveFinishedEvent to one per wave.
        /// </summary>
        protected static bool waveFinished;
        protected static bool gameOverCalled;

        // How many enemies have made it past the player
        public static int LivesRemaining { get; protected set; }

        public static Vector3 AirSpawnStartPoint { get; protected set; }

        // Effects
        protected static ParticleSystem groundDespawnSystem;
        protected static ParticleSystem airDespawnSystem;

        protected void Awake()
        {
            enemyParent = new GameObject("Enemies");
            EnemyPrefabs = new Dictionary<string, GameObject>();

            GameObject[] enemyPrefabs = Resources.LoadAll<GameObject>("Prefabs/Enemies");

            foreach (GameObject prefab in enemyPrefabs)
            {
                // Keyed by prefab name, since SpawnEnemy looks enemies up by SpawnDefinition name
                // strings. Two prefabs with the same name make Dictionary.Add throw.
                EnemyPrefabs.Add(prefab.name, prefab);
            }

            // Create spawn timer
            GameObject spawnTimersParent = new GameObject("Spawn Timers");
            spawnTimers = new List<PathSpawnTimer>();
            // List order matters: OnWaveStarted sends ground spawns to element 0 and air spawns to
            // element 1.
            PathSpawnTimer groundSpawn = new GameObject("Ground Spawner", typeof(PathSpawnTimer)).GetComponent<PathSpawnTimer>();
            groundSpawn.transform.parent = spawnTimersParent.transform;
            groundSpawn.DesignatedPathIndex = 0;
            spawnTimers.Add(groundSpawn);

            PathSpawnTimer airSpawn = new GameObject("Air Spawner", typeof(PathSpawnTimer)).GetComponent<PathSpawnTimer>();
            airSpawn.transform.parent = spawnTimersParent.transform;
            airSpawn.DesignatedPathIndex = 0;
            spawnTimers.Add(airSpawn);

            // Create despawn systems
            groundDespawnSystem = Instantiate(Resources.Load<GameObject>("Prefabs/Effects/Ground Despawn Effect")).GetComponent<ParticleSystem>();
            airDespawnSystem = Instantiate(Resources.Load<GameObject>("Prefabs/Effects/Air Despawn Effect")).GetComponent<ParticleSystem>();
            // Stopped until OnEnemyDespawned plays them, so they only show when an enemy exits.
            groundDespawnSystem.Stop();
            airDespawnSystem.Stop();

            // Set game state to no wave going on
            waveFinished = true;
            // -1 means no wave yet; the first OnWaveStarted increments it to 0.
            CurrentWaveNumber = -1;

            // Init events
            EventSystem.Subscribe<StartWaveEvent>(OnWaveStarted, this);
            EventSystem.Subscribe<WaveFinishedEvent>(OnWaveFinished, this);
            EventSystem.Subscribe<SpawnEnemyEvent>(OnSpawnEnemy, this);
            EventSystem.Subscribe<GameOverEvent>(OnGameOver, this);
            EventSystem.Subscribe<ClearEverythingEvent>(OnClearEverything, this);
            EventSystem.Subscribe<StartGameEvent>(OnStartGame, this);
            EventSystem.Subscribe<EnemyDespawnedEvent>(OnEnemyDespawned, this);
        }

        /// <summary>
        /// A wave ends only when both timers have run out of definitions and no enemy is left under
        /// enemyParent. A wave with empty spawn lists therefore ends on the first LateUpdate after
        /// it starts.
        /// </summary>
        protected void LateUpdate()
        {
            // Check it the end of a wave has been reached
            if (!waveFinished && enemyParent.transform.childCount == 0 && spawnTimers.TrueForAll(pst => IsSpawnTimerFinished(pst)))
            {
                waveFinished = true;
                EventSystem.Publish(new WaveFinishedEvent());
            }
        }

        protected void OnStartGame(StartGameEvent e)
        {
            LivesRemaining = Constants.STARTING_LIVES;

            // A WaveOverride of 5 gives 4 here, and the next OnWaveStarted raises it to 5; values
            // below 1 give -1, the normal start.
            CurrentWaveNumber = Mathf.Clamp(Player.WaveOverride - 1, -1, 10000);

            // After 0.1 s, an overridden start grants one share of credits per earlier wave. A
            // share is the product of CREDITS_PER_WAVE and the theme modifier, truncated, so a
            // product of 12.5 at wave 4 gives 4 × 12 = 48.
            Timer.CreateTimer(gameObject, 0.1f, () =>
            {
                if (CurrentWaveNumber > -1)
                {
                    Player.AddResources(CurrentWaveNumber * (int)(Constants.CREDITS_PER_WAVE * Constants.CREDIT_DIFFICULTY_MODIFIER[PlayerSettings.CurrentTheme]));
                }
            });

            gameOverCalled = false;

            // Relies on EnemyPathManager having already set the exit points from the generated
            // map.
            groundDespawnSystem.transform.position = EnemyPathManager.GroundExitPoint;
            airDespawnSystem.transform.position = EnemyPathManager.AirExitPoint;
        }

        protected void OnEnemyDespawned(EnemyDespawnedEvent e)
        {
            // Play despawn effect
            if (e.Target.IsFlying)
            {
                airDespawnSystem.Play(true);
            }
            else
            {
                groundDespawnSystem.Play(true);
            }

            PlayDespawnSound(e.Target);

            // Player lives has been reduced
            LivesRemaining -= e.Target.DamageDealt;

            // Game Over
            if (LivesRemaining <= 0)
            {
                LivesRemaining = 0;
                EventSystem.Publish(new GameOverEvent());
            }
        }

        protected void OnWaveStarted(StartWaveEvent e)
        {
            // Drops the event after a game over or while the player isn't playing, which also
            // discards a StartWaveEvent already queued by OnWaveFinished.
            if (gameOverCalled || !Player.IsPlaying)
            {
                return;
            }

            gameOverCalled = false;

            CurrentWaveNumber++;

            CurrentWave = WaveGenerator.GenerateWave();

            // Cleared before the timers start so that LateUpdate begins watching this wave.
            waveFinished = false;

            spawnTimers[0].SetSpawnDefinitionsAndStart(CurrentWave.GroundSpawns);
            spawnTimers[1].SetSpawnDefinitionsAndStart(CurrentWave.AirSpawns);

            EventSystem.Publish(new WaveStartedEvent());
        }

        protected void OnWaveFinished(WaveFinishedEvent e)
        {
            if (!gameOverCalled)
            {
                // The 4 s break is requested with unscaledTime set. OnWaveStarted checks the
                // game-over flag again when it fires.
                Timer.CreateTimer(gameObject, 4f, () => EventSystem.Publish(new StartWaveEvent()), unscaledTime: true);
            }
        }

        protected void OnSpawnEnemy(SpawnEnemyEvent e)
        {
            SpawnEnemy(e.PathIndex, e.EnemyName, e.Level);
        }

        protected void OnGameOver(GameOverEvent e)
        {
            // Set flag to stop delayed things
            gameOverCalled = true;

            // Disable all enemies
            Enemy[] enemies = FindObjectsOfType<Enemy>();
            foreach (var enemy in enemies)
            {
                enemy.Disable();
            }

            // Stop all spawn timers
            foreach (var timer in spawnTimers)
            {
                timer.ForceStop();
            }
        }

        protected void OnClearEverything(ClearEverythingEvent e)
        {
            // Setting the game-over flag here too means no pending wave starts after the clear.
            gameOverCalled = true;

            // Destroy all enemies
            Enemy[] enemies = FindObjectsOfType<Enemy>();
            foreach (var enemy in enemies)
            {
                enemy.RemoveFromGame();
            }

            // Stop and remove all spawn timers
            foreach (var timer in spawnTimers)
            {
                timer.ForceStop();
                // Destroys the PathSpawnTimer components after stopping their timers.
                Destroy(timer);
            }

        }

        /// <summary>
        /// Throws UnityException for a name with no prefab. Every enemy starts at the first corner
        /// of the shared ground path and is given that same path object, so SelectedGroundPath must
        /// be set.
        /// </summary>
        protected void SpawnEnemy(int pathIndex, string enemyName, int level)
        {
            if (!EnemyPrefabs.ContainsKey(enemyName))
            {
                throw new UnityException("Could not find enemy prefab with name " + enemyName);
            }

            // Go down path
            NavMeshPath path = EnemyPathManager.SelectedGroundPath;

            // Instantiate enemy
            GameObject enemyObject = Instantiate(EnemyPrefabs[enemyName], path.corners[0], Quaternion.identity, enemyParent.transform);
            Enemy enemy = enemyObject.GetComponent<Enemy>();
            enemy.SetPath(path);
            enemy.SetLevel(level);
        }

        protected bool IsSpawnTimerFinished(PathSpawnTimer pst)
        {
            return pst.FinishedSpawning;
        }

        /// <summary>
        /// Called by EnemyPathManager.UpdatePath when the route changes, so enemies under
        /// enemyParent switch to the new path during a wave.
        /// </summary>
        public static void UpdateEnemyPaths()
        {
            foreach (Enemy enemy in enemyParent.GetComponentsInChildren<Enemy>())
            {
                enemy.SetPath(EnemyPathManager.SelectedGroundPath);
            }
        }

        protected void PlayDespawnSound(Enemy e)
        {
            // The name from GetNameWithoutClone is trimmed and matched exactly against
            // Constants.LargeEnemyNames; either sound plays at the world origin.
            string name = e.gameObject.GetNameWithoutClone().Trim();

            if (System.Array.IndexOf(Constants.LargeEnemyNames, name) > -1)
            {
                SoundEffectManager.PlaySound(SoundEffectName.EnemyExitLarge, Vector3.zero);
            }
            else
            {
                SoundEffectManager.PlaySound(SoundEffectName.EnemyExitStandard, Vector3.zero);
            }
        }
    }
}
