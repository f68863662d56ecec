/*
 * Shows a floating info panel for whichever building is selected or, failing that, highlighted,
 * and lets the player sell it, upgrade it, change its targeting mode or set its disruptor
 * priority. Event handlers update the two shared references `selectedBuilding` and
 * `highlightedBuilding` and call `ConfigureAndShowForBuilding`, which fills in the title, buttons,
 * icons, stat bars and descriptions. Exact `Tower` instances go through `ConfigureForTower`; every
 * other type, subclasses of `Tower` included, goes through `ConfigureGeneric`. `LateUpdate` pins
 * the panel beside the shown building each frame and hides it once neither reference is set. The
 * static upgrade-bar methods reach the panel through the instance stored in `Awake`.
 */
using System;
using UnityEngine;
using Meldelin;
using TMPro;
using UnityEngine.UI;

namespace IslandDefence
{

    public class BuildingInfoPanel : CBGUIComponent
    {
        /// <summary>
        /// Set in `Awake`, so if several panels exist the last one to wake wins. `ShowUpgradeBars`
        /// and `HideUpgradeBars` throw if they are called before any `Awake` has run.
        /// </summary>
        private static BuildingInfoPanel Singleton;
        
        private static readonly string TARGET_PRIORITY_TEXT = "Targetting Mode";
        private static readonly string DESCRIPTION_TEXT     = "Description";
        
        /// <summary>
        /// Compared with `GetType()` in `ToggleDescriptionsForBuilding`, so only exact
        /// `ResourceHarvester` instances get the credits-per-wave text.
        /// </summary>
        private static readonly Type RESOURCE_BUILDING_TYPE = typeof(ResourceHarvester);
        
        public const float HEALTHBAR_CHUNK_MODULUS = 0.05f; //5%
        
        /// <summary>
        /// Multiplied by `Screen.height` when a build button is hovered, so it is a fraction of the
        /// screen height. For example, a y of 0.1 on a 1080-pixel screen lifts the panel 108
        /// pixels.
        /// </summary>
        public Vector3 ButtonScreenOffset;
        
        public Image PointerNub;

        public TextMeshProUGUI Title;
        public TextMeshProUGUI Description1;
        public TextMeshProUGUI Description2;

        public Image TierIcon;
        public Image TargetIcon;

        public Healthbar Bar1;
        public Healthbar Bar2;
        public Healthbar Bar3;

        public TextMeshProUGUI Panel2Title;
        
        public Button TargetPriorityFirstButton;
        public Button TargetPriorityLastButton;
        public Button TargetPriorityStrongButton;
        public Button TargetPriorityWeakButton;
        public Button SellButton;
        public TextMeshProUGUI SellButtonAmount;
        
        public Button UpgradeButton;
        public TextMeshProUGUI UpgradeButtonAmount;
        
        public Toggle PrioritiseDisruptorToggle;

        /// <summary>
        /// The selection wins over the highlight wherever both are set. `OnBuildingSelected` sets
        /// both to the same building.
        /// </summary>
        protected Building selectedBuilding;
        protected Building highlightedBuilding;
        
        public Sprite[] UpgradeIcons;

        public Sprite AttacksAirIcon;
        public Sprite AttacksGroundIcon;
        public Sprite AttacksBothIcon;
        public Sprite BlankIcon;

        #region Monos

        /// <summary>
        /// Listeners and subscriptions are wired once here. The panel then starts hidden until an
        /// event shows it.
        /// </summary>
        private void Awake()
        {
            Singleton = this;
            
            // Setup button actions
            SellButton.onClick.AddListener(Sell);
            UpgradeButton.onClick.AddListener(Upgrade);
            PrioritiseDisruptorToggle.onValueChanged.AddListener(OnDisruptorPriorityToggleChanged);

            ConfigureTargetPriorityButtons();

            // Subbing to events
            EventSystem.Subscribe<BuildingSelectedEvent>(OnBuildingSelected, this);
            EventSystem.Subscribe<BuildingDestroyedEvent>(OnBuildingDestroyed, this);
            EventSystem.Subscribe<CancelSelectionEvent>(OnSelectionCancelled, this);
            EventSystem.Subscribe<BuildingHighlightChangedEvent>(OnBuildingHighlightChanged, this);
            EventSystem.Subscribe<BuildButtonHoveredEvent>(OnBuildButtonHovered, this);
            
            // Display nothing to start with
            Hide();
        }

