/*
 * Shows an enemy's damage as smoke that thickens as it takes hits, and as an explosion when it
 * dies. Awake makes a silent smoke emitter under the unit, and Setup must follow with the max
 * health to set two damage thresholds, at one third and at three quarters of max health.
 * OnDamageTaken adds up the damage and raises the emission rate when a threshold is crossed.
 * OnEnemyDestroyed detaches the smoke so it fades out on its own and takes a large or small
 * explosion from EffectPool.
 */
using UnityEngine;
using Meldelin;

namespace IslandDefence {
    public class EnemyDamageParticles : LANBEVIAGameObject
    {

        protected const float PARTICLE_SIZE_SCALING = 10.0f;
        protected const float DAMAGE_PARTICLE_EMIT_INTERVAL_PER_HEALTH_POINT = 0.075f;
        protected const int PARTICLES_ON_DEATH = 15;
        protected const float END_PARTICLES_SCALE_MOD = 0.75f;
        protected const float PARTICLE_SIZE_ON_DEATH = 80.0f;

        protected const float LIGHT_SMOKE_START_PERCENT = 0.33f;
        protected const float LIGHT_SMOKE_PARTICLES_PER_SECOND = 5.0f;
        protected const float HEAVY_SMOKE_START_PERCENT = 0.75f;
        protected const float HEAVY_SMOKE_PARTICLES_PER_SECOND = 12.0f;

        /// <summary>
        /// The prefabs are loaded once, on the first instance's Awake, and shared by all instances.
        /// </summary>
        protected static GameObject SmokeParticlesPrefab;
        protected static GameObject DeathParticlesPrefab;
        protected static GameObject BigDeathParticlesPrefab;

        protected float damageEmitterCounter;
        protected float damageLimit;

        /// <summary>
        /// This is the total damage received, compared against the thresholds. It is never reset,
        /// so each threshold fires at most once.
        /// </summary>
        protected float damageCounter;
        protected float enemyMaxHealth;

        protected float lightSmokeStartHealth;
        protected float heavySmokeStartHealth;

        protected float enemySize;

        protected ParticleSystem smokeParticles;

        protected bool isBigUnit;

        void Awake()
        {
            if (SmokeParticlesPrefab == null)
            {
                SmokeParticlesPrefab = Resources.Load<GameObject>("Prefabs/Effects/Damage Smoke");
                DeathParticlesPrefab = Resources.Load<GameObject>("Prefabs/Effects/Enemy Death");
                BigDeathParticlesPrefab = Resources.Load<GameObject>("Prefabs/Effects/Big Enemy Death");
            }

            // The smoke is parented to the unit at its origin so it follows the unit, and it emits
            // nothing until damage crosses a threshold.
            smokeParticles = Instantiate(SmokeParticlesPrefab,Vector3.zero,SmokeParticlesPrefab.transform.rotation,transform).GetComponent<ParticleSystem>();
            smokeParticles.transform.localPosition = Vector3.zero;
            SetSmokeParticlesEmitted(0.0f);
        }

        public void Setup(float maxHealth, Color shardColor, float enemySize, bool isBigUnit = false)
        {
            // Stored, but not read anywhere.
            damageLimit = maxHealth * DAMAGE_PARTICLE_EMIT_INTERVAL_PER_HEALTH_POINT;

            enemyMaxHealth = maxHealth;
            lightSmokeStartHealth = maxHealth * LIGHT_SMOKE_START_PERCENT;
            heavySmokeStartHealth = maxHealth * HEAVY_SMOKE_START_PERCENT;

            this.enemySize = enemySize;

            this.isBigUnit = isBigUnit;
        }

        public void OnDamageTaken(float amount)
        {
            float preDamageCounter = damageCounter;
            damageCounter += amount;

            // Heavy is tested first, so one big hit that crosses both thresholds goes straight to
            // 12 per second. Example: with max health 100 the thresholds are 33 and 75; damage
            // going from 20 to 40 sets 5 per second, and a later jump to 80 sets 12.
            if(preDamageCounter < heavySmokeStartHealth && damageCounter >= heavySmokeStartHealth) {
                SetSmokeParticlesEmitted(HEAVY_SMOKE_PARTICLES_PER_SECOND);
            }
            else if(preDamageCounter < lightSmokeStartHealth && damageCounter >= lightSmokeStartHealth) {
                SetSmokeParticlesEmitted(LIGHT_SMOKE_PARTICLES_PER_SECOND);
            }
        }

        public void OnEnemyDestroyed(float scale)
        {
            // Unparenting keeps the smoke alive after the unit is destroyed. Stopping only the
            // emission lets the existing particles finish, and the Destroy stop action then
            // removes the object.
            smokeParticles.transform.SetParent(null, true);
            var main = smokeParticles.main;
            main.stopAction = ParticleSystemStopAction.Destroy;
            smokeParticles.Stop(false, ParticleSystemStopBehavior.StopEmitting);

            // Explosion particles
            GameObject go = isBigUnit ? EffectPool.CreateEffect(EffectPool.EffectName.EnemyExplodeLarge) : EffectPool.CreateEffect(EffectPool.EffectName.EnemyExplodeSmall);
            // The scale is enemySize from Setup times 10, so a unit 4 high gets an explosion
            // scaled 40. Pooled objects keep the scale from their last use, so it is set every
            // time.
            go.transform.position = transform.position;
            go.transform.localScale = Vector3.one * enemySize * PARTICLE_SIZE_SCALING;
        }

        public void SetSmokeParticlesEmitted(float perSecond)
        {
            // Only the rate changes, so zero stops new smoke without clearing particles already in
            // the air.
            var emission = smokeParticles.emission;
            emission.rateOverTime = perSecond;
        }
    }
}
