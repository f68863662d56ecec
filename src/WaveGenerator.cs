using System.Collections.Generic;
using UnityEngine;

namespace IslandDefence
{
    /// <summary>
    /// Builds each wave from its number alone (EnemySpawnManager.CurrentWaveNumber, 0-based), so
    /// the same wave number always gives the same wave. Every enemy kind unlocks at a set wave;
    /// from then on its count grows every few waves up to a cap, and its level climbs one step
    /// every LEVEL_UP_WAVES waves (part of the group a step early in between) up to level 4.
    /// Ground enemies come every wave; air enemies from wave 2 (the third wave) on.
    /// </summary>
    public static class WaveGenerator
    {
        /// <summary>
        /// How one enemy kind enters the waves.
        /// </summary>
        private class EnemyRule
        {
            public SpawnDefinition.EnemyName Name;
            public int UnlockWave;
            public int BaseCount;
            public int WavesPerExtra;
            public int MaxCount;
            public float Spacing;
            public bool Large;

            public EnemyRule(SpawnDefinition.EnemyName name, int unlockWave, int baseCount, int wavesPerExtra, int maxCount, float spacing, bool large)
            {
                Name = name;
                UnlockWave = unlockWave;
                BaseCount = baseCount;
                WavesPerExtra = wavesPerExtra;
                MaxCount = maxCount;
                Spacing = spacing;
                Large = large;
            }
        }

        private const int MAX_LEVEL = 4;
        private const int LEVEL_UP_WAVES = 8;

        /// <summary>
        /// Spacing between spawns shrinks by this share per wave, down to MIN_SPACING_FACTOR.
        /// </summary>
        private const float SPACING_DECREASE_PER_WAVE = 0.02f;
        private const float MIN_SPACING_FACTOR = 0.5f;

        private static readonly EnemyRule[] GROUND_RULES = new EnemyRule[]
        {
            new EnemyRule(SpawnDefinition.EnemyName.Scout, 0, 4, 1, 16, 1.5f, false),
            new EnemyRule(SpawnDefinition.EnemyName.Tank, 3, 1, 2, 10, 2.5f, false),
            new EnemyRule(SpawnDefinition.EnemyName.Disruptor, 6, 1, 4, 4, 3f, false),
            new EnemyRule(SpawnDefinition.EnemyName.Dreadnought, 10, 1, 5, 4, 5f, true)
        };

        private static readonly EnemyRule[] AIR_RULES = new EnemyRule[]
        {
            new EnemyRule(SpawnDefinition.EnemyName.Copter, 2, 2, 2, 12, 2f, false),
            new EnemyRule(SpawnDefinition.EnemyName.Jet, 5, 1, 2, 10, 1.5f, false),
            new EnemyRule(SpawnDefinition.EnemyName.StealthDrone, 8, 1, 3, 6, 2.5f, false),
            new EnemyRule(SpawnDefinition.EnemyName.FlyingFortress, 12, 1, 6, 4, 6f, true)
        };

        /// <summary>
        /// The wave for EnemySpawnManager.CurrentWaveNumber (below 0 counts as wave 0). Both spawn
        /// lists are always set; the air list is empty before air enemies unlock.
        /// </summary>
        public static WaveDefinition GenerateWave()
        {
            int wave = Mathf.Max(0, EnemySpawnManager.CurrentWaveNumber);

            WaveDefinition definition = new WaveDefinition();
            definition.GroundSpawns = BuildSpawns(GROUND_RULES, wave);
            definition.AirSpawns = BuildSpawns(AIR_RULES, wave);
            return definition;
        }

        /// <summary>
        /// The spawns of one path: the smaller kinds taken in turn (one of each unlocked kind per
        /// round, weakest first), then the large kinds at the end of the wave.
        /// </summary>
        private static SpawnDefinition[] BuildSpawns(EnemyRule[] rules, int wave)
        {
            float spacingFactor = Mathf.Max(MIN_SPACING_FACTOR, 1f - SPACING_DECREASE_PER_WAVE * wave);

            List<Queue<SpawnDefinition>> smallGroups = new List<Queue<SpawnDefinition>>();
            List<SpawnDefinition> largeSpawns = new List<SpawnDefinition>();

            foreach (EnemyRule rule in rules)
            {
                if (wave < rule.UnlockWave)
                {
                    continue;
                }

                Queue<SpawnDefinition> group = BuildGroup(rule, wave, spacingFactor);
                if (rule.Large)
                {
                    largeSpawns.AddRange(group);
                }
                else
                {
                    smallGroups.Add(group);
                }
            }

            List<SpawnDefinition> spawns = new List<SpawnDefinition>();
            bool added = true;
            while (added)
            {
                added = false;
                foreach (Queue<SpawnDefinition> group in smallGroups)
                {
                    if (group.Count > 0)
                    {
                        spawns.Add(group.Dequeue());
                        added = true;
                    }
                }
            }
            spawns.AddRange(largeSpawns);

            return spawns.ToArray();
        }

        /// <summary>
        /// The enemies of one kind for this wave, lower levels first. Count: BaseCount plus one
        /// every WavesPerExtra waves since unlocking, at most MaxCount. Level: one step every
        /// LEVEL_UP_WAVES waves since unlocking; within those waves a growing share of the group
        /// (1/8, 2/8, ...) is already a step higher, until level 4 is reached.
        /// </summary>
        private static Queue<SpawnDefinition> BuildGroup(EnemyRule rule, int wave, float spacingFactor)
        {
            int wavesSinceUnlock = wave - rule.UnlockWave;
            int count = Mathf.Min(rule.MaxCount, rule.BaseCount + wavesSinceUnlock / rule.WavesPerExtra);
            int level = Mathf.Min(MAX_LEVEL, wavesSinceUnlock / LEVEL_UP_WAVES);
            int raised = 0;
            if (level < MAX_LEVEL)
            {
                raised = count * (wavesSinceUnlock % LEVEL_UP_WAVES) / LEVEL_UP_WAVES;
            }

            float timeout = rule.Spacing * spacingFactor;
            Queue<SpawnDefinition> group = new Queue<SpawnDefinition>();
            for (int i = 0; i < count; i++)
            {
                int spawnLevel = i < count - raised ? level : level + 1;
                group.Enqueue(new SpawnDefinition(rule.Name, timeout, spawnLevel));
            }

            return group;
        }
    }
}
