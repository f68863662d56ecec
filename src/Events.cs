/*
 * Types for the wave loop: SpawnEnemyEvent carries the path index, enemy name and level from
 * PathSpawnTimer to EnemySpawnManager, and WaveDefinition holds a wave's ground and air spawn
 * lists.
 */
using Meldelin;
using UnityEngine;
using UnityEngine.AI;

namespace IslandDefence
{
    public class SpawnEnemyEvent : Event
    {
        public SpawnEnemyEvent(int pathIndex, string enemyName, int level)
        {
            PathIndex = pathIndex;
            EnemyName = enemyName;
            Level = level;
        }

        public int PathIndex { get; protected set; }

        public string EnemyName { get; protected set; }

        public int Level { get; protected set; }
    }

    public class WaveDefinition
    {
        public SpawnDefinition[] GroundSpawns;
        public SpawnDefinition[] AirSpawns;
    }

    public class StartWaveEvent : Event { }

    public class WaveFinishedEvent : Event { }
}
