using System;
using System.Collections.Generic;
using Meldelin;
using UnityEngine;

namespace IslandDefence
{
	[RequireComponent (typeof (CapsuleCollider))]
	public class Detector : LANBEVIAGameObject
	{
		public Type DetectsType;

		public bool CanHitStealth;


		#region Properties

		/// <summary>
		/// Range is the capsule radius, read fresh on every call.
		/// </summary>
		public float Range
		{
			get
			{
				return GetComponent<CapsuleCollider> ().radius;
			}
		}

		public bool TargetsGround { get; set; }

		public bool TargetsAir { get; set; }

		#endregion Properties

		public TargettingMode TargetMode;

		public enum TargettingMode
		{
			First,
			Last,
			Strong,
			Weak
		}

		protected List<GameObject> detectionList;

		public bool PrioritiseDisruptor;

		protected List<Enemy> enemies;

		#region Unity functions

		private void Awake ()
		{
			gameObject.layer = LayerMask.NameToLayer ("Detector");
			detectionList = new List<GameObject> ();
			enemies = new List<Enemy> ();
		}

		#endregion Unity functions

		public GameObject GetNewTarget ()
		{
			Cleanup ();

			//Note - it's faster to just sort everything every time we want a new target

			GameObject firstEnemy = null;

			if (detectionList.Count > 0)
			{
				SortDetectionList ();

				foreach (Enemy enemy in enemies)
				{
					if (enemy != null)
					{
						// Without PrioritiseDisruptor the first live enemy in sort order is
						// returned; with it, the first Disruptor wins.
						if (!PrioritiseDisruptor || enemy.Identifier == Enemy.EnemyIdentifier.Disruptor)
						{
							return enemy.gameObject;
						}

						if (firstEnemy == null)
						{
							//Store the first enemy we find, in case there are no disruptors
							firstEnemy = enemy.gameObject;
						}
					}
				}
			}

			return firstEnemy;
		}

		/// <summary>
		/// Returns the live list without cleanup, so it may hold destroyed objects and callers can
		/// change it.
		/// </summary>
		public List<GameObject> GetAllTargets ()
		{
			return detectionList;
		}

		public bool HasTargets ()
		{
			Cleanup ();

			return detectionList.Count > 0;
		}

		#region Colliders

		private void OnTriggerEnter (Collider other)
		{
			if (other.GetComponentInParent (DetectsType) != null && other.GetComponentInParent<CommandCenter> () == null)
			{
				//Check if a non-AA unit tries to detect a stealth unit
				if (DetectsType == typeof (Enemy))
				{
					// Looked up the same way as the check above, so a collider on a child of the
					// enemy finds it too.
					Enemy enemy = other.GetComponentInParent<Enemy> ();

					if (!CanHitStealth && enemy.Identifier == Enemy.EnemyIdentifier.Stealth)
					{
						return;
					}

					//Check whether this detector can 'see' this enemy
					if ((!TargetsAir && enemy.IsFlying) || (!TargetsGround && !enemy.IsFlying))
					{
						return;
					}
				}

				detectionList.Add (other.gameObject);
				// detectionList and enemies are filled together but sorted separately, so only
				// enemies carries the targeting order.
				enemies.Add (other.GetComponent<Enemy> ());
			}
		}

		private void OnTriggerExit (Collider other)
		{
			if (other.GetComponentInParent (DetectsType) != null)
			{
				detectionList.Remove (other.gameObject);
				enemies.Remove (other.GetComponent<Enemy> ());
			}
		}

		#endregion Callbacks

		public void SetDetectionRadius (float radius)
		{
			GetComponent<CapsuleCollider> ().radius = radius;
		}

		private void Cleanup ()
		{
			// Iterates backwards so RemoveAt does not skip entries.
			for (int i = detectionList.Count - 1; i > -1; i--)
			{
				if (detectionList [i] == null || detectionList [i].transform == null)
				{
					detectionList.RemoveAt (i);
				}
			}

			for (int i = enemies.Count - 1; i > -1; i--)
			{
				if (enemies [i] == null || enemies [i].transform == null)
				{
					enemies.RemoveAt (i);
				}
			}
		}

		//Frame of last sort. If this is too similar to the current frame, do not sort the list
		private int lastSortFrame = -1;

		//How many frames need to have passed before the detection list should be re-sorted
		private const int SORT_FRAME_INTERVAL = 2;

		private void SortDetectionList ()
		{
			// Sorts at most every second frame; in between, the previous order is reused.
			if (Time.frameCount - lastSortFrame < SORT_FRAME_INTERVAL)
			{
				return;
			}

			switch (TargetMode)
			{
				case TargettingMode.First:
					{
						enemies.Sort (SortByFirst);
					}
					break;
				case TargettingMode.Last:
					{
						enemies.Sort (SortByLast);
					}
					break;
				case TargettingMode.Strong:
					{
						enemies.Sort (SortByStrong);
					}
					break;
				case TargettingMode.Weak:
					{
						enemies.Sort (SortByWeak);
					}
					break;
			}

			lastSortFrame = Time.frameCount;
		}

		#region Sorting

		private int SortByFirst (Enemy a, Enemy b)
		{
			return a.DistanceToEnd.CompareTo (b.DistanceToEnd);
		}
		private int SortByLast (Enemy a, Enemy b)
		{
			return b.DistanceToEnd.CompareTo (a.DistanceToEnd);
		}
		private int SortByStrong (Enemy a, Enemy b)
		{
			// Strong puts the highest max health first; ties go to whichever is closest to the
			// end.
			int compareResult = (b.CurrentLevel.MaxHealth).CompareTo (a.CurrentLevel.MaxHealth);
			if (compareResult == 0)
			{
				return SortByFirst (a, b);
			}
			else
			{
				return compareResult;
			}
		}
		private int SortByWeak (Enemy a, Enemy b)
		{
			int compareResult = (a.CurrentLevel.MaxHealth).CompareTo (b.CurrentLevel.MaxHealth);
			if (compareResult == 0)
			{
				return SortByFirst (a, b);
			}
			else
			{
				return compareResult;
			}
		}

		#endregion Sorting

	}
}
