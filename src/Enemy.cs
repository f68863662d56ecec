/*
 * Drives one enemy unit from placement to removal: movement, health, the reward on death and the
 * exit check. Awake builds the trigger collider, a kinematic rigidbody, the damage particles and a
 * hidden healthbar, and SetLevel then loads health, reward, speed and colours from LevelConfig.
 * Each Update moves a flying unit straight toward the air exit while following terrain height, and
 * moves a ground unit along a NavMesh path from EnemyPathManager, putting it back on that path
 * when it stays lost too long. Reaching the exit despawns the unit with an EnemyDespawnedEvent.
 * TakeDamage, touching a CommandCenter or Disable end it through Die, which pays a reward only for
 * damage kills.
 */
using System;
using UnityEngine;
using UnityEngine.AI;
using Meldelin;
using Meldelin.Strategy;
using UnityEngine.Events;

namespace IslandDefence {
    [RequireComponent(typeof(MaterialSwitcher))]
    public class Enemy : LANBEVIAGameObject
    {
        /// <summary>
        /// Flying units keep this height above the terrain or above sea level, whichever is higher.
        /// </summary>
        public const float FLYING_UNIT_GROUND_OFFSET = 18.0f;
        /// <summary>
        /// This is the fraction per second used to turn a flying unit toward the air exit. At 60
        /// fps each frame moves the facing about 0.08% of the way (0.0167 × 0.05).
        /// </summary>
        public const float PITCH_SPEED = 0.05f;
        public const float FLYING_UNIT_PITCH_DISTANCE = 24.0f;
        /// <summary>
        /// Update despawns the unit once it is within this many world units of its exit point.
        /// </summary>
        public const float DESPAWN_DISTANCE = 1.5f;

        public enum EnemyIdentifier
        {
            Scout,
            Tank,
            Disruptor,
            Dreadnought,
            Jet,
            Copter,
            Stealth,
            FlyinfgFortress
        }

        [Serializable]
        public class EnemyConfig
        {
            public float MaxHealth;
            public int CashReward;
            public float Speed;
            public float DisruptorRange;
        }

        /// <summary>
        /// UpdateDistanceToEnd computes on one frame and then skips the next three, so
        /// DistanceToEnd is at most four frames old.
        /// </summary>
        protected const int FRAMES_BETWEEN_DISTANCE_RECALCULATIONS = 3;
        /// <summary>
        /// This is how many consecutive frames a ground unit may go without a complete path before
        /// Update puts it back onto the path, about 1.5 seconds at 60 fps.
        /// </summary>
        protected const int FRAMES_ALLOWED_WITHOUT_A_PATH = 90;

        protected static GameObject HealthbarPrefab;

        public EnemyIdentifier Identifier;

        public float DistanceToEnd { get; protected set; }

        public float Health { get; protected set; }
        /// <summary>
        /// Die also forces Health to zero, so any unit that has died reads as Dead, and TakeDamage,
        /// ApplyTemporalModifier and OnTriggerEnter then ignore it.
        /// </summary>
        public bool Dead { get { return Health <= 0; } }

        public bool IsFlying;
        public Vector3 Size;
        public int DespawnDamage;
        public Weapon[] Weapons;

        public float ClimbSpeed;

        public int DamageDealt = 0;

        [Space]
        public EnemyConfig[] LevelConfig;

        [Space]
        public SoundEffectName HumSound;
        public float HumSoundVolume = 1.0f;
        public float HumSoundPitch = 1.0f;

        public bool CanLockOn = true;

        protected int level;

        protected float maxHealth;
        protected int cashReward;

        protected MaterialSwitcher materialSwitcher;
        protected NavMeshAgent navMeshAgent;
        protected BoxCollider collider;
        protected Rigidbody rigidbody;

        protected Healthbar healthbar;
        protected EnemyDamageParticles damageParticleSystem;

        protected bool killedByPlayer;
        protected bool unitGivenPath;

        /// <summary>
        /// RestartTemporalResetTimer creates this on the first slowing modifier, passing 0.5 and a
        /// callback that calls ApplyTemporalModifier(1) to restore the level speed.
        /// </summary>
        protected Timer temporalResetTimer;
        /// <summary>
        /// This is the current movement speed: the level speed times the strongest modifier applied
        /// this frame. Flying units move by it directly, and ground units copy it into the
        /// NavMeshAgent.
        /// </summary>
        protected float temporalModifiedSpeed = 1.0f;
        protected int distanceRecalculationTimer;
        protected int framesWithoutAPath;
        /// <summary>
        /// The first modifier in a frame sets this and LateUpdate clears it, so several modifiers
        /// in one frame keep the slowest speed rather than the last one.
        /// </summary>
        bool temporalAppliedThisFrame;