        /// <summary>
        /// Unity calls this only while the panel object is active, so after `Hide` the panel stays
        /// inactive until an event handler calls `Show`.
        /// </summary>
        private void LateUpdate()
        {
            if (selectedBuilding == null &&
                highlightedBuilding == null)
            {
                // This only deactivates the object. The null check below still returns before any
                // positioning is done.
                Hide();
            }

            Building b = (selectedBuilding == null) ? highlightedBuilding : selectedBuilding;
            // Unplaced buildings, such as the one behind a hovered build button, return here. The
            // position set by `OnBuildButtonHovered` therefore stays.
            if (b == null || !b.Placed) return;

            Vector3 screenRightToLeft = Vector3.zero;
            // The offset is the building's full width in world units, signed by the camera's right
            // vector and negated, so the panel sits to the side of the building whichever way the
            // camera faces.
            screenRightToLeft.x = b.Size.Width * Constants.UNIT_SIZE * Camera.main.transform.right.x * -1;
            // Lifts the anchor by half the building's height in world units before it is projected
            // to screen space.
            screenRightToLeft.y = b.Size.Height / 2f * Constants.UNIT_SIZE;

            this.transform.position = Camera.main.WorldToScreenPoint(b.transform.position + screenRightToLeft);

            // Hide upgrade button if at max level
            // Can't replace GetType stuff here with "is" as we don't know "b" type at compile-time, so can't cast it to check the next condition
            if (b.GetType() == typeof(Tower))
            {
                // Refreshed every frame so the button follows upgrade availability even when no
                // event reconfigures the panel.
                UpgradeButton.interactable = ((Tower)b).CanUpgrade;
            }
        }
        
        #endregion

        #region Event Handling 
        
        private void OnBuildingSelected(BuildingSelectedEvent e)
        {
            // Selected first, so the disruptor toggle set while configuring writes to this
            // building and not to the one selected before.
            selectedBuilding = e.Target;
            ConfigureAndShowForBuilding(e.Target);

            // Set after configuring, so a later cancel sees selection and highlight as equal and
            // clears both.
            highlightedBuilding = selectedBuilding;
        }

        private void OnBuildingDestroyed(BuildingDestroyedEvent e)
        {
            // Only the selection is cleared here. A destroyed highlighted building is not
            // reconfigured; the panel hides through `LateUpdate` once both references compare
            // null.
            if (e.Target == selectedBuilding)
            {
                selectedBuilding = null;
            }

            // A surviving highlighted building takes over the panel. This covers the case where
            // the destroyed building was the selection.
            if (e.Target != highlightedBuilding && highlightedBuilding != null)
            {
                ConfigureAndShowForBuilding(highlightedBuilding);
            }
        }

        private void OnSelectionCancelled(CancelSelectionEvent e)
        {
            if (selectedBuilding == highlightedBuilding)
            {
                // Clearing both means nothing gets reconfigured below, and the next `LateUpdate`
                // hides the panel.
                highlightedBuilding = null;
            }

            selectedBuilding = null;
            if (highlightedBuilding != null)
            {
                ConfigureAndShowForBuilding(highlightedBuilding);
            }
        }

        private void OnBuildingHighlightChanged(BuildingHighlightChangedEvent e)
        {
            highlightedBuilding = e.Target;
            PointerNub.enabled = true; // We're hitting buildings again, so enable the nub.
            
            // Priority order: highlight only when nothing is selected, otherwise the selection,
            // otherwise hide. A null highlight with a live selection keeps the selection shown.
            if (highlightedBuilding != null && selectedBuilding == null)
            {
                ConfigureAndShowForBuilding(highlightedBuilding);
            }
            else if (selectedBuilding != null)
            {
                ConfigureAndShowForBuilding(selectedBuilding);
            }
            else
            {
                Hide();
            }
        }

