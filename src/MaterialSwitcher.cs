/*
 * Applies the material stored at a chosen tier index to every listed renderer, logging and
 * ignoring out-of-range tiers.
 */
using UnityEngine;
using Meldelin;

namespace IslandDefence {
    public class MaterialSwitcher : LANBEVIAGameObject {

        public Renderer[] Renderers;
        public Material[] MaterialTiers;

        public void SetLevel(int level) {
            // With 3 tiers, levels 0 to 2 apply; level 3 or -1 is only logged.
            if (level < 0 || level >= MaterialTiers.Length) {
                Debug.Log(this.name + " tried to switch to material at tier " + level + " but the tier was out of range");
                return;
            }

            foreach (var r in Renderers) {
                r.material = MaterialTiers[level];
            }
        }
    }
}
