/*
 * Moves an object around its starting local position, easing toward random points on a sphere of
 * radius WobbleVariance and picking a new point once it arrives.
 */
using Meldelin;
using Meldelin.Strategy;
using IslandDefence;
using UnityEngine;

namespace IslandDefence
{
	public class LocalPositionWobble : LANBEVIAGameObject
	{
		private const float MAX_WOBBLE_DISTANCE = 0.05f;

		protected Vector3 startPos;
		protected Vector3 wobbleTo;

		public float WobbleVariance = 1f;
		public float WobbleFrequency = 0.5f;

		private void Start()
		{
			startPos = transform.localPosition;
			CreateNewWobblePos();
			transform.localPosition = wobbleTo;
			CreateNewWobblePos();
		}

		private void Update()
		{
			// Lerp by deltaTime times frequency eases out. At 0.5 and 60 fps, each frame closes
			// about 0.8% of the remaining gap.
			transform.localPosition = Vector3.Lerp(transform.localPosition, wobbleTo, Time.deltaTime * WobbleFrequency);

			if (Vector3.Distance(transform.localPosition, wobbleTo) <= MAX_WOBBLE_DISTANCE)
			{
				CreateNewWobblePos();
			}
		}

		private void CreateNewWobblePos()
		{
			wobbleTo = startPos + Random.onUnitSphere * WobbleVariance;
		}
	}
}
