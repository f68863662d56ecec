// Stand-in for the Unity engine's UnityEngine.Camera: an orthographic projection from the camera's transform onto
// a screen of Screen.width by Screen.height pixels (the only projection the stand-in has).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        private static readonly List<Camera> cameras = new List<Camera>();

        /// <summary>Where rays from the screen start, in front of the camera.</summary>
        private const float NearClipPlane = 0.3f;

        public bool orthographic;
        public float orthographicSize = 5f;

        public Camera()
        {
            cameras.Add(this);
        }

        /// <summary>The first enabled camera in the scene whose object is active and tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                cameras.RemoveAll(c => c.destroyed);
                foreach (Camera c in cameras)
                {
                    if (c.isActiveAndEnabled && c.gameObject.InScene && c.gameObject.CompareTag("MainCamera"))
                    {
                        return c;
                    }
                }
                return null;
            }
        }

        private float HalfHeight
        {
            get { return orthographicSize; }
        }

        private float HalfWidth
        {
            get { return orthographicSize * Screen.width / Math.Max(1, Screen.height); }
        }

        /// <summary>x, y from 0 to 1 across the view (0, 0 bottom left); z the distance in front of the camera.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 offset = position - t.position;
            return new Vector3(
                Vector3.Dot(offset, t.right) / (2f * HalfWidth) + 0.5f,
                Vector3.Dot(offset, t.up) / (2f * HalfHeight) + 0.5f,
                Vector3.Dot(offset, t.forward));
        }

        /// <summary>Pixels from the bottom left of the screen; z the distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Transform t = transform;
            return t.position
                + t.right * ((position.x - 0.5f) * 2f * HalfWidth)
                + t.up * ((position.y - 0.5f) * 2f * HalfHeight)
                + t.forward * position.z;
        }

        /// <summary>A ray along the camera's forward through the screen point, starting at the near plane.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            var viewport = new Vector3(position.x / Screen.width, position.y / Screen.height, NearClipPlane);
            return new Ray(ViewportToWorldPoint(viewport), transform.forward);
        }

        public override string ToString()
        {
            return "Camera " + (orthographic ? "orthographic size " + orthographicSize.ToString("0.##") : "size " + orthographicSize.ToString("0.##"))
                + (enabled ? "" : " disabled");
        }
    }
}
