/*
 * Command center building whose death publishes GameOverEvent before the usual teardown.
 */
using UnityEngine;
using Meldelin;

namespace IslandDefence
{
    public class CommandCenter : Building
    {
        protected override void Die()
        {
            EventSystem.Publish(new GameOverEvent());

            base.Die();
        }
    }

}
