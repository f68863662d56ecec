/*
 * Drives a turret weapon: a sibling Detector picks targets, the WeaponRotator aims at them, and a
 * Timer paced by FireRate decides when a shot may go. Setting Active starts that timer; Beam skips
 * the timer and may fire every frame. When the timer expires, CanFire is set and TryFiring runs,
 * and Update keeps retrying while CanFire holds until the rotator reports InPosition. Each timed
 * Fire method deals damage or spawns Ammo and then calls ResetTimer to clear CanFire and restart
 * the wait, while Temporal bypasses this path and slows every detected enemy each frame. Awake
 * must run before the setters that forward to the detector, because they dereference it unguarded.
 */
using UnityEngine;
using Meldelin;

namespace IslandDefence
{
    /// <summary>
    /// Unity adds a Detector and a WeaponRotator when this component is added, so the GetComponent
    /// calls in Awake find them.
    /// </summary>
    [RequireComponent(typeof(Detector), typeof(WeaponRotator))]
    public class Weapon : LANBEVIAGameObject
    {
        /// <summary>
        /// ImmediateHit damages on the spot, Beam damages every frame, and Arc, Radial and Homing
        /// spawn Ammo. Temporal slows every detected enemy without aiming.
        /// </summary>
        public enum WeaponType
        {
            ImmediateHit,
            Radial,
            Beam,
            Arc,
            Homing,
            Temporal
        }

        public WeaponType Type;
        /// <summary>
        /// Shots cycle through these points via ammoSpawnIndex, and Beam draws only from the first.
        /// Every firing type indexes into this array, so it needs at least one entry.
        /// </summary>
        public Transform[] AmmoSpawns;
        public GameObject AmmoPrefab;

        public EffectPool.EffectName ShotEffectName;
        public EffectPool.EffectName ShotHitEffectName;

        [Space]
        public float DetectionRange;
        /// <summary>
        /// Used as the fire timer's timeout, so it is the wait between shots: larger values fire
        /// less often.
        /// </summary>
        public float FireRate;
        /// <summary>
        /// Per shot for timed types. Beam multiplies it by Time.deltaTime, which makes it damage
        /// per second.
        /// </summary>
        public float Damage;
        /// <summary>
        /// Scaled by Constants.UNIT_SIZE for this weapon's own splash, but handed to spawned Ammo
        /// unscaled.
        /// </summary>
        public float SplashRadius;
        public float ProjectileSpeed;
        /// <summary>
        /// Passed to each detected enemy's ApplyTemporalModifier on every frame a Temporal weapon
        /// is active.
        /// </summary>
        public float Slowdown;

        [Space]
        public WeaponRotator WeaponRotator;

        [Space]
        public SoundEffectName[] FireSounds;
        public float FireSoundPitchVariance;
        public bool UseBulletTrail;

        /// <summary>
        /// Copied into the detector once, in Awake; changing it later does not reach the detector.
        /// </summary>
        public bool CanHitStealth = true;

        public System.Type Detects { set { detector.DetectsType = value; } }
        public bool IsEnemyWeapon { get; set; }        
        /// <summary>
        /// Raised by the fire timer or by activating a Beam. It is cleared by ResetTimer and on
        /// every change of Active.
        /// </summary>
        public bool CanFire { get; protected set; }
        public bool Active
        {
            get { return active; }
            set
            {
                // Repeated sets are ignored, so re-activating an active weapon does not restart
                // its timer.
                if (active == value) return;

                active = value;
                // Clearing this here means a timed weapon waits one full FireRate after activation
                // before its first shot.
                CanFire = false;

                if (active)
                {
                    if (Type == WeaponType.Beam)
                    {
                        // Beam has no timer, so it may fire every frame from now on.
                        CanFire = true;
                    }
                    else
                    { 
                        // The timer is made on the first activation and reused afterwards; before
                        // that it is null, and it stays null for Beam.
                        if (fireTimer == null) fireTimer = Timer.CreateTimer(this.gameObject, FireRate, OnWeaponTimerFinished);
                        fireTimer.StartTimer();
                    }
                }
                else
                {
                    if (fireTimer != null) fireTimer.StopTimer();
                }

                // The rotator runs only while the weapon is active, and never for Temporal, which
                // does not aim.
                if (this.WeaponRotator != null) this.WeaponRotator.enabled = (Type != WeaponType.Temporal) && active;
            }
        }

