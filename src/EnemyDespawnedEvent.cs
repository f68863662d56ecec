/*
 * Carries the enemy that reached its exit to subscribers of the event system.
 */
using Meldelin;

namespace IslandDefence {
    public class EnemyDespawnedEvent : Event
    {
        public Enemy Target;
        public EnemyDespawnedEvent(Enemy target) {
            Target = target;
        }
    }
}