        private void OnBuildButtonHovered(BuildButtonHoveredEvent e)
        {
            // Reuses the highlight path to configure the panel, then overrides the position.
            // `LateUpdate` only moves it again for placed buildings.
            OnBuildingHighlightChanged(new BuildingHighlightChangedEvent(e.Target));
            transform.position = e.Button.transform.position + ButtonScreenOffset * Screen.height;
            PointerNub.enabled = false; // Otherwise this would point to nowhere useful in a fucky location
        }
        
        #endregion region

        #region Configurators

        private void ConfigureAndShowForBuilding(Building b)
        {
            Title.text = Utilities.GetNameWithoutClone(b.gameObject);

            // Sell and upgrade controls appear only for placed buildings, so hovering a build
            // button shows stats without actions.
            if (b.Placed)
            {
                SellButton.gameObject.SetActive(true);
                UpgradeButton.gameObject.SetActive(true);
                // Only this text is refreshed here. Whether the upgrade button is interactable is
                // decided later by the tower or generic configurator.
                SellButtonAmount.text = "+" + b.GetSellAmount(false);
            }
            else
            {
                SellButton.gameObject.SetActive(false);
                UpgradeButton.gameObject.SetActive(false);
            }

            // An exact type check, so a subclass of `Tower` falls through to `ConfigureGeneric`.
            if (b.GetType() == typeof(Tower))
            {
                ConfigureForTower(b);
            }
            else
            {
                ConfigureGeneric(b);
            }

            Show();
        }

