using Meldelin;
using UnityEngine;

namespace IslandDefence
{
	public class Ammo : LANBEVIAGameObject
	{
		protected Rigidbody rigidbody;

		//Maximum lifetime of ammo, in seconds
		protected const float MAX_LIFETIME = 10f;

		//The amount the projectile rises above the start and end points
		protected const float ARC_PEAK = 30f;

		protected float age;

		protected const float SOUND_EFFECT_VARIANCE = 0.2f;

		public bool
			IsArc,
			Homing;

		public EffectPool.EffectName ImpactEffectName;

		public SoundEffectName
			TravelSound,
			HitSound;

		protected AudioSource travelSound;

		public float Speed { get; set; } 
		public float Damage { get; set; }
		public float SplashRadius { get; set; }

		public bool FiredByEnemy { get; set; }

		//Only required for homing, otherwise leave it null
		public GameObject Target { get; set; }

		protected Vector3 startPos;
		protected float startDistance;
		protected float arcTime;
		protected Vector3 lastKnownTargetPos;

		#region Unity functions

		/// <summary>
		/// The rigidbody is made kinematic so only this script moves the projectile, while triggers
		/// still fire.
		/// </summary>
		protected virtual void Start ()
		{
			rigidbody = GetComponent<Rigidbody> ();
			rigidbody.useGravity = false;
			rigidbody.isKinematic = true;

			startPos = transform.position;
			if (Target != null)
			{
				lastKnownTargetPos = Target.transform.position;
				startDistance = Vector3.Distance (startPos, Target.transform.position);
				// Speed must be non-zero or arcTime becomes infinite; a zero distance kills the
				// ammo at once.
				if (startDistance > 0f)
				{
					arcTime = startDistance / Speed;
				}
				else
				{
					Die ();
				}
			}

			if (TravelSound != SoundEffectName.None)
			{
				travelSound = SoundEffectManager.CreateLoopAudioSource (TravelSound);
				travelSound.transform.parent = transform;
				travelSound.transform.localPosition = Vector3.zero;
				travelSound.Play ();
			}
		}

		protected virtual void Update ()
		{
			age += Time.deltaTime;

			//If ammo is homing and has no target, just destroy it
			//However, this is different for arcing, where we don't take update the target once it has been fired.
			//We just continue the arc beyond the spawn's starting point so it hits the ground some time after the enemy has been killed
			if (age >= MAX_LIFETIME || Homing && !IsArc && Target == null)
			{
				Die ();
				return;
			}

			if (IsArc)
			{
				UpdateArc ();
				return;
			}

			if (Homing)
			{
				float distance = 100000f;
				float moveDistance = Speed * Time.deltaTime;
				if (Target != null)
				{
					Enemy enemy = Target.GetComponent<Enemy> ();
					// Enemies that cannot be locked on do not steer the ammo, so it keeps its last
					// heading.
					if (enemy == null || enemy.CanLockOn)
					{
						transform.forward = Target.transform.position + TARGET_OFFSET - transform.position;
					}

					distance = Vector3.Distance (transform.position, Target.transform.position);

					// Snap onto the target when this frame's move would overshoot it.
					if (distance < moveDistance)
					{
						transform.position = Target.transform.position;
						HitTarget (Target.GetComponent<Enemy> ());
						return;
					}
				}

				transform.position += transform.forward * moveDistance;
			}
		}

		/// <summary>
		/// Homing ammo aims half a unit above the target's pivot.
		/// </summary>
		private static readonly Vector3 TARGET_OFFSET = Vector3.up * HALF_UNIT_SIZE;
		private const float HALF_UNIT_SIZE = Constants.UNIT_SIZE / 2;

		protected virtual void Die ()
		{
			// Splash happens on every death, including timeout and hitting the sea.
			if (SplashRadius > 0f)
			{
				SplashDamage ();
			}

			if (ImpactEffectName != EffectPool.EffectName.None)
			{
				GameObject impactEffect = EffectPool.CreateEffect (ImpactEffectName);
				impactEffect.transform.position = transform.position;
				// Arc impacts keep the effect's default rotation rather than the projectile's.
				if (!IsArc)
				{
					impactEffect.transform.rotation = transform.rotation;
				}
			}

			SoundEffectManager.PlaySound (HitSound, transform.position, false, SOUND_EFFECT_VARIANCE);

			Destroy (gameObject);
		}

		private void OnTriggerEnter (Collider other)
		{
			Enemy hitEnemy = other.GetComponentInParent<Enemy> ();
			if (hitEnemy != null)
			{
				HitTarget (hitEnemy);
			}

			//Destroy it when it hits the water. This is for when the user fires arc ammo directly at the water.
			if (other.tag == "Sea")
			{
				Die ();
			}
		}

		#endregion Unity functions

		private void HitTarget (Enemy target)
		{
			if (target != null)
			{
				thingHit = target.gameObject;
				target.TakeDamage (Damage);
			}

			Die ();
		}

		//Do AoE damage based on splash radius
		private void SplashDamage ()
		{
			float splashSize = SplashRadius * Constants.UNIT_SIZE;
			RaycastHit[] hits = Physics.SphereCastAll (transform.position, splashSize, Vector3.down, splashSize, Utilities.GetCollisionMask ("Enemy"));

			if (hits != null && hits.Length > 0)
			{
				foreach (RaycastHit hit in hits)
				{
					Enemy enemy = hit.collider.GetComponentInParent<Enemy> ();
					if (enemy != null && enemy.gameObject != thingHit)
					{
						// Linear falloff: with a splash of 10 and an enemy 4 away, the multiplier
						// is (10-4)/10 = 0.6.
						float hitDistance = splashSize - Vector3.Distance (transform.position, hit.collider.transform.position);
						//Linear drop off
						float damageMultiple = hitDistance / splashSize;

						// The sweep also reaches enemies whose centre lies past the radius; they take nothing.
						if (damageMultiple > 0f)
						{
							enemy.TakeDamage (damageMultiple * Damage);
						}
					}
				}
			}
		}
	
		protected GameObject thingHit;

		private void UpdateArc ()
		{
			// Die destroys the object at the end of the frame, so the rest of this update still
			// runs.
			if (age >= arcTime)
			{
				Die ();
			}

			//If the target is still alive, update its last known position, otherwise just keep going with the arc
			if (Target != null)
			{
				lastKnownTargetPos = Target.transform.position;
			}

			float completion = Mathf.Clamp01 (age / arcTime);

			//Get the point between the start and end based on the arcCompletion
			Vector3 newPos = Vector3.Lerp (startPos, lastKnownTargetPos, completion);
			//Add some height
			newPos.y += Mathf.Sin (completion * Mathf.PI) * ARC_PEAK;
			transform.position = newPos;
		}
	}
}
