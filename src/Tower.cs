/*
 * Turns a placeable building into an armed tower with an upgrade level that indexes
 * UpgradeDefinitions. Awake loads the shared range-ring prefab and keeps the collider off. Start
 * wires the weapon, creates the ring and applies level 0. Place arms the weapon, enables the
 * collider and listens for game over. Upgrade charges the next definition's cost, raises the
 * level, reapplies the stats and publishes an event. While the tower touches a collider on the
 * Disruptor layer, its disruption countdown keeps the weapon off.
 */
using System;
using Meldelin;
using DG.Tweening;
using UnityEngine;

namespace IslandDefence
{
    [RequireComponent(typeof(MaterialSwitcher))]
    public class Tower : Building
    {
        protected static readonly string CANNOT_PLACE_ON_ORE = "Cannot place on ore deposit";
        protected static readonly string TOWER_CAP_MESSAGE = "Tower limit reached";

        protected static RangeRenderer RangeRendererPrefab;
        protected static EffectPool.EffectName UpgradeEffectName;
        protected static EffectPool.EffectName PlaceEffectName;
        /// <summary>
        /// -1 means the layer has not been looked up yet; OnTriggerStay resolves the Disruptor
        /// layer on first contact.
        /// </summary>
        protected static int DISRUPTOR_LAYER = -1;

        public int CurrentUpgradeLevel { get; protected set; }

        /// <summary>
        /// Updates of disruption left. Any disruptor contact resets this to 3, and each Update
        /// while it is above zero keeps the weapon off.
        /// </summary>
        public int Disrupted { get; protected set; }

        public enum TowerId
        {
            Gun,
            Flak,
            Laser,
            Temporal,
            Missile,
            Mortar 
        }

        public TowerId Id;

        public Weapon Weapon;

        public bool TargetsGround;
        public bool TargetsAir;

        public TowerUpgradeDefinition[] UpgradeDefinitions;

        /// <summary>
        /// Index 0 holds the base stats; entries from 1 upward are upgrades bought in order.
        /// </summary>
        public TowerUpgradeDefinition CurrentUpgradeDefinition
        {
            get
            {
                if (CurrentUpgradeLevel > UpgradeDefinitions.Length)
                {
                    return UpgradeDefinitions[UpgradeDefinitions.Length - 1];
                }
                else
                {
                    return UpgradeDefinitions[CurrentUpgradeLevel];
                }
            }
        }

        protected RangeRenderer rangeRenderer;
        protected MaterialSwitcher materialSwitcher;
        
        protected override void Awake()
        {
            base.Awake();

            if (RangeRendererPrefab == null)
            {
                RangeRendererPrefab = Resources.Load<GameObject>("Prefabs/Effects/Range Renderer").GetComponent<RangeRenderer>();
            }

            materialSwitcher = GetComponent<MaterialSwitcher>();
            CurrentUpgradeLevel = 0;

            // Kept off while the tower is being positioned; Place turns it back on.
            GetComponent<Collider>().enabled = false;

            gameObject.AddComponent<TowerIcons>();
        }

        protected override void Start()
        {
            base.Start();
            if (Weapon != null)
            {
                Weapon.Detects = typeof(Enemy);
                Weapon.TargetsAir = TargetsAir;
                Weapon.TargetsGround = TargetsGround;

                // The range ring exists only for towers with a weapon, and applying level 0 here
                // needs both the weapon and the ring.
                rangeRenderer = Instantiate(RangeRendererPrefab, transform).GetComponent<RangeRenderer>();
                ConfigureForCurrentUpgradeLevel();
            }
        }

        protected virtual void Update()
        {
            HandleDisruption();
        }

        public override string CanPlace(string placementTag)
        {
            // The cap of 20 towers is checked before the base placement rules.
            if (ConstructionManager.TowersBuilt >= 20)
            {
                return TOWER_CAP_MESSAGE;
            }
            string message = base.CanPlace(placementTag);
            if (message != null)
            {
                return message;
            }

            if (DetailGenerator.HasResourcesAtPosition(transform.position, HarvestableResourceType.Ore, 2))
            {
                return CANNOT_PLACE_ON_ORE;
            }

            return null;
        }

        public override void Place()
        {
            base.Place();
            if (Weapon != null)
            {
                Weapon.Active = true;
            }

            EventSystem.Subscribe<GameOverEvent>(OnGameOver, this);

            GetComponent<Collider>().enabled = true;

            // While multiplacing, the range ring is hidden on each newly placed tower; towers
            // without a weapon have no ring.
            if (Input.GetButton("Multiplace") && rangeRenderer != null)
            {
                rangeRenderer.Hide();
            }
        }

        private void OnDestroy()
        {
            // The game-over subscription is made only in Place, so it is removed only for placed
            // towers.
            if (Placed)
            {
                EventSystem.Unsubscribe<GameOverEvent>(OnGameOver, this);
            }
        }

        private void OnGameOver(GameOverEvent e)
        {
            if (Weapon != null)
            {
                Weapon.Active = false;
            }
            // Stops Update, whose disruption handling would switch the weapon back on.
            enabled = false;
        }

        protected override void OnBuildingHighlighted(BuildingHighlightChangedEvent e)
        {
            base.OnBuildingHighlighted(e);
            UpdateRangeRendererVisibility();
        }