        /// <summary>
        /// Indexing throws if level is outside LevelConfig, and SetLevel keeps level in range.
        /// </summary>
        public EnemyConfig CurrentLevel
        {
            get { return LevelConfig[level]; }
        }

        const float DEATH_SOUND_PITCH_VARIANCE = 0.15f;

        protected virtual void Awake()
        {
            // The prefab is shared by all enemies and loaded once, on the first enemy's Awake.
            if (HealthbarPrefab == null)
            {
                HealthbarPrefab = Resources.Load<GameObject>("Prefabs/UI/Enemy Healthbar");
            }

            damageParticleSystem = gameObject.AddComponent<EnemyDamageParticles>();

            navMeshAgent = gameObject.GetComponent<NavMeshAgent>();
            // Flying units move by setting the transform directly, so they drop the agent. The
            // code paths a flying unit reaches either check navMeshAgent for null or return before
            // using it.
            if (IsFlying)
                Destroy(navMeshAgent);

            // The trigger box is sized from Size, with its centre raised by half the height so
            // that it stands on the pivot; with Size (2, 4, 2) the box spans y 0 to 4. The
            // kinematic rigidbody below lets OnTriggerEnter fire without physics moving the unit.
            collider = gameObject.AddComponent<BoxCollider>();
            collider.size = Size;
            collider.isTrigger = true;
            collider.center = new Vector3(0.0f, Size.y / 2.0f, 0.0f);

            rigidbody = gameObject.AddComponent<Rigidbody>();
            rigidbody.isKinematic = true;

            materialSwitcher = GetComponent<MaterialSwitcher>();

            Health = maxHealth;
            // Each enemy gets its own healthbar under the in-game UI parent. It follows the unit
            // at four times the unit's height and stays hidden until the first damage.
            healthbar = Instantiate(HealthbarPrefab).GetComponent<Healthbar>();
            healthbar.transform.SetParent(UIManager.IN_GAME_PARENT, false);
            healthbar.Target = transform;
            healthbar.TargetOffset = Vector3.up * Size.y * 4.0f;
            healthbar.MaxValue = maxHealth;
            healthbar.gameObject.SetActive(false);
        }

        protected virtual void Start()
        {
            // Weapons on enemies target Building objects and are marked as enemy weapons.
            foreach (Weapon weapon in Weapons)
            {
                weapon.Detects = typeof(Building);
                weapon.IsEnemyWeapon = true;
            }

            CreateHumLoop();
        }

