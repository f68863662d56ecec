/*
 * Drives one shared tooltip through static state, so any code can show placement messages through
 * the static methods. Awake creates the tooltip under the in-game UI parent and stores it in
 * static fields; it has to run before any static method is used. Each LateUpdate either keeps a
 * placement message requested that frame or shows the hovered entity's TooltipTarget text, and
 * hides the tooltip when neither applies. The placement flag is cleared after one frame, so
 * placement code must call ShowTooltipForPlacement every frame to keep its message up.
 */
#pragma warning disable 0414, 0649, 0108
using UnityEngine;
using TMPro;
using Meldelin;

namespace IslandDefence
{
    public class TooltipManager : CBGUIComponent
    {
        /// <summary>
        /// Fraction of screen height, e.g. on a 1080-pixel screen the tooltip sits about 65 pixels
        /// below the cursor.
        /// </summary>
        protected const float TOOLTIP_Y_OFFSET = 0.060f;

        protected static GameObject tooltipInstance = null;
        protected static RectTransform tooltipRectTransform;
        protected static TextMeshProUGUI tooltipText;

        protected static bool constructionTooltipShowing = false;

        private void Awake()
        {
            // Another instance of this component would create a second tooltip and replace these
            // static references.
            tooltipInstance = Instantiate(Resources.Load<GameObject>("Prefabs/UI/Tooltip"), UIManager.IN_GAME_PARENT);
            tooltipRectTransform = tooltipInstance.GetComponent<RectTransform>();
            tooltipText = tooltipInstance.GetComponentInChildren<TextMeshProUGUI>();
        }

        private void LateUpdate()
        {
            // A placement message keeps priority over hover tooltips for this frame only; clearing
            // the flag lets hover logic take over next frame unless placement asks again.
            if (constructionTooltipShowing)
            {
                UpdatePosition();
                constructionTooltipShowing = false;
                return;
            }

            // Update tooltip for non-construction selection
            bool hasTooltip = false;
            // Hover tooltips appear only while the player is playing; otherwise the tooltip is
            // hidden below.
            if (Player.IsPlaying)
            {
                GameObject hovered = SelectionManager.GetHoveredEntity();
                if (hovered != null)
                {
                    TooltipTarget target = hovered.GetComponent<TooltipTarget>();
                    if (target != null)
                    {
                        hasTooltip = true;

                        UpdatePosition();

                        tooltipText.text = target.Tooltip;
                        ShowTooltip();
                    }
                }
            }

            if (!hasTooltip)
            {
                HideTooltip();
            }
        }

        private static void UpdatePosition()
        {
            // Move tooltip to mouse location
            Vector3 mousePosition = Input.mousePosition;
            // Depth is cleared so only the screen x and y of the cursor place the tooltip.
            mousePosition.z = 0;

            // Set small bias to position tooltip in-view
            Vector3 yOffset = TOOLTIP_Y_OFFSET * Screen.height * Vector3.down;

            // Update UI position
            tooltipRectTransform.position = mousePosition + yOffset;
        }

        private static void HideTooltip()
        {
            tooltipInstance.SetActive(false);
        }

        private static void ShowTooltip()
        {
            tooltipInstance.SetActive(true);
        }

        /// <summary>
        /// Sets the flag that the next LateUpdate reads, so the message stays only while this is
        /// called each frame.
        /// </summary>
        public static void ShowTooltipForPlacement(string reason)
        {
            constructionTooltipShowing = true;

            tooltipText.text = reason;

            ShowTooltip();
        }

        /// <summary>
        /// Hides at once instead of waiting for LateUpdate to fall through to the hover check.
        /// </summary>
        public static void HideTooltipForPlacement()
        {
            constructionTooltipShowing = false;
            HideTooltip();
        }
    }
}
#pragma warning restore 0414, 0649, 0108
