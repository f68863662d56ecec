/*
 * Flies a bird group at a fixed height of 54 between random points on the edges of a 384 by 384
 * square. Awake places the group on an edge and picks a target, Update steers toward it and picks
 * a new one once within 4 units, and a group that drifts 480 or more from the square's centre is
 * moved to a fresh edge point.
 */
using Meldelin;
using UnityEngine;

namespace IslandDefence
{

    public class BirdGroup : CBGGameObject
    {
        protected const float SPEED = 10f;
        protected const float TURN_SPEED = 0.75f;
        protected const float FLIGHT_HEIGHT = 54f;
        protected const float MIN_TARGET_DISTANCE = 192f;
        protected const float MAX_OFF_MAP_DISTANCE = 480f;

        /// <summary>
        /// Centre of the square the edge points lie on; only the off-map distance check uses it.
        /// </summary>
        protected static readonly Vector3 MID_POINT = new Vector3(192f, FLIGHT_HEIGHT, 192f);

        protected Vector3 target;

        private void Awake()
        {
            SetStartPosition();
            GenerateNewTarget();
            transform.forward = target - transform.position;
        }

        private void Start()
        {
            foreach (Animator anim in GetComponentsInChildren<Animator>())
            {
                anim.playbackTime = Random.Range(0f, 1f);
            }
        }

        private void Update()
        {
            if (Vector3.Distance(target, transform.position) < 4f)
            {
                GenerateNewTarget();
            }

            // The heading moves 0.75 × deltaTime of the way toward the target direction each frame
            // (about 1.25% at 60 fps), so turns are wide arcs; assigning transform.forward makes
            // it unit length again, so the group moves 10 units per second.
            transform.forward = Vector3.Lerp(transform.forward, (target - transform.position).normalized, Time.deltaTime * TURN_SPEED);
            transform.position += (transform.forward * Time.deltaTime * SPEED);

            if (Vector3.Distance(transform.position, MID_POINT) >= MAX_OFF_MAP_DISTANCE)
            {
                SetStartPosition();
                GenerateNewTarget();
            }
        }

        private void SetStartPosition()
        {
            transform.position = GetNewDestination();
        }

        private void GenerateNewTarget()
        {
            // Redraws until the new point is at least 192 from the previous target; on the first
            // call the previous target is still the zero vector.
            Vector3 oldTarget = target;

            do
            {
                target = GetNewDestination();
            }
            while (Vector3.Distance(oldTarget, target) < MIN_TARGET_DISTANCE);
        }

        private Vector3 GetNewDestination()
        {
            Vector3 randOutsideMap = Vector3.zero;
            randOutsideMap.y = FLIGHT_HEIGHT;

            // Picks one of four edges: 0 is x = 0, 1 is x = 384, 2 is z = 0 and 3 is z = 384, with
            // the other coordinate random along that edge.
            switch (Random.Range(0, 4))
            {
                case 0:
                    randOutsideMap.z = Random.Range(0f, 384);
                    break;
                case 1:
                    randOutsideMap.x = 384;
                    randOutsideMap.z = Random.Range(0f, 384);
                    break;
                case 2:
                    randOutsideMap.x = Random.Range(0f, 384);
                    break;
                case 3:
                    randOutsideMap.x = Random.Range(0f, 384);
                    randOutsideMap.z = 384;
                    break;
                default:
                    break;
            }

            return randOutsideMap;
        }
    }

}