        private void ConfigureForTower(Building b)
        {
            Tower t = b as Tower;
            
            // Configure upgrade button
            if (t.NextUpgradeDefinition != null)
            {
                UpgradeButtonAmount.text = t.NextUpgradeDefinition.Cost.ToString();
                UpgradeButton.interactable = true;
            }
            else
            {
                UpgradeButtonAmount.text = "MAX";
                UpgradeButton.interactable = false;
            }

            // Configure healthbars

            TowerUpgradeDefinition referenceDefinition = t.NextUpgradeDefinition;
            // At max level there is no next definition, so the upgrade-difference values equal the
            // current ones and the upgrade bar adds nothing.
            if (referenceDefinition == null) referenceDefinition = t.CurrentUpgradeDefinition; // handle max level tower upgrades

            // Tier icon
            TierIcon.sprite = UpgradeIcons[t.CurrentUpgradeLevel];

            // Target icon
            if (t.TargetsAir && t.TargetsGround)
            {
                TargetIcon.sprite = AttacksBothIcon;
            }
            else if (t.TargetsAir)
            {
                TargetIcon.sprite = AttacksAirIcon;
            }
            else
            {
                // Any tower that does not target air, including one that targets neither, gets the
                // ground icon.
                TargetIcon.sprite = AttacksGroundIcon;
            }

            // Range
            Bar2.MaxValue = 150;
            Bar2.SetType(Healthbar.HealthbarType.Range);
            Bar2.Value = t.CurrentUpgradeDefinition.NewRange;
            // Rounds the bar up to the next 5% chunk: a normalized value of 0.37 has remainder
            // 0.02, gains 0.03 and shows 0.40.
            Bar2.NormalizedValue += HEALTHBAR_CHUNK_MODULUS - (Bar2.NormalizedValue % HEALTHBAR_CHUNK_MODULUS);
            Bar2.UpgradeDifferenceValue = referenceDefinition.NewRange;
            Bar2.NormalizedUpgradeDifferenceValue += HEALTHBAR_CHUNK_MODULUS - (Bar2.NormalizedUpgradeDifferenceValue % HEALTHBAR_CHUNK_MODULUS);
            
            // Configuring always hides the upgrade preview. `Upgrade` and `ShowUpgradeBars` turn
            // it back on.
            Bar2.HideUpgradeBar();

            Bar2.gameObject.SetActive(true);
            Bar1.gameObject.SetActive(true);


            // Temporal weapons show slowdown instead of DPS, hide the disruptor toggle, and never
            // show the splash bar or the targeting buttons.
            if (t.Weapon.Type != Weapon.WeaponType.Temporal) // Completely different stat category
            {
                // Descriptions are turned off first, so `ShowTargetPriority` below owns
                // `Panel2Title`. `ToggleDescriptionsForBuilding` would overwrite it if description
                // 2 were on.
                ToggleDescriptionsForBuilding(b, false, false);
                PrioritiseDisruptorToggle.gameObject.SetActive(t.Weapon.TargetsGround);
                if (PrioritiseDisruptorToggle.gameObject.activeSelf)
                {
                    // Setting `isOn` fires `onValueChanged`. `OnDisruptorPriorityToggleChanged`
                    // skips the write and the sound when the value already matches.
                    PrioritiseDisruptorToggle.isOn = t.Weapon.PrioritiseDisruptors;
                }
                
                // Stat healthbar

                Bar1.SetType(Healthbar.HealthbarType.DPS);
                Bar1.MaxValue = 15; // Low damage
                // Damage times the reciprocal of fire rate. For example, damage 3 with fire rate
                // 0.5 gives 6 against a maximum of 15. A fire rate of 0 gives float infinity, not
                // an exception.
                Bar1.Value = t.CurrentUpgradeDefinition.NewDamage * (1.0f / t.CurrentUpgradeDefinition.NewFireRate); // DPS
                Bar1.UpgradeDifferenceValue = referenceDefinition.NewDamage * (1.0f / referenceDefinition.NewFireRate);
                
                // Splash healthbar
                if (t.Weapon.SplashRadius > 0)
                {
                    Bar3.gameObject.SetActive(true);
                    Bar3.SetType(Healthbar.HealthbarType.Splash);
                    Bar3.MaxValue = 10;
                    Bar3.Value = t.CurrentUpgradeDefinition.NewSplash;
                    Bar3.NormalizedValue += HEALTHBAR_CHUNK_MODULUS - (Bar3.NormalizedValue % HEALTHBAR_CHUNK_MODULUS);
                    Bar3.UpgradeDifferenceValue = referenceDefinition.NewSplash;
                    Bar3.NormalizedUpgradeDifferenceValue += HEALTHBAR_CHUNK_MODULUS - (Bar3.NormalizedUpgradeDifferenceValue % HEALTHBAR_CHUNK_MODULUS);
                    
                    Bar3.HideUpgradeBar();
                }
                else
                {
                    Bar3.gameObject.SetActive(false);
                }

                // If reading the mode throws a null reference, the catch swaps the buttons for the
                // second description, so the panel still fills.
                try
                {
                    Detector.TargettingMode myMode = t.Weapon.TargetMode;
                    
                    // Target priority buttons
                    ShowTargetPriority();
                    // The button for the active mode is made non-interactable, so only the other
                    // modes can be picked.
                    TargetPriorityFirstButton.interactable = !(myMode == Detector.TargettingMode.First);
                    TargetPriorityLastButton.interactable = !(myMode == Detector.TargettingMode.Last);
                    TargetPriorityStrongButton.interactable = !(myMode == Detector.TargettingMode.Strong);
                    TargetPriorityWeakButton.interactable = !(myMode == Detector.TargettingMode.Weak);
                }
                catch (NullReferenceException)
                {
                    HideTargetPriority();
                    ToggleDescriptionsForBuilding(b, false, true);
                }

            }
            else
            {
                HideTargetPriority();
                ToggleDescriptionsForBuilding(b, false, true);
                PrioritiseDisruptorToggle.gameObject.SetActive(false);

                Bar1.SetType(Healthbar.HealthbarType.Slowdown);
                Bar1.MaxValue = 1;
                // Shown as remaining speed: a slowdown of 0.3 displays 0.7 on a bar whose maximum
                // is 1.
                Bar1.Value = 1 - t.CurrentUpgradeDefinition.NewSlowdown;
                Bar1.UpgradeDifferenceValue = 1 - referenceDefinition.NewSlowdown; //returns to normal
                Bar3.gameObject.SetActive(false);
            }
            
            // Rounding is done after the branch because both the DPS and slowdown paths set
            // `Bar1`.
            Bar1.NormalizedValue += HEALTHBAR_CHUNK_MODULUS - (Bar1.NormalizedValue % HEALTHBAR_CHUNK_MODULUS);
            Bar1.NormalizedUpgradeDifferenceValue += HEALTHBAR_CHUNK_MODULUS - (Bar1.NormalizedUpgradeDifferenceValue % HEALTHBAR_CHUNK_MODULUS);
            
            Bar1.HideUpgradeBar();
        }

