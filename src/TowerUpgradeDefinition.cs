/*
 * Stats for one tower level; Tower charges Cost on upgrade and copies the rest into its Weapon.
 */
using System;
using UnityEngine;

namespace IslandDefence
{
    [Serializable]
    public class TowerUpgradeDefinition
    {
        public int Cost;
        public int NewRange;
        public float NewDamage;
        public float NewFireRate;
        public float NewSplash;
        public float NewSlowdown;
    }
}
