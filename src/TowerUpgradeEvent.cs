/*
 * Published by Tower.Upgrade, carrying the tower that has just gone up a level.
 */
using UnityEngine;

namespace IslandDefence
{
    public class TowerUpgradeEvent : Meldelin.Event
    {
        public TowerUpgradeEvent(Tower target)
        {
            Target = target;
        }

        public Tower Target { get; set; }
    }
}
