using UnityEngine;

namespace Meldelin
{
    /// <summary>
    /// A value-based prefab spawning utility that can be used for map scenes.
    /// When a scene starts, this spawns a prefab from the PrefabSelection on its GameObject location, then destroys itself outside the editor.
    /// </summary>
    public class PrefabSpawner : MonoBehaviour
    {
        /// <summary>
        /// List of prefabs to spawn, and their chance of being spawned.
        /// </summary>
        [Tooltip("List of prefabs to spawn, and their chance of being spawned.")]
        public SpawnDefinition[] PrefabSelection;
        
        /// <summary>
        /// Cached sum of every Chance, rebuilt in OnValidate; serialized so the value stored in the
        /// scene is what Start draws against at runtime.
        /// </summary>
        [HideInInspector]
        [SerializeField]
        private float totalSpawnChance;

        private void Start()
        {
            if (PrefabSelection.Length == 0 && !Application.isEditor)
            {
                DestroyImmediate(gameObject);
                return;
            }
            
            // Float Range is inclusive of both ends. With chances 1 and 3 the total is 4, so a
            // draw of 2.5 passes the first running sum of 1 and lands on the second entry.
            float draw = UnityEngine.Random.Range(0, totalSpawnChance);
            float runningSum = 0;

            GameObject prefab = null;

            foreach (SpawnDefinition def in PrefabSelection)
            {
                runningSum += def.Chance;
                if (draw <= runningSum)
                {
                    prefab = def.Prefab;
                    break;
                }
            }

            // An entry with no prefab assigned leaves a gap in the odds, so no object is spawned.
            if (prefab != null)
            {
                Instantiate(prefab, transform.position, transform.rotation, transform.parent);
            }
            if (!Application.isEditor)
            {
                DestroyImmediate(gameObject);
            }
        }

        private void OnValidate()
        {
            totalSpawnChance = 0;
            // The total is only recomputed when the list is edited in the editor.
            foreach (SpawnDefinition def in PrefabSelection)
            {
                totalSpawnChance += def.Chance;
            }
        }
    }

    [System.Serializable]
    public class SpawnDefinition
    {
        public GameObject Prefab;
        public float Chance;
    }
}
