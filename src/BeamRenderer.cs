/*
 * Draws a beam between two transforms. While it is shown, LateUpdate moves a start object and an
 * end object onto From and Target and stretches a two-point line between them. BeamStart's active
 * state is also the on/off flag that StartRendering and StopRendering switch along with both ends.
 */
using Meldelin;
using UnityEngine;

namespace IslandDefence
{
	public class BeamRenderer : LANBEVIAGameObject
	{
		public GameObject
			BeamStart,
			BeamEnd;

		public LineRenderer BeamMiddle;

		public Transform From { get; set; }

		public Transform Target { get; set; }

		void Start ()
		{
			StopRendering ();

			BeamMiddle.positionCount = 2;
		}

		void LateUpdate ()
		{
			//No beam = nothing to update
			if (!BeamStart.activeSelf)
			{
				return;
			}

			// A destroyed endpoint compares equal to null in Unity, so the beam hides itself and
			// forgets both ends.
			if (From == null || Target == null)
			{
				StopRendering ();
				return;
			}

			BeamStart.transform.position = From.transform.position;
			BeamStart.transform.forward = From.transform.forward;

			BeamEnd.transform.position = Target.transform.position;
			BeamEnd.transform.forward = From.transform.forward;

			BeamMiddle.SetPosition (0, BeamStart.transform.position);
			BeamMiddle.SetPosition (1, BeamEnd.transform.position);
		}

		public void StartRendering (Transform from, Transform target)
		{
			if (from == From && target == Target && BeamStart.activeSelf)
			{
				return;
			}

			BeamStart.SetActive (true);
			BeamEnd.SetActive (true);
			BeamMiddle.gameObject.SetActive (true);

			From = from;
			Target = target;
		}

		public void StopRendering ()
		{
			if (!BeamStart.activeSelf)
			{
				return;
			}

			BeamStart.SetActive (false);
			BeamEnd.SetActive (false);
			BeamMiddle.gameObject.SetActive (false);

			From = null;
			Target = null;
		}
	}
}
