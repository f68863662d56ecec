/*
 * Shows a circular range on the ground with a child Projector, whose size SetRadius sets and which
 * Show and Hide switch on and off.
 */
using UnityEngine;
using Meldelin;

namespace IslandDefence {
    public class RangeRenderer : LANBEVIAGameObject
    {

        public const int SPLITS = 90;
        protected Projector projector;

        void Awake()
        {
            projector = GetComponentInChildren<Projector>();
            Destroy(GetComponentInChildren<TextMesh>());
        }

        void Update()
        {
            // The far clip follows the projector's height above sea level plus a small margin, so
            // the projection reaches down to sea level.
            projector.farClipPlane = Mathf.Abs(projector.transform.position.y - MapGenerator.SEA_LEVEL) + 0.05f;
        }

        public void SetRadius(float radius)
        {
            projector.orthographicSize = radius;
        }

        public void SetColor(Color newColor)
        {
        }

        public void Show(float alpha)
        {
            projector.enabled = true;
        }

        public void Hide()
        {
            projector.enabled = false;
        }
    }
}