        private void ShowTargetPriority()
        {
            // Claims the shared second-panel title, which `ToggleDescriptionsForBuilding` also
            // writes when description 2 is on.
            Panel2Title.text = TARGET_PRIORITY_TEXT;
            TargetPriorityFirstButton.gameObject.SetActive(true);
            TargetPriorityLastButton.gameObject.SetActive(true);
            TargetPriorityStrongButton.gameObject.SetActive(true);
            TargetPriorityWeakButton.gameObject.SetActive(true);
        }

        private void HideTargetPriority()
        {
            // Unlike `ShowTargetPriority`, this leaves `Panel2Title` alone. Callers that need a
            // title follow it with `ToggleDescriptionsForBuilding`.
            TargetPriorityFirstButton.gameObject.SetActive(false);
            TargetPriorityLastButton.gameObject.SetActive(false);
            TargetPriorityStrongButton.gameObject.SetActive(false);
            TargetPriorityWeakButton.gameObject.SetActive(false);
        }

        private void ConfigureGeneric(Building b)
        {
            // Non-tower buildings cannot upgrade, so the button reads "MAX" and is disabled, the
            // same as a max-level tower.
            UpgradeButton.interactable = false;
            UpgradeButtonAmount.text = "MAX";
            TierIcon.sprite = BlankIcon;
            TargetIcon.sprite = BlankIcon;

            Bar1.gameObject.SetActive(false);
            Bar2.gameObject.SetActive(false);
            Bar3.gameObject.SetActive(false);
            PrioritiseDisruptorToggle.gameObject.SetActive(false);
            
            HideTargetPriority();

            // Both descriptions are shown, and the second one sets `Panel2Title`, because the
            // targeting buttons are hidden just above.
            ToggleDescriptionsForBuilding(b, true, true);
        }
        
        #endregion
        
        private void ConfigureTargetPriorityButtons()
        {
            TargetPriorityFirstButton.onClick.AddListener( () => 
                                                          {
                                                              // Each button plays the press sound before the mode
                                                              // change, even when `SetTargetPriority` then returns
                                                              // without changing anything.
                                                              SoundEffectManager.PlaySound(SoundEffectName.UIButtonPress, Vector3.zero, true);
                                                              SetTargetPriority(Detector.TargettingMode.First);
                                                          } );
            
            TargetPriorityLastButton.onClick.AddListener( () => 
                                                          {
                                                              SoundEffectManager.PlaySound(SoundEffectName.UIButtonPress, Vector3.zero, true);
                                                              SetTargetPriority(Detector.TargettingMode.Last);
                                                          } );
            
            TargetPriorityStrongButton.onClick.AddListener( () => 
                                                            {
                                                                SoundEffectManager.PlaySound(SoundEffectName.UIButtonPress, Vector3.zero, true);
                                                                SetTargetPriority(Detector.TargettingMode.Strong);
                                                            } );
            
            TargetPriorityWeakButton.onClick.AddListener( () => 
                                                          {
                                                              SoundEffectManager.PlaySound(SoundEffectName.UIButtonPress, Vector3.zero, true);
                                                              SetTargetPriority(Detector.TargettingMode.Weak);
                                                          } );
        }
        private void SetTargetPriority(Detector.TargettingMode mode)
        {
            Tower t = null;

            // Only a selected tower can be changed. A building that is merely highlighted is
            // ignored, as is anything that is not a `Tower`.
            if (selectedBuilding == null || (t = selectedBuilding as Tower) == null)
                return;
            
            try
            {
                t.Weapon.TargetMode = mode;
                // Reconfiguring refreshes which priority button is disabled so that it matches the
                // new mode.
                ConfigureAndShowForBuilding(selectedBuilding);
            }
            catch (NullReferenceException)
            {
            }
        }

