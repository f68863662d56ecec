using System;
using Meldelin;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;

namespace IslandDefence
{
    /// <summary>
    /// Requires a NavMeshObstacle, but Awake looks it up with GetComponentInChildren, which also
    /// checks this object first.
    /// </summary>
    [RequireComponent(typeof(NavMeshObstacle))]
    public class PathBlocker : Building
    {
        /// <summary>
        /// Only the most recently placed blocker is tracked, so the remove event undoes at most one
        /// blocker at a time.
        /// </summary>
        public static PathBlocker lastModifiedPathBlocker { get; protected set; }

        protected NavMeshObstacle navObstacle;

        protected override void Awake()
        {
            base.Awake();
            navObstacle = GetComponentInChildren<NavMeshObstacle>();
            // Subscribes in Awake, before placement, so even an unplaced instance receives the
            // remove event, but it only acts when it is the tracked blocker.
            EventSystem.Subscribe<RemoveLastPathBlockerEvent>(OnRemovePathBlocker, this);
        }

        public override void Place()
        {
            base.Place();
            lastModifiedPathBlocker = this;
            navObstacle.enabled = true;
            // The path update is delayed by 0.01 seconds so it runs after the obstacle has been
            // enabled.
            Timer.CreateTimer(gameObject, 0.01f, () => { EnemyPathManager.UpdatePath(true); });
        }

        public override void Sell(bool fullRefund = false)
        {
            if (navObstacle != null)
            {
                if (navObstacle.enabled)
                {
                    navObstacle.enabled = false;
                }
            }
            // The obstacle is switched off before the path update so enemies are re-routed through
            // the freed cell. As in Place, the update is delayed so it runs once the carving is
            // gone; its timer lives on an object of its own, as this one is destroyed.
            Timer.CreateTimer(new GameObject("Path Update"), 0.01f, () => { EnemyPathManager.UpdatePath(true); }, null, true, false, false, true);
            EventSystem.Unsubscribe<RemoveLastPathBlockerEvent>(OnRemovePathBlocker, this);
            base.Sell(fullRefund);
        }

        private void OnRemovePathBlocker(RemoveLastPathBlockerEvent e)
        {
            if (lastModifiedPathBlocker == this && navObstacle != null)
            {
                lastModifiedPathBlocker = null;
                // Carving is turned off before the full-refund sale so the navmesh stops treating
                // this spot as blocked.
                navObstacle.carving = false;
                Sell(true);
            }
        }
    }
}