        protected virtual void Update()
        {
            if (IsFlying) {
                float heightAtCurrentPosition = MapController.GetHeightAt(transform.position.x, transform.position.z);

                // Find height
                heightAtCurrentPosition = Mathf.Max(heightAtCurrentPosition, MapGenerator.SEA_LEVEL);
                // Terrain below sea level is treated as sea level, so flying units keep the offset
                // above the water.
                heightAtCurrentPosition += FLYING_UNIT_GROUND_OFFSET;

                // Find forwards
                Vector3 targetPoint = EnemyPathManager.AirExitPoint;

                // The unit turns only a little toward the exit each frame rather than snapping, so
                // flying units fly a gradual curve.
                transform.forward = Vector3.Lerp(transform.forward, targetPoint - transform.position, (Time.deltaTime * PITCH_SPEED));

                // Find position
                Vector3 targetPosition = transform.position + transform.forward * temporalModifiedSpeed * Time.deltaTime;

                float distanceToExit = Vector3.Distance(transform.position, EnemyPathManager.AirExitPoint);
                float distanceToTargetPos = Vector3.Distance(transform.position, targetPosition);

                // If the exit is closer than this frame's step, the unit is placed exactly on the
                // exit, so the DESPAWN_DISTANCE check below fires instead of the unit
                // overshooting.
                if (distanceToExit < distanceToTargetPos)
                {
                    targetPosition = EnemyPathManager.AirExitPoint;
                }
                else
                {
                    // Height is sampled one unit ahead along the facing, so the unit starts
                    // climbing before it reaches higher ground. The climb eases toward that height
                    // at ClimbSpeed per second.
                    Vector3 nextPosition = transform.position + transform.forward;
                    heightAtCurrentPosition = Mathf.Max(MapController.GetHeightAt(nextPosition.x, nextPosition.z), MapGenerator.SEA_LEVEL);
                    heightAtCurrentPosition += FLYING_UNIT_GROUND_OFFSET;

                    targetPosition.y = Mathf.Lerp(transform.position.y, heightAtCurrentPosition, ClimbSpeed * Time.deltaTime);
                }

                // Update object transform
                transform.position = targetPosition;
            }
            else
            {
                // A ground unit with no path asks EnemyPathManager for the shared ground path
                // every frame until it gets one.
                if (navMeshAgent != null && !navMeshAgent.hasPath)
                    SetPath(EnemyPathManager.GetGroundPath());

                // This counts frames with no path, a partial or invalid path, or no NavMesh
                // underfoot, and any frame with a complete path on the mesh resets the count.
                if(navMeshAgent != null)
                    if(!navMeshAgent.hasPath || navMeshAgent.pathStatus != NavMeshPathStatus.PathComplete || !navMeshAgent.isOnNavMesh)
                        framesWithoutAPath++;
                    else
                        framesWithoutAPath = 0;

                // After FRAMES_ALLOWED_WITHOUT_A_PATH consecutive frames without a path, the
                // unit is teleported to the nearest corner of the ground path. The do-while
                // assumes the path has at least one corner.
                if(framesWithoutAPath >= FRAMES_ALLOWED_WITHOUT_A_PATH) {
                    Vector3[] pathCorners = EnemyPathManager.GetGroundPath().corners;
                    int i = 0;
                    Vector3 nearestPathPoint = Vector3.zero;
                    float nearestDistance = float.MaxValue;
                    Vector3 currentPos = transform.position;

                    do {
                        float dist = Vector3.Distance(currentPos, pathCorners[i]);

                        if(dist < nearestDistance) {
                            nearestPathPoint = pathCorners[i];
                            nearestDistance = dist;
                        }

                        i++;
                    } while(i < pathCorners.Length);

                    transform.position = nearestPathPoint;
                    framesWithoutAPath = 0;
                }
            }

            Vector3 exitPoint = IsFlying ? EnemyPathManager.AirExitPoint : EnemyPathManager.GroundExitPoint;
            UpdateDistanceToEnd();

            // Within DESPAWN_DISTANCE of the exit the unit leaves play without a reward. Despawn
            // destroys the object at once, so this must stay the last step of Update.
            if (Vector3.Distance(transform.position, exitPoint) <= DESPAWN_DISTANCE)
            {
                Despawn();
            }
        }

        void LateUpdate()
        {
            // This runs once per frame after every Update, so the next frame's first modifier
            // overwrites the speed instead of being compared with the old one.
            temporalAppliedThisFrame = false;
        }

        /// <summary>
        /// Stops updates, movement and weapons, then ends the unit through Die. killedByPlayer is
        /// true only between TakeDamage and its Die call, so no reward is paid here.
        /// </summary>
        public void Disable()
        {
            this.enabled = false;
            if (navMeshAgent != null && navMeshAgent.isOnNavMesh)
                navMeshAgent.isStopped = true;
            foreach(Weapon weapon in Weapons)
                weapon.Active = false;
            Die();
        }

        /// <summary>
        /// Removes the unit and its healthbar immediately, with no event, reward, sound or death
        /// effects.
        /// </summary>
        public void RemoveFromGame()
        {
            if (healthbar != null)
                GameObject.DestroyImmediate(healthbar.gameObject);
            GameObject.DestroyImmediate(gameObject);
        }

        void UpdateDistanceToEnd() {
            if(distanceRecalculationTimer > 0) {
                distanceRecalculationTimer--;
                return;
            }

            distanceRecalculationTimer = FRAMES_BETWEEN_DISTANCE_RECALCULATIONS;

            if(IsFlying) {
                DistanceToEnd = Vector3.Distance(transform.position, EnemyPathManager.AirExitPoint);
                return;
            }

            // The ground distance is the straight gap to the agent's next position plus the length
            // of the path's corner chain. Example: corners (0,0,0), (3,0,4) and (3,0,10) add 5 and
            // 6, giving 11 plus that first gap.
            DistanceToEnd = Vector3.Distance(transform.position, navMeshAgent.nextPosition);

            Vector3[] path = navMeshAgent.path.corners;
            for(int i = 0; i < path.Length - 1; i++) {
                DistanceToEnd += Vector3.Distance(path[i], path[i + 1]);
            }
        }

