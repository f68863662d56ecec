/*
 * Shows upgrade and disabled markers for a tower as a UI element that follows it on screen. Awake
 * loads the icon prefab once into a static cache, gives each tower its own instance under the
 * in-game UI parent, and finds the children named Upgrade and Disabled, so the prefab must contain
 * both. Update sets each marker from the Tower on the same object, and both stay hidden until the
 * tower is placed. LateUpdate projects a point above the tower into screen space, and OnDestroy
 * removes the instance along with the tower.
 */
#pragma warning disable 0414, 0649, 0108
using TMPro;
using UnityEngine;
using Meldelin;

namespace IslandDefence
{
    public class TowerIcons : CBGUIComponent
    {
        /// <summary>
        /// World units above the tower's pivot where the icons are anchored.
        /// </summary>
        protected const float ICON_OFFSET_Y = 14f;

        protected static GameObject iconsPrefab;

        protected GameObject iconsInstance;
        protected GameObject disabledIcon;
        protected GameObject upgradeIcon;

        protected Tower tower;

        void Awake()
        {
            if (iconsPrefab == null)
            {
                iconsPrefab = Resources.Load<GameObject>("Prefabs/UI/Tower Icons");
            }

            iconsInstance = Instantiate(iconsPrefab, UIManager.IN_GAME_PARENT);
            upgradeIcon = iconsInstance.transform.Find("Upgrade").gameObject;
            disabledIcon = iconsInstance.transform.Find("Disabled").gameObject;
            tower = GetComponent<Tower>();
        }

        void Update()
        {
            SetUpgradeIconVisibility(tower.Placed && tower.CanUpgrade);
            // Disrupted counts as a number here: any value above zero shows the disabled marker.
            SetDisabledIconVisibility(tower.Placed && tower.Disrupted > 0);
        }

        void LateUpdate()
        {
            // Running in LateUpdate uses the tower position after this frame's movement has been
            // applied.
            iconsInstance.transform.position = Camera.main.WorldToScreenPoint(transform.position + Vector3.up * ICON_OFFSET_Y);
        }

        void OnDestroy()
        {
            // The icons live under the UI parent and not under the tower, so they must be
            // destroyed here explicitly.
            Destroy(iconsInstance);
            iconsInstance = null;
        }

        void ShowUpgradeIcon()
        {
            if (!upgradeIcon.activeSelf)
            {
                upgradeIcon.SetActive(true);
            }
        }

        /// <summary>
        /// SetActive is called only when the state changes, so an unchanged state costs just a
        /// comparison each frame.
        /// </summary>
        void SetUpgradeIconVisibility(bool visible)
        {
            if (upgradeIcon.activeSelf != visible)
            {
                upgradeIcon.SetActive(visible);
            }
        }

        void SetDisabledIconVisibility(bool visible)
        {
            if (disabledIcon.activeSelf != visible)
            {
                disabledIcon.SetActive(visible);
            }
        }
    }
}
#pragma warning restore 0414, 0649, 0108
