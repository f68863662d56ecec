/*
 * Returns a particle effect to EffectPool when it finishes. Start sets the stop action to
 * callback, so OnParticleSystemStopped calls ReturnToPool, and Reinitialise reactivates and
 * replays the system.
 */
using UnityEngine;

namespace IslandDefence {
    public class ParticleSystemPoolableEffect : PoolableEffect
    {
        public ParticleSystem ParticleSystem;

        void Start()
        {
            ParticleSystem.MainModule main = ParticleSystem.main;
            main.stopAction = ParticleSystemStopAction.Callback;
        }

        public override void Reinitialise()
        {
            gameObject.SetActive(true);
            ParticleSystem.Play(true);
        }

        void OnParticleSystemStopped()
        {
            ReturnToPool();
        }
    }
}
