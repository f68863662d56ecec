using Meldelin;
using UnityEngine;
using UnityEngine.UI;

namespace IslandDefence
{
    /// <summary>
    /// One of the HUD's build buttons. A click starts construction of Building when the player can
    /// afford it; hovering shows the building's details, and leaving clears the highlight.
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class BuildButton : HoverHandler
    {
        public Building Building;

        void Awake()
        {
            GetComponent<Button>().onClick.AddListener(OnClick);
            OnHoverCallback = () => EventSystem.Publish(new BuildButtonHoveredEvent(Building, transform));
            OnUnhoverCallback = () => EventSystem.Publish(new BuildingHighlightChangedEvent(null));
        }

        private void OnClick()
        {
            if (Building.CanAfford)
            {
                EventSystem.Publish(new StartConstructionEvent(Building));
                SoundEffectManager.PlaySound(SoundEffectName.SelectTowerToBuy, Vector3.zero, true);
            }
            else
            {
                SoundEffectManager.PlaySound(SoundEffectName.SelectTowerToBuyUnavailable, Vector3.zero, true);
            }
        }
    }
}
