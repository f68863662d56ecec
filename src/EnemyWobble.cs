/*
 * Keeps an object drifting: each tween moves its local position to a random x and y within the
 * WobbleVariance bounds, with z at 0, over WobbleTime seconds, and its completion starts the next.
 */
using UnityEngine;
using DG.Tweening;
using Meldelin;

namespace IslandDefence
{
    public class EnemyWobble : LANBEVIAGameObject
    {
        public float WobbleTime;
        public Vector2 WobbleVarianceMin;
        public Vector2 WobbleVarianceMax;

        Tweener tween;

        void Start()
        {
            SetNewWobblePoint();
        }

        void SetNewWobblePoint()
        {
            if (tween != null)
            {
                // Kills the previous tween by id before the new one replaces it.
                DOTween.Kill(tween.id);
            }

            tween = transform.DOLocalMove(new Vector3(Random.Range(WobbleVarianceMin.x, WobbleVarianceMax.x), Random.Range(WobbleVarianceMin.y, WobbleVarianceMax.y), 0), WobbleTime);
            tween.onComplete = () => SetNewWobblePoint();
        }
    }
}