        private void ToggleDescriptionsForBuilding(Building b, bool description1, bool description2)
        {
            if (description1)
            {
                // An exact type match, so subclasses of `ResourceHarvester` show their plain
                // `Description` instead.
                if (b.GetType() == RESOURCE_BUILDING_TYPE)
                {
                    // Builds text such as "+50 credits per wave" from the harvester's
                    // difficulty-adjusted yield.
                    Description1.text = "+" + (b as ResourceHarvester).DifficultyModifiedResourcesPerWave + " credits per wave";
                }
                else
                {
                    Description1.text = b.Description;
                }
                Description1.gameObject.SetActive(true);
            }
            else
            {
                Description1.gameObject.SetActive(false);
            }

            if (description2)
            {
                Description2.text = b.Description2;
                // Overwrites the second-panel title, so callers that show targeting buttons must
                // pass false here.
                Panel2Title.text = DESCRIPTION_TEXT;
                
                // This might not be visible in the UI (due to targetting mode) but it's the caller's responsibility to check that
                Description2.gameObject.SetActive(true);
            }
            else
            {
                Description2.gameObject.SetActive(false);
            }
            
            

        }

        private void Sell()
        {
            if (selectedBuilding != null)
            {
                // The panel hides right away. `selectedBuilding` is not cleared here.
                selectedBuilding.Sell(false);
                Hide();
            }
        }

        private void Upgrade()
        {
            if (selectedBuilding != null)
            {
                Tower t = selectedBuilding as Tower;
                // The `CanUpgrade` check is repeated here because the button's interactable state
                // is only refreshed in `LateUpdate` and when configuring.
                if (t != null && t.CanUpgrade)
                {
                    t.Upgrade();
                    ConfigureAndShowForBuilding(selectedBuilding);
                    // Reconfiguring hides the upgrade bars, so they are shown again afterwards to
                    // preview the change. `Bar3` gets this call even when it is inactive.
                    Bar1.ShowUpgradeBar();
                    Bar2.ShowUpgradeBar();
                    Bar3.ShowUpgradeBar();
                }
            }
        }

        public static void ShowUpgradeBars()
        {
            Singleton.Bar1.ShowUpgradeBar();
            Singleton.Bar2.ShowUpgradeBar();
            Singleton.Bar3.ShowUpgradeBar();
        }

        public static void HideUpgradeBars()
        {
            Singleton.Bar1.HideUpgradeBar();
            Singleton.Bar2.HideUpgradeBar();
            Singleton.Bar3.HideUpgradeBar();
        }

        private void Show()
        {
            this.gameObject.SetActive(true);
        }

        private void Hide()
        {
            this.gameObject.SetActive(false);
        }

        private void OnDisruptorPriorityToggleChanged(bool newValue)
        {
            if (selectedBuilding == null)
            {
                return;
            }

            Tower t = selectedBuilding as Tower;
            if (t == null)
            {
                return;
            }

            // The comparison filters out the change echoed when `ConfigureForTower` sets `isOn`,
            // so the sound plays only for real changes.
            if (t.Weapon.PrioritiseDisruptors != newValue)
            {
                t.Weapon.PrioritiseDisruptors = newValue;
                SoundEffectManager.PlaySound(SoundEffectName.UIButtonPress, Vector3.zero, true);
            }
        }
    }

}