        public bool TargetsAir { set { detector.TargetsAir = value; } }
        public bool TargetsGround
        {
            // The getters return false when there is no detector yet (before Awake); the setters
            // have no such guard.
            get { return detector != null && detector.TargetsGround;}
            set { detector.TargetsGround = value; }
        }
        public Detector.TargettingMode TargetMode
        {
            get { return detector.TargetMode; }
            set { detector.TargetMode = value; }
        }
        public bool PrioritiseDisruptors
        {
            get { return detector != null && detector.PrioritiseDisruptor; }
            set { detector.PrioritiseDisruptor = value; }
        }

        // Non-inspector vars

        protected Timer fireTimer;
        protected Detector detector;
        protected bool active;

        protected BeamRenderer beamRenderer;
        /// <summary>
        /// The next spawn point to use. Only CreateShotEffect advances it.
        /// </summary>
        protected int ammoSpawnIndex;

        /// <summary>
        /// Created only for Beam and Temporal weapons.
        /// </summary>
        protected AudioSource loopSound;

        /// <summary>
        /// Shared by all weapons. The value -1 marks it as not yet computed, and DoSplashDamage
        /// fills it on first use.
        /// </summary>
        private static int enemyCollisionMask = -1;

        // MonoBehaviour functions
        protected virtual void Awake()
        {
            // The detector radius starts from the inspector's DetectionRange.
            detector = GetComponent<Detector>();
            detector.SetDetectionRadius(DetectionRange);

            if (this.WeaponRotator == null) this.WeaponRotator = GetComponent<WeaponRotator>();
            // Kept off until Active turns it on.
            this.WeaponRotator.enabled = false;
            if (Type == WeaponType.Beam)
            {
                // A Beam keeps one instantiated ammo object for its whole life, parented here so
                // it moves with the weapon; its BeamRenderer draws the beam.
                var ammo = Instantiate(AmmoPrefab);
                beamRenderer = ammo.GetComponent<BeamRenderer>();
                ammo.transform.parent = this.transform;
            }

            // These defaults overwrite the detector's own settings, so targeting choices must be
            // set after Awake.
            detector.TargetMode = Detector.TargettingMode.First;
            detector.CanHitStealth = CanHitStealth;
            detector.PrioritiseDisruptor = false;

            // Only the continuous types get a looping source, built from FireSounds[0].
            if (Type == WeaponType.Beam || Type == WeaponType.Temporal) SetupLoopSound();
        }

        /// <summary>
        /// Each frame this aims the rotator, then does one of three things: pulses the Temporal
        /// effect, tries a shot, or shuts down the beam visuals and loop sound.
        /// </summary>
        protected virtual void Update()
        {
            if (this.WeaponRotator != null && detector != null)
            {
                if (detector.HasTargets() && Type != WeaponType.Temporal)
                {
                    // The rotator follows whichever target the detector picks now, so a change of
                    // target redirects the turret at once.
                    this.WeaponRotator.Target = detector.GetNewTarget().transform;
                }
                else
                {
                    this.WeaponRotator.Target = null;
                }
            }

            // Temporal ignores CanFire and the timer entirely and acts every frame while active.
            if(Active && Type == WeaponType.Temporal)
            {
                PlayLoopSound();
                if(detector.HasTargets()) FireTemporal();
            }
            else if (CanFire && Active)
            {
                // Retrying every frame lets a shot held back by the rotator go as soon as the
                // turret is aimed.
                TryFiring();
            }
            else
            {
                // Reached while inactive or while waiting on the timer. For timed types both
                // fields are null here, so nothing happens.
                if (beamRenderer != null) beamRenderer.StopRendering();
                if (loopSound != null) loopSound.Stop();
            }
        }

        // protected functions

        protected virtual void OnWeaponTimerFinished()
        {
            // If this first attempt fails, CanFire stays set and Update retries.
            CanFire = true;
            TryFiring();
        }

        protected virtual void TryFiring()
        {
            // A shot needs permission, a target, and a rotator within its aim tolerance.
            if (CanFire && detector.HasTargets() && this.WeaponRotator.InPosition)
            {
                GameObject target = detector.GetNewTarget();

                // Temporal has no case here because its effect runs from Update, so a Temporal
                // timer expiring does nothing at this point.
                switch (Type)
                {
                    case WeaponType.Arc:
                        FireArc(target);
                        break;
                    case WeaponType.Beam:
                        FireBeam(target);
                        break;
                    case WeaponType.ImmediateHit:
                        FireImmediate(target);
                        break;
                    case WeaponType.Homing:
                        FireHoming(target);
                        break;
                    case WeaponType.Radial:
                        FireRadial(target);
                        break;
                }
            }
            // in range of a beam but chosen target is dead
            else if (Type == WeaponType.Beam)
            {
                // A Beam that cannot fire this frame drops its sound and beam until it can fire
                // again.
                StopLoopSound();
                beamRenderer.StopRendering();
            }
        }

