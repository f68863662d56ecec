/*
 * Feeds one list of spawn definitions to the enemy spawner in order, publishing one
 * SpawnEnemyEvent per timer expiry. SetSpawnDefinitionsAndStart resets the index and waits 7 s.
 * Each expiry spawns the current definition, advances the index and then waits for the next
 * definition's SpawnTimeout, so later timeouts of 2 and 3 give spawns at 7, 9 and 12 s.
 */
using Meldelin;
using UnityEngine;

namespace IslandDefence
{
    public class PathSpawnTimer : LANBEVIAGameObject
    {
        protected Timer spawnTimer;
        protected SpawnDefinition[] spawnDefinitions;
        protected int currentSpawnIndex;

        public bool FinishedSpawning
        {
            get
            {
                // A null or empty list counts as finished, so the timer is never started for it.
                return spawnDefinitions == null || !(currentSpawnIndex < spawnDefinitions.Length);
            }
        }

        public int DesignatedPathIndex { get; set; }

        protected void Awake()
        {
            spawnTimer = Timer.CreateTimer(gameObject, 1f, OnSpawnTimerFinished, repeating: false, startImmediately: false);
        }

        public void SetSpawnDefinitionsAndStart(SpawnDefinition[] spawnDefinitions)
        {
            this.spawnDefinitions = spawnDefinitions;
            currentSpawnIndex = 0;

            RestartSpawnTimer(true);
        }

        protected void OnSpawnTimerFinished()
        {
            SpawnDefinition curDef = spawnDefinitions[currentSpawnIndex];

            EventSystem.Publish(new SpawnEnemyEvent(DesignatedPathIndex, curDef.Name.ToString(), curDef.Level));
            currentSpawnIndex++;
            RestartSpawnTimer();
        }

        protected void RestartSpawnTimer(bool onWaveStart = false)
        {
            if (!FinishedSpawning)
            {
                // At the start of a new wave there is a bigger delay before the enemies start spawning
                if (onWaveStart)
                {
                    spawnTimer.Timeout = 7f;
                }
                else
                {
                    spawnTimer.Timeout = spawnDefinitions[currentSpawnIndex].SpawnTimeout;
                }

                spawnTimer.StartTimer(doNotRestartIfRunning: true);
            }
        }

        public void ForceStop()
        {
            spawnTimer.StopTimer();
        }
    }
}
