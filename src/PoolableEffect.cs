/*
 * Base for pooled effects: subclasses restart themselves in Reinitialise, and ReturnToPool
 * deactivates the object and queues it under EffectName.
 */
using UnityEngine;
using Meldelin;

namespace IslandDefence {
    public abstract class PoolableEffect : LANBEVIAGameObject {

        public EffectPool.EffectName EffectName;

        public abstract void Reinitialise();

        public virtual void ReturnToPool()
        {
            gameObject.SetActive(false);
            EffectPool.ReturnToPool(this);
        }
    }
}