        protected virtual void ResetTimer()
        {
            CanFire = false;
            // The argument is false only when the timer expired on this same frame, for example
            // when the shot comes straight from OnWeaponTimerFinished.
            fireTimer.StartTimer(!(fireTimer.TimerFinishedFrame == Time.frameCount));
        }

        /// <summary>
        /// The target takes full Damage at once and nearby enemies take splash, then the timer
        /// restarts.
        /// </summary>
        protected virtual void FireImmediate(GameObject target)
        {
            CreateShotEffect(target.transform);
            CreateShotHitEffect(target.transform);

            target.GetComponent<Enemy>().TakeDamage(Damage);
            DoSplashDamage(target);

            ResetTimer();

            // This plays after CreateShotEffect may have advanced ammoSpawnIndex. With two spawn
            // points, a shot from spawn 0 therefore sounds at spawn 1.
            PlaySoundEffect();
        }

        /// <summary>
        /// Called every frame while a target is aimed at. It never resets the timer, so CanFire
        /// stays true.
        /// </summary>
        protected virtual void FireBeam(GameObject target)
        {
            if (beamRenderer != null) beamRenderer.StartRendering(AmmoSpawns[0], target.transform);
            PlayLoopSound();

            // With Damage 30 at 60 frames per second, each frame deals 0.5, which makes 30 per
            // second.
            target.GetComponent<Enemy>().TakeDamage(Damage * Time.deltaTime);
        }

        /// <summary>
        /// Spawns an Ammo at the current spawn point and hands it the target, damage, speed and
        /// splash radius.
        /// </summary>
        protected virtual void FireArc(GameObject target)
        {
            Transform newspawn = AmmoSpawns[ammoSpawnIndex];

            var ammo = Instantiate(AmmoPrefab, newspawn.position, newspawn.rotation).GetComponent<Ammo>();

            ammo.Target = target;
            ammo.FiredByEnemy = IsEnemyWeapon;
            ammo.Damage = Damage;
            ammo.Speed = ProjectileSpeed;
            ammo.SplashRadius = SplashRadius;

            CreateShotEffect();

            ResetTimer();

            PlaySoundEffect();
        }

        /// <summary>
        /// Unlike Arc and Homing, this Ammo is given no Target and no SplashRadius, only its spawn
        /// pose, damage and speed.
        /// </summary>
        protected virtual void FireRadial(GameObject target)
        {
            Transform newspawn = AmmoSpawns[ammoSpawnIndex];

            var ammo = Instantiate(AmmoPrefab, newspawn.position, newspawn.rotation).GetComponent<Ammo>();

            ammo.FiredByEnemy = IsEnemyWeapon;
            ammo.Damage = Damage;
            ammo.Speed = ProjectileSpeed;

            CreateShotEffect();

            ResetTimer();

            PlaySoundEffect();
        }

        /// <summary>
        /// Sets the same Ammo fields as FireArc; the two differ only through the assigned prefab.
        /// </summary>
        protected virtual void FireHoming(GameObject target)
        {
            Transform newspawn = AmmoSpawns[ammoSpawnIndex];

            var ammo = Instantiate(AmmoPrefab, newspawn.position, newspawn.rotation).GetComponent<Ammo>();

            ammo.Target = target;
            ammo.FiredByEnemy = IsEnemyWeapon;
            ammo.Damage = Damage;
            ammo.Speed = ProjectileSpeed;
            ammo.SplashRadius = SplashRadius;

            CreateShotEffect();

            ResetTimer();

            PlaySoundEffect();
        }

        /// <summary>
        /// Applies Slowdown to every detected enemy each frame, skipping destroyed objects and dead
        /// enemies. The amount is not scaled by frame time.
        /// </summary>
        protected virtual void FireTemporal()
        {
            foreach(var target in detector.GetAllTargets())
            {
                if (target == null) continue;

                var enemy = target.GetComponent<Enemy>();
                if (enemy == null || enemy.Dead) continue;

                enemy.ApplyTemporalModifier(Slowdown);
            }
        }