        protected override void OnBuildingSelected(BuildingSelectedEvent e)
        {
            base.OnBuildingSelected(e);
            UpdateRangeRendererVisibility();
        }

        protected override void OnSelectionCancelled(CancelSelectionEvent e)
        {
            base.OnSelectionCancelled(e);
            UpdateRangeRendererVisibility();
        }

        public override int GetSellAmount(bool fullRefund = false)
        {
            int totalCost = 0;
            // Sums the costs of every upgrade bought, which sit at indexes 1..CurrentUpgradeLevel.
            // Example: a base cost of 5 and one upgrade costing 1 give 6; a normal sale returns
            // ceil(4.5) = 5 and a full refund returns 6.
            for (int i = 0; i < CurrentUpgradeLevel; i++)
            {
                totalCost += UpgradeDefinitions[i + 1].Cost;
            }
            // Must round up, else might give free resources for 1-resource upgrades
            if (fullRefund)
            {
                return totalCost + ResourceCost;
            }
            return Mathf.CeilToInt((totalCost + ResourceCost) * 0.75f);
        }

        private void UpdateRangeRendererVisibility()
        {
            if (rangeRenderer == null)
            {
                return;
            }

            if (highlighted || selected)
            {
                // Show gets 1 when the tower is selected and 0.5 when it is only highlighted.
                rangeRenderer.Show(selected ? 1f : 0.5f);
            }
            else
            {
                rangeRenderer.Hide();
            }
        }

        public static string GetRomanNumeralForTowerLevel(Tower t)
        {
            switch(t.CurrentUpgradeLevel)
            {
                case 0: return "I";
                case 1: return "II";
                case 2: return "III";
                case 3: return "IV";
                default: return "Not determinable";
            }
        }

        public bool CanUpgrade
        {
            // True only when a next definition exists and the player holds at least its cost.
            get { return CurrentUpgradeLevel + 1 < UpgradeDefinitions.Length && UpgradeDefinitions[CurrentUpgradeLevel + 1].Cost <= Player.Resources; }
        }

        public TowerUpgradeDefinition NextUpgradeDefinition
        {
            get
            {
                if (CurrentUpgradeLevel + 1 < UpgradeDefinitions.Length)
                {
                    return  UpgradeDefinitions[CurrentUpgradeLevel + 1];
                }
                return null;
            }
        }

        public void Upgrade()
        {
            if (!CanUpgrade)
            {
                return;
            }

            // Resources are taken and the level is raised before configuring, so
            // ConfigureForCurrentUpgradeLevel reads the new definition.
            TowerUpgradeDefinition definition = UpgradeDefinitions[CurrentUpgradeLevel + 1];
            Player.RemoveResources(definition.Cost);
            CurrentUpgradeLevel++;
            ConfigureForCurrentUpgradeLevel();
            GameObject fx = EffectPool.CreateEffect(EffectPool.EffectName.UpgradeTower);
            fx.transform.position = transform.position;
            EventSystem.Publish<TowerUpgradeEvent>(new TowerUpgradeEvent(this));
            SoundEffectManager.PlaySound(SoundEffectName.UpgradeTower, transform.position);
            // Checked after the level rises, so null here means the tower has just reached its
            // last level.
            if (NextUpgradeDefinition == null)
			{
                EventSystem.Publish<UnlockAchievementEvent>(new UnlockAchievementEvent(Constants.ACHIEVEMENT_FULLY_UPGRADED));
            }
        }

        /// <summary>
        /// Needs Weapon and rangeRenderer, which Start creates together only when a weapon is
        /// assigned; copies every stat of the current definition into them.
        /// </summary>
        protected void ConfigureForCurrentUpgradeLevel()
        {
            TowerUpgradeDefinition definition = UpgradeDefinitions[CurrentUpgradeLevel];
            Weapon.SetDetectionRange(definition.NewRange);
            rangeRenderer.SetRadius(definition.NewRange);
            Weapon.FireRate = definition.NewFireRate;
            Weapon.Damage = definition.NewDamage;
            Weapon.SplashRadius = definition.NewSplash;
            Weapon.Slowdown = definition.NewSlowdown;
            materialSwitcher.SetLevel(CurrentUpgradeLevel);
        }

        protected virtual void HandleDisruption()
        {
            if (!Placed)
            {
                return;
            }

            // Example: a disruptor leaves while Disrupted is 3. The next three Updates keep the
            // weapon off and count down to 0, and the one after switches it back on, which then
            // repeats on every undisrupted Update.
            if (Disrupted > 0)
            {
                if (Weapon != null)
                {
                    Weapon.Active = false;
                }
                Disrupted--;
            }
            else
            {
                if (Weapon != null)
                {
                    Weapon.Active = true;
                }
            }
        }

        private void OnTriggerStay(Collider other)
        {
            if (DISRUPTOR_LAYER == -1)
            {
                DISRUPTOR_LAYER = LayerMask.NameToLayer("Disruptor");
            }
            if (!Placed)
            {
                return;
            }

            // Contact with any collider on the Disruptor layer restarts the countdown.
            if (other.gameObject.layer == DISRUPTOR_LAYER)
            {
                Disrupted = 3;
            }
        }
    }
}
