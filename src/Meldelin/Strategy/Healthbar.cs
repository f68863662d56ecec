using UnityEngine;
using UnityEngine.UI;

namespace Meldelin.Strategy
{
    /// <summary>
    /// A value bar drawn by filling BarInner from left to right by Value / MaxValue. With a Target
    /// set, the bar follows that object on screen, TargetOffset above it in world units.
    /// </summary>
    public class Healthbar : CBGUIComponent
    {
        /// <summary>
        /// The fill image; its fillAmount shows Value / MaxValue.
        /// </summary>
        public Image BarInner;

        /// <summary>
        /// The world object the bar follows on screen; null leaves the bar where it is.
        /// </summary>
        public Transform Target;

        /// <summary>
        /// World-space offset from Target's position to the point the bar is drawn at.
        /// </summary>
        public Vector3 TargetOffset;

        protected float currentValue;
        protected float maxValue;

        /// <summary>
        /// The current value; setting it redraws the bar.
        /// </summary>
        public float Value
        {
            get
            {
                return currentValue;
            }
            set
            {
                currentValue = value;
                UpdateBar();
            }
        }

        /// <summary>
        /// The value of a full bar; setting it redraws the bar.
        /// </summary>
        public float MaxValue
        {
            get
            {
                return maxValue;
            }
            set
            {
                maxValue = value;
                UpdateBar();
            }
        }

        /// <summary>
        /// Redraws the bar from Value and MaxValue.
        /// </summary>
        public void UpdateBar()
        {
            UpdateLeftToRightBar();
        }

        /// <summary>
        /// Fills BarInner horizontally from the left by Value / MaxValue, clamped to 0..1; an
        /// empty bar when MaxValue is not positive.
        /// </summary>
        protected virtual void UpdateLeftToRightBar()
        {
            if (BarInner == null)
            {
                return;
            }

            BarInner.fillMethod = Image.FillMethod.Horizontal;
            BarInner.fillOrigin = 0;
            BarInner.fillAmount = maxValue > 0f ? Mathf.Clamp01(currentValue / maxValue) : 0f;
        }

        private void LateUpdate()
        {
            if (Target == null)
            {
                return;
            }

            Camera camera = Camera.main;
            if (camera == null)
            {
                return;
            }

            Vector3 screenPoint = camera.WorldToScreenPoint(Target.position + TargetOffset);
            Transform bar = RectTransform != null ? RectTransform : transform;
            bar.position = screenPoint;
        }
    }
}