        /// <summary>
        /// Keeps the field and the detector radius in step. This needs Awake to have run first.
        /// </summary>
        public void SetDetectionRange(float newRange)
        {
            this.DetectionRange = newRange;
            detector.SetDetectionRadius(newRange);
        }

        /// <summary>
        /// Spreads splash from the primary target to other enemies of the kinds this weapon
        /// targets.
        /// </summary>
        private void DoSplashDamage(GameObject target)
        {
            // Find nearby enemies, damage them
            if (enemyCollisionMask == -1) enemyCollisionMask = Utilities.GetCollisionMask(new string[] { "Enemy" });
            // The sweep uses four times SplashRadius around the target it hit; casting down by the
            // same distance covers enemies below it.
            float sphereCastRadius = this.SplashRadius * Constants.UNIT_SIZE;
            // Distances are measured from the primary target's position, not from the shot's
            // origin.
            Vector3 impact = target.transform.position;
            var hits = Physics.SphereCastAll(impact, sphereCastRadius, Vector3.down, sphereCastRadius, enemyCollisionMask);
        
            if (hits != null && hits.Length > 0)
            {
                foreach (var h in hits)
                {
                    // GetComponentInParent maps a child collider to its Enemy.
                    var enemy = h.collider.GetComponentInParent<Enemy>();
                    // The primary target is excluded because it already took full Damage.
                    if (enemy != null && enemy.gameObject != target)
                    {
                        // Splash hurts air or ground enemies only if the detector targets that
                        // kind.
                        if ((enemy.IsFlying && detector.TargetsAir) || (!enemy.IsFlying && detector.TargetsGround))
                        {
                            // Falloff is linear from the impact: with radius 8, an enemy 6 away
                            // gets (8-6)/8 = 0.25 of Damage. The sweep also reaches enemies
                            // beyond the radius; they take nothing.
                            float damageMultiple = (sphereCastRadius - Vector3.Distance(impact, h.collider.transform.position)) / sphereCastRadius;
                            if (damageMultiple > 0f)
                            {
                                enemy.TakeDamage(damageMultiple * Damage);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Spawns the muzzle effect at the current spawn point and advances the index with
        /// wrap-around, so with three spawns shots go 0, 1, 2, 0. When ShotEffectName is None, the
        /// index never moves and every shot uses spawn 0. Only FireImmediate passes a target, so
        /// only its shots can draw a bullet trail.
        /// </summary>
        protected virtual void CreateShotEffect(Transform target = null)
        {
            if (ShotEffectName != EffectPool.EffectName.None)
            {
                var effect = EffectPool.CreateEffect(ShotEffectName);

                Transform newspawn = AmmoSpawns[ammoSpawnIndex];
                effect.transform.position = newspawn.position;
                effect.transform.rotation = newspawn.rotation;

                if(UseBulletTrail && target != null)
                    BulletTrail.CreateTrailObject(newspawn.position, target.position);

                ammoSpawnIndex++;
                if (ammoSpawnIndex >= AmmoSpawns.Length) ammoSpawnIndex = 0;
            }
        }

        /// <summary>
        /// Places the hit effect at the target's position and rotation. It is skipped when
        /// ShotHitEffectName is None.
        /// </summary>
        protected virtual void CreateShotHitEffect(Transform target)
        {
            if (ShotHitEffectName != EffectPool.EffectName.None)
            {
                var effect = EffectPool.CreateEffect(ShotHitEffectName);

                effect.transform.position = target.position;
                effect.transform.rotation = target.rotation;
            }
        }

        private void PlaySoundEffect()
        {
            SoundEffectManager.PlaySound(Utilities.SelectRandomlyFromArray(FireSounds), AmmoSpawns[ammoSpawnIndex].position, false, FireSoundPitchVariance, true);
        }

        /// <summary>
        /// Parents the loop source at the weapon's origin so the sound follows the turret.
        /// </summary>
        private void SetupLoopSound()
        {
            loopSound = SoundEffectManager.CreateLoopAudioSource(FireSounds[0]);
            loopSound.transform.parent = transform;
            loopSound.transform.localPosition = Vector3.zero;
        }

        private void PlayLoopSound()
        {
            // Called every frame, so the loop is not started while the time scale is zero and
            // starts once it leaves zero.
            if (!loopSound.isPlaying && !Mathf.Approximately(Time.timeScale, 0f)) loopSound.Play();
        }

        private void StopLoopSound()
        {
            // This relies on loopSound existing, which holds only for Beam and Temporal weapons.
            loopSound.Stop();
        }
    }
}
