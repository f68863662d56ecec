/*
 * Moves bullet-trail objects in a straight line from a start point to a target at a fixed speed,
 * then hides them and queues them for reuse. CreateTrailObject is the entry point: it lazily loads
 * the prefab and creates the queue and parent, takes a queued trail or instantiates a new one,
 * positions it and sets Target. Update advances the trail and, on arrival, schedules ReturnToPool
 * after StopLifetime seconds.
 */
using System.Collections.Generic;
using Meldelin;
using UnityEngine;

namespace IslandDefence
{
    public class BulletTrail : LANBEVIAGameObject
    {
        /// <summary>
        /// World units per second; each Update adds Time.deltaTime times this to travelledDistance.
        /// </summary>
        public float Speed;
        /// <summary>
        /// Seconds a trail stays at its target after arriving, before it is hidden and queued
        /// again.
        /// </summary>
        public float StopLifetime;
        
        private float totalDistance;
        private float travelledDistance;
        private Vector3 startPos;
        
        private static GameObject trailPrefab;
        private static GameObject trailParent;
        private static Queue<BulletTrail> pooledTrails;
        protected Vector3 target;
        
        public Vector3 Target
        {
            get
            {
                return target;
            }
            set
            {
                target = value;
                // startPos is read from the current position, so the trail must be moved before
                // Target is assigned, as CreateTrailObject does.
                startPos = transform.position;
                transform.forward = value - startPos;
                totalDistance = Vector3.Distance(startPos, target);
                travelledDistance = 0f;
                // A zero-length shot has already arrived, so its return to the pool is scheduled now.
                if (Mathf.Approximately(totalDistance, 0f))
                {
                    Timer.CreateTimer(gameObject, StopLifetime, () => { ReturnToPool(this); });
                }
            }
        }

        private void Update()
        {
            // An arrived trail has already scheduled its return to the pool.
            if (Mathf.Approximately(travelledDistance, totalDistance))
            {
                return;
            }

            travelledDistance += Time.deltaTime * Speed;
            // Clamping makes the lerp fraction reach exactly 1, so the trail stops on the target
            // and the arrival test below passes. Example: 10 units at Speed 50 with 0.02 s frames
            // takes 10 frames.
            if (travelledDistance > totalDistance)
            {
                travelledDistance = totalDistance;
            }
            transform.position = Vector3.Lerp(startPos, target, travelledDistance / totalDistance);

            if (Mathf.Approximately(travelledDistance, totalDistance))
            {
                // Reached target
                Timer.CreateTimer(gameObject, StopLifetime, () => { ReturnToPool(this); });
            }
        }

        public static void CreateTrailObject(Vector3 startPos, Vector3 target)
        {
            if (trailPrefab == null)
            {
                trailPrefab = Resources.Load<GameObject>("Effects/Bullet Trail");
            }

            if (pooledTrails == null)
            {
                pooledTrails = new Queue<BulletTrail>();
            }

            if (trailParent == null)
            {
                trailParent = new GameObject("Bullet Trails");
            }

            BulletTrail trailObject = null;
            if (pooledTrails.Count > 0)
            {
                trailObject = pooledTrails.Dequeue();
            }
            else
            {
                // Need a new one
                GameObject newInstance = GameObject.Instantiate(trailPrefab);
                newInstance.transform.SetParent(trailParent.transform);
                trailObject = newInstance.GetComponent<BulletTrail>();
            }

            trailObject.transform.position = startPos;
            trailObject.Target = target;
            // Activated last, after Target is set, so a reused trail never runs Update with the
            // previous shot's path.
            trailObject.gameObject.SetActive(true);
        }

        private static void ReturnToPool(BulletTrail trail)
        {
            if (pooledTrails == null)
            {
                pooledTrails = new Queue<BulletTrail>();
            }
            trail.gameObject.SetActive(false);
            pooledTrails.Enqueue(trail);
        }
    }
}
