/*
 * Restarts the assigned audio source every time this component is enabled.
 */
using UnityEngine;

namespace IslandDefence
{
    public class MiningLaserSoundAnimator : Meldelin.LANBEVIAGameObject
    {
        public AudioSource TargetAudioSource;

        private void OnEnable()
        {
            TargetAudioSource.Play();
        }
    }
}