        public void SetLevel(int level)
        {
            // An out-of-range level is logged and replaced by 0, so LevelConfig needs at least one
            // entry.
            if (level < 0 || level >= LevelConfig.Length)
            {
                Debug.LogWarning(name + " has an initial level of " + level + " but this is not within the range of the level config for this enemy");
                level = 0;
            }

            this.level = level;

            InitialiseStatsFromConfig();
        }

        void InitialiseStatsFromConfig()
        {
            // Restores full health for the chosen level and brings the healthbar into line with
            // it.
            Health = maxHealth = LevelConfig[level].MaxHealth;
            cashReward = LevelConfig[level].CashReward;

            healthbar.MaxValue = maxHealth;
            healthbar.Value = Health;

            materialSwitcher.SetLevel(level);

            // The speed starts at the level's value, which is the base that temporal modifiers
            // scale.
            temporalModifiedSpeed = LevelConfig[level].Speed;

            // Units whose name contains Fortress or Dreadnought get the large death explosion.
            // MaterialTiers must have an entry for every level index.
            damageParticleSystem.Setup(maxHealth, materialSwitcher.MaterialTiers[level].color, Size.y, name.Contains("Fortress") || name.Contains("Dreadnought"));

            if (navMeshAgent != null)
            {
                navMeshAgent.speed = LevelConfig[level].Speed;
            }

            // A positive DisruptorRange scales the child Model/Disruptor Range to that size, so
            // units that have such a range need that child hierarchy.
            if (LevelConfig[level].DisruptorRange > 0)
            {
                transform.Find("Model").Find("Disruptor Range").localScale = Vector3.one * LevelConfig[level].DisruptorRange;
            }
        }

        public void SetPath(NavMeshPath path)
        {
            if (!IsFlying)
            {
                // The first path, or a path starting within one unit of the unit, places the unit
                // at the first corner facing the second. Later paths from elsewhere only update
                // the agent, so a moving unit is not pulled back to the start.
                if (!unitGivenPath || Vector3.Distance(path.corners[0], transform.position) <= 1)
                {
                    transform.position = path.corners[0];

                    if (path.corners.Length > 1)
                    {
                        transform.forward = path.corners[1] - path.corners[0];
                    }

                    // Placement counts only once the agent is on the NavMesh, so a unit that is
                    // off the mesh is placed again on the next SetPath.
                    unitGivenPath = navMeshAgent.isOnNavMesh;
                }

                // SetPath and SetDestination need the agent to be on the NavMesh, so until it is,
                // the unit waits for a later call from Update.
                if (!navMeshAgent.isOnNavMesh)
                {
                    return;
                }

                navMeshAgent.SetPath(path);
                // If the agent does not take the given path, it plans its own route to the path's
                // last corner.
                if (!navMeshAgent.hasPath)
                {
                    navMeshAgent.SetDestination(path.corners[path.corners.Length - 1]);
                }

                navMeshAgent.isStopped = false;
            }
            else
            {
                // A flying unit is placed at the air spawn facing the exit once, and later calls
                // do nothing because it flies straight rather than along a path.
                if(unitGivenPath)
                    return;
                transform.position = EnemyPathManager.AirSpawnStart;
                transform.forward = EnemyPathManager.AirExitPoint - transform.position;
                unitGivenPath = true;
            }
        }

        void Despawn()
        {
            // Subscribers get the event while the unit still exists, before the unit and its
            // healthbar are destroyed.
            EventSystem.Publish<EnemyDespawnedEvent>(new EnemyDespawnedEvent(this));
            if (healthbar != null)
                GameObject.DestroyImmediate(healthbar.gameObject);
            GameObject.DestroyImmediate(gameObject);
        }

        public void TakeDamage(float amount)
        {
            if (Dead)
            {
                return;
            }

            // Health stays within 0 to 100000, so overkill never makes it negative. Example: 30
            // health taking 50 ends at 0, and Dead becomes true.
            Health = Mathf.Clamp(Health - amount, 0, 100000);

            healthbar.Value = Health;
            healthbar.gameObject.SetActive(true);

            // The particles get the raw amount, not the clamped loss, so overkill still counts
            // toward the smoke thresholds.
            damageParticleSystem.OnDamageTaken(amount);

            if (Dead)
            {
                // Only damage kills pay out; this flag tells Die to grant resources, score and the
                // death sound.
                killedByPlayer = true;
                Die();
            }
        }

