/*
 * One scheduled enemy in a wave: its type, whose name string is the prefab key; a level limited to
 * 0–4 in the Inspector; and the seconds to wait before it spawns, 2 by default.
 */
using System;
using UnityEngine;

namespace IslandDefence
{
    [Serializable]
    public class SpawnDefinition
    {
        public enum EnemyName
        {
            Scout,
            Tank,
            Dreadnought,
            Copter,
            Jet,
            FlyingFortress,
            Disruptor,
            StealthDrone
        }

        public EnemyName Name;

        [Range(0, 4)]
        public int Level;

        public float SpawnTimeout = 2f;

        public SpawnDefinition() { }

        public SpawnDefinition(EnemyName name, float spawnTimeout, int level)
        {
            Name = name;
            SpawnTimeout = spawnTimeout;
            Level = level;
        }
    }
}
