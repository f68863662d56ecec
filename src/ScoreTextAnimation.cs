/*
 * Floats a score label upward and fades it out over TimeVisible seconds, then destroys it. Start
 * records a world-space start point and a target one fraction of the screen higher, and registers
 * OnUpdate and OnFinished with Timer. Each update eases between those world points and converts
 * the result into screen coordinates for the UI text.
 */
#pragma warning disable 0649
using UnityEngine;
using TMPro;
using Meldelin;

namespace IslandDefence
{
    public class ScoreTextAnimation : LANBEVIAGameObject
    {
        public float TimeVisible = 0;

        [Range(0.01f, 1f)]
        public float ScreenPercentToMove = 0.100f;

        protected Vector3 moveFrom;
        protected Vector3 moveTo;
        protected TextMeshProUGUI text;
        protected Color textColor;

        void Start()
        {
            Timer.CreateTimer(this.gameObject, TimeVisible, OnFinished, OnUpdate);
            moveFrom = transform.position;
            Vector3 viewportPosition = Camera.main.WorldToViewportPoint(transform.position);
            // Shifting in viewport space makes the rise a share of screen height, e.g. 0.1 lifts
            // the label by a tenth of the screen.
            moveTo = Camera.main.ViewportToWorldPoint(viewportPosition + (Vector3.up * ScreenPercentToMove));
            text = GetComponent<TextMeshProUGUI>();
            textColor = text.color;
            // Text and color must be fetched first because OnUpdate uses them; this places the
            // label at its start screen position right away.
            OnUpdate(0f, 0f);
        }

        void OnFinished()
        {
            DestroyImmediate(gameObject);
        }

        void OnUpdate(float totalTime, float normalizedTime)
        {
            // The exponent shrinks as time passes, e.g. 0.25 gives about 0.35 and 0.5 gives about
            // 0.71, so most of the rise happens early.
            float t = Mathf.Pow(normalizedTime, 1f - normalizedTime); // Emphasize start of the animation.
            transform.position = Camera.main.WorldToScreenPoint(Vector3.Lerp(moveFrom, moveTo, t));

            // Alpha stays at 1 or above until halfway, then falls linearly, e.g. 0.75 gives 0.5
            // and 1 gives 0.
            textColor.a = 2f - (normalizedTime * 2f); // Fade out
            text.color = textColor;
        }
    }
}
#pragma warning restore 0649