        void Die()
        {
            // Dead from here on, so a hit later in the frame cannot kill it again and pay a reward.
            Health = 0;

            if (killedByPlayer)
            {
                // The same cashReward is given as resources, as score and to the destroyed-enemy
                // stat.
                Player.AddResources(cashReward);
                Player.AddScore(cashReward);
                StatManager.OnEnemyDestroyed(cashReward);
                killedByPlayer = false;
                PlayEnemyDeathSound();
            }

			// The healthbar is a separate UI object outside the unit, so it must be removed here
			// or it would outlive the unit.
			if(healthbar != null)
			{
				healthbar.gameObject.SetActive(false);
				Destroy(healthbar.gameObject);
			}

            if(temporalResetTimer != null)
            {
                temporalResetTimer.StopTimer();
                temporalResetTimer.enabled = false;
            }

            // Detaches the smoke and spawns the explosion before the unit itself is destroyed.
            damageParticleSystem.OnEnemyDestroyed(Mathf.Max(Size.x, Size.y, Size.z));
            Destroy(gameObject);
        }

        public void ApplyTemporalModifier(float modifier)
        {
            if (Dead)
            {
                return;
            }

            // Within one frame the slowest modifier wins. With level speed 4, modifiers 0.5 and
            // then 0.75 give 2 and then min(3, 2) = 2. A modifier of 1 always resets the speed to
            // the level speed.
            if (temporalAppliedThisFrame && modifier != 1.0f)
            {
                temporalModifiedSpeed = Mathf.Min(LevelConfig[level].Speed * modifier, temporalModifiedSpeed);
            }
            else
            {
                temporalModifiedSpeed = LevelConfig[level].Speed * modifier;
                temporalAppliedThisFrame = true;
            }

            if (navMeshAgent != null)
            {
                navMeshAgent.speed = temporalModifiedSpeed;
            }

            // Any slowing restarts the reset timer, so a unit stays slowed only while slowing
            // modifiers keep arriving.
            if (modifier < 1)
            {
                RestartTemporalResetTimer();
            }
        }

        void RestartTemporalResetTimer()
        {
            if (temporalResetTimer == null)
            {
                temporalResetTimer = Timer.CreateTimer(gameObject, 0.5f, () => ApplyTemporalModifier(1.0f));
            }
            else
            {
                temporalResetTimer.StartTimer();
            }
        }

        void OnTriggerEnter(Collider other)
        {
            if (Dead)
            {
                return;
            }

            // Touching a CommandCenter damages it by DespawnDamage and ends the unit without a
            // reward.
            CommandCenter cmdCenter = other.GetComponent<CommandCenter>();
            if (cmdCenter != null)
            {
                cmdCenter.TakeDamage(DespawnDamage);
                killedByPlayer = false;
                Die();
            }
        }

        void PlayEnemyDeathSound()
        {
            // The sound size is chosen by matching the trimmed name from GetNameWithoutClone
            // against the small, medium and large name lists. A name in none of the lists logs an
            // error and plays nothing.
            string CloneLessName = Utilities.GetNameWithoutClone(gameObject).Trim();

            if (Array.IndexOf(Constants.SmallEnemyNames, CloneLessName) > -1)
            {
                SoundEffectManager.PlaySound(SoundEffectName.EnemyDestroyedSmall, transform.position, false, DEATH_SOUND_PITCH_VARIANCE);
            }
            else if (Array.IndexOf(Constants.MediumEnemyNames, CloneLessName) > -1)
            {
                SoundEffectManager.PlaySound(SoundEffectName.EnemyDestroyedMedium, transform.position, false, DEATH_SOUND_PITCH_VARIANCE);
            }
            else if (Array.IndexOf(Constants.LargeEnemyNames, CloneLessName) > -1)
            {
                SoundEffectManager.PlaySound(SoundEffectName.EnemyDestroyedLarge, transform.position, false, DEATH_SOUND_PITCH_VARIANCE);
            }
            else
            {
                Debug.LogError("Could not find enemy destroyed sound effect for enemy with name " + CloneLessName);
            }
        }

        void CreateHumLoop()
        {
            // The hum loop is parented to the unit at its origin, so it follows the unit and is
            // destroyed with it.
            AudioSource src = SoundEffectManager.CreateLoopAudioSource(HumSound);
            src.transform.parent = transform;
            src.transform.localPosition = Vector3.zero;
            src.Play();
        }
    }
}
