using UnityEngine;
using UnityEngine.Audio;

namespace IslandDefence
{
    /// <summary>
    /// Represents a sound effect that is played and then returned to the sound effect pool
    /// </summary>
    public class OneShotSoundEffect : Meldelin.LANBEVIAGameObject
    {
        //Constant value multiplier for pitch increase
        const float PITCH_UP_MOD = 1.5f;

        //Audio source of the sound effect
        protected AudioSource source;
        /// <summary>
        /// The base pitch, including the random variance, that any speed-up is multiplied on top
        /// of.
        /// </summary>
        protected float startPitch;
        protected bool scalePitch;
        protected float volume;

        //Update returns the object to the pool when the sound has finished playing
        private void Update()
        {
            // A source that is paused or never played also counts as finished and goes back to the
            // pool.
            if(!source.isPlaying)
            {
                // OnStopped disables the component, so Update does not run again until the next
                // Play.
                OnStopped();
            }
            else if (scalePitch)
            {
                // The speed-up scales the varied base pitch, for example base 0.9 at fast speed
                // gives 1.35.
                source.pitch = startPitch * (Time.timeScale > 1.1f ? PITCH_UP_MOD : 1.0f);
            }
            else
            {
                // The stored volume is reapplied every frame only when pitch scaling is off.
                source.volume = volume;
            }
        }

        /// <summary>
        /// Plays the audio clip at the specified position
        /// </summary>
        /// <param name="clip">Audio Clip</param>
        /// <param name="target">World space position</param>
        /// <param name="is2d">Is the sound 2D (non spatial)</param>
        public void Play(AudioClip clip, Vector3 target, bool is2d, float pitchVariance = 0.0f, bool scalePitch = false, float volume = 1.0f)
        {
            //Reactivate object
            enabled = true;

            //Get ref if null
            if (source == null)
            {
                // The lookup is cached, because pooled objects are played many times.
                source = GetComponent<AudioSource>();
            }

            //Set clip
            source.clip = clip;

            //Set volume
            this.volume = volume;
            // Both the field and the source are set, so Update's reapply starts from the same
            // value.
            source.volume = volume;

            //Handle 3d/2d
            source.spatialize = !is2d;
            // Blend 0 is fully 2D and blend 1 is fully 3D.
            source.spatialBlend = is2d ? 0.0f : 1.0f;

            //Set the pitch multiplier
            this.scalePitch = scalePitch;
            // With a variance of 0.2, the pitch falls between 0.8 and 1.2. A variance of 1 or more
            // can give zero or negative pitch.
            source.pitch = startPitch = 1.0f + Random.Range(-1.0f, 1.0f) * pitchVariance;

            //Move to target
            if (!is2d)
            {
                // 2D sounds keep their old position, which has no effect on how they sound.
                source.transform.position = target;
            }

            //Play
            source.Play();
        }

        //Called on source stop, returns self to the object pool
        private void OnStopped()
        {
            //Return to pool
            SoundEffectManager.ReturnToPool(this);
            // Disabling stops Update from returning the same object to the pool twice.
            enabled = false;
        }
    }
}
