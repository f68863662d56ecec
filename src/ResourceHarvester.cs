/*
 * Building that must sit on a matching resource deposit and pays out resources at the end of each
 * wave once placed. It adds the deposit check to the base placement rules and keeps its particle
 * effects stopped while it is only a preview. On placement it starts them, matches the deposit's
 * rotation and, for ore, attaches a looping laser sound.
 */
using UnityEngine;
using Meldelin;

namespace IslandDefence
{
    public class ResourceHarvester : Building
    {
        protected static readonly string MUST_PLACE_ON_OIL = "Must place on oil";
        protected static readonly string MUST_PLACE_ON_ORE = "Must place on ore deposit";

        public HarvestableResourceType Harvests;
        public int ResourcesPerWave;
        public int DifficultyModifiedResourcesPerWave
        {
            get
            {
                // Example: 10 per wave with a 1.25 modifier for the current theme gives 12.5,
                // which RoundToInt rounds to the even 12.
                return Mathf.RoundToInt(ResourcesPerWave * Constants.CREDIT_DIFFICULTY_MODIFIER[PlayerSettings.CurrentTheme]);
            }
        }
        
        protected AudioSource laserSound;

        protected override void Awake()
        {
            base.Awake();

            // Subscribed in Awake, so previews also receive the event; the Placed check in the
            // handler keeps them from paying out.
            EventSystem.Subscribe<WaveFinishedEvent>(OnWaveFinished, this);

            // Have to stop these effects right away to avoid issues...
            foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>())
            {
                ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }
        }

        protected override void Die()
        {
            EventSystem.Unsubscribe<WaveFinishedEvent>(OnWaveFinished, this);

            base.Die();
        }

        public override string CanPlace(string placementTag)
        {
            string basePlacementResult = base.CanPlace(placementTag);
            
            if (basePlacementResult != null)
            {
                return basePlacementResult;
            }
            else if (!DetailGenerator.HasResourcesAtPosition(transform.position, Harvests, 1))
            {
                // Any type other than Oil gets the ore message.
                return Harvests == HarvestableResourceType.Oil ? MUST_PLACE_ON_OIL : MUST_PLACE_ON_ORE;
            }

            return null;
        }

        public override void Place()
        {
            base.Place();
            
            // Reactivate all particle systems
            foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>())
            {
                ps.Play(true);
            }

            GameObject resourceObject = DetailGenerator.GetResourcePlacedOn(transform.position, Harvests);
            // CanPlace required a deposit here, so a resource object is expected at this position.
            transform.rotation = resourceObject.transform.rotation;

            if (Harvests == HarvestableResourceType.Ore)
            {
                laserSound = SoundEffectManager.CreateLoopAudioSource(SoundEffectName.MiningLaserLoop);
                // Parented to the building so the sound moves with it and is destroyed with it.
                laserSound.transform.parent = transform;
                laserSound.transform.localPosition = Vector3.zero;

                laserSound.Play();
            }
        }

        private void OnWaveFinished(WaveFinishedEvent e)
        {
            if (Placed && gameObject != null)
            {
                Player.AddResources(DifficultyModifiedResourcesPerWave);
            }
        }
    }
}
