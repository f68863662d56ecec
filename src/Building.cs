/*
 * Base class for player buildings. It sizes a trigger collider from its grid footprint and tints
 * itself as a placement preview until ConstructionManager calls Place, which restores its
 * materials, charges the cost and adds hidden outlines. Once placed, it answers highlight, select
 * and cancel-selection events by toggling those outlines. It leaves the game through Die, which
 * unsubscribes, publishes BuildingDestroyedEvent and destroys the object; RemoveFromGame, Sell and
 * lethal TakeDamage all lead there. Subclasses extend the placement checks and the death steps
 * through the virtual methods.
 */
using System.Collections.Generic;
using UnityEngine;
using cakeslice;
using DG.Tweening;
using Meldelin;

namespace IslandDefence
{
    public class Building : LANBEVIAGameObject
    {
        /// <summary>
        /// Footprint in grid cells. Width and Length are limited to 1–6 in the inspector, and
        /// Height is scaled by UNIT_SIZE like the other two when the collider is sized.
        /// </summary>
        [System.Serializable]
        public class BuildingSize
        {
            [Range(1, 6)] public int Width = 1;
            [Range(1, 6)] public int Length = 1;
            public float Height;
        }

        protected static readonly string PLACEMENT_ERROR_INVALID_LOCATION = "Invalid location";
        protected static readonly string PLACEMENT_ERROR_LAND_ONLY = "Must place on land";
        protected static readonly string PLACEMENT_ERROR_SEA_ONLY = "Must place on sea";
        protected static readonly string PLACEMENT_ERROR_CANNOT_AFFORD = "Not enough resources";

        [TextArea(1, 3)]
        public string Description;
        [TextArea(1, 3)]
        public string Description2;
        [Space]
        public int ResourceCost;
        public BuildingSize Size;
        public bool CanCancelConstruction;
        public bool CanPlaceOnWater = false;
        public bool CanPlaceOnGround = false;
        public bool CanSell = false;
        [Space]
        public Sprite PreviewSprite;
        public EffectPool.EffectName PlacementEffectName;
        public SoundEffectName PlaceSoundEffectName;
        public float PlaceEffectSizeMod;

        public bool Placed { get; protected set; } = false;
        /// <summary>
        /// Checks the shared player balance against ResourceCost each time it is read; nothing is
        /// reserved.
        /// </summary>
        public bool CanAfford
        {
            get
            {
                return IslandDefence.Player.CanAfford(ResourceCost);
            }
        }

        public float MaxHealth;
        public float Health { get; protected set; }
        /// <summary>
        /// True once health reaches zero; TakeDamage clamps health at 0, so it never goes lower
        /// there.
        /// </summary>
        public bool Dead
        {
            get
            {
                return Health <= 0;
            }
        }

        protected BuildingMaterialController materialController;

        protected bool selected = false;
        protected bool highlighted = false;
        /// <summary>
        /// Filled only by Place, with one entry per child renderer, so an unplaced preview never
        /// shows outlines.
        /// </summary>
        protected List<Outline> outlines = new List<Outline>();

        /// <summary>
        /// Loaded once and shared by all buildings; Sell instantiates it directly.
        /// </summary>
        protected static GameObject sellEffectPrefab;

        protected virtual void Awake()
        {
            materialController = new BuildingMaterialController();
            // Needs a child named Model. Only its renderers are tinted during placement, while the
            // outlines added later cover every child renderer.
            materialController.SetRenderers(transform.Find("Model").GetComponentsInChildren<Renderer>());

            BoxCollider collider = gameObject.AddComponent<BoxCollider>();
            // The box spans the footprint in world units. Its center is raised by half its height
            // so the box rests on the object's origin instead of being split by it.
            collider.size = new Vector3(Size.Width * Constants.UNIT_SIZE, Size.Height * Constants.UNIT_SIZE, Size.Length * Constants.UNIT_SIZE);
            collider.center = new Vector3(0, Size.Height * Constants.UNIT_SIZE / 2f, 0);
            collider.isTrigger = true;

            Health = MaxHealth;

            gameObject.name = Utilities.GetNameWithoutClone(gameObject);

            if (sellEffectPrefab == null)
            {
                sellEffectPrefab = Resources.Load<GameObject>("Prefabs/Effects/Place Effect");
            }
        }

        protected virtual void Start()
        {
            EventSystem.Subscribe<BuildingHighlightChangedEvent>(OnBuildingHighlighted, this);
            EventSystem.Subscribe<BuildingSelectedEvent>(OnBuildingSelected, this);
            EventSystem.Subscribe<CancelSelectionEvent>(OnSelectionCancelled, this);
        }
        
        public virtual void RemoveFromGame()
        {
            Die();
        }

        /// <summary>
        /// Returns null when placement is allowed, otherwise a tooltip message. The checks run in
        /// this order: no surface (an empty tag, which the manager sends when the raycast hit no
        /// collider), wrong surface, cost, and then the map's own check, whose result is returned
        /// as is.
        /// </summary>
        public virtual string CanPlace(string placementTag)
        {
            if (placementTag == string.Empty)
            {
                return PLACEMENT_ERROR_INVALID_LOCATION;
            }
            else if (placementTag == "Ground" && !CanPlaceOnGround)
            {
                return PLACEMENT_ERROR_SEA_ONLY;
            }
            else if (placementTag == "Sea" && !CanPlaceOnWater)
            {
                return PLACEMENT_ERROR_LAND_ONLY;
            }
            else if (!IslandDefence.Player.CanAfford(ResourceCost))
            {
                return PLACEMENT_ERROR_CANNOT_AFFORD;
            }
            
            return MapController.CanBuildAt(transform.position, Size.Width, Size.Length);
        }

        public virtual void RenderPlaceable()
        {
            materialController.SetPlaceable();
        }

        public virtual void RenderUnplaceable()
        {
            materialController.SetUnplaceable();
        }

        public virtual void Place()
        {
            Placed = true;

            materialController.ResetRenderMaterials();

            // The cost is taken only here; the manager allows the click only after CanPlace has
            // confirmed affordability that frame.
            Player.RemoveResources(ResourceCost);

            if (PlacementEffectName != EffectPool.EffectName.None)
            {
                var effect = EffectPool.CreateEffect(PlacementEffectName);
                effect.transform.position = transform.position + Vector3.up;
                effect.transform.localScale = Vector3.one * PlaceEffectSizeMod;
            }

            // Outlines start disabled and are switched on by UpdateHighlighting.
            Renderer[] renderers = GetComponentsInChildren<Renderer>();
            foreach (Renderer r in renderers)
            {
                Outline outline = r.gameObject.AddComponent<Outline>();
                outlines.Add(outline);
                outline.enabled = false;
            }
        }

        /// <summary>
        /// A normal sale refunds 75% rounded up, so a cost of 10 gives 7.5, returned as 8; a full
        /// refund gives back all 10.
        /// </summary>
        public virtual int GetSellAmount(bool fullRefund = false)
        {
            if (fullRefund)
                return ResourceCost;
            else
                return Mathf.CeilToInt(ResourceCost * 0.75f);
        }

        public virtual void Sell(bool fullRefund = false)
        {
            Player.AddResources(GetSellAmount(fullRefund));

            GameObject effect = Instantiate(sellEffectPrefab);
            effect.transform.position = transform.position + Vector3.up;
            // The effect scales with the larger footprint side, so a 3 by 2 building gets scale 6.
            effect.transform.localScale = Vector3.one * (Mathf.Max(Size.Width, Size.Length) * 2);

            SoundEffectManager.PlaySound(SoundEffectName.SellTower, transform.position, true);

            Die();
        }

        public virtual void TakeDamage(float amount)
        {
            if (Dead)
            {
                return;
            }

            // Example: 30 health hit for 50 gives -20, which is clamped to 0, so Dead turns true
            // and Die runs. The early return above keeps a later hit from calling Die again.
            Health = Mathf.Clamp(Health - amount, 0, 100000);

            if (Dead)
            {
                Die();
            }
        }
        
        protected virtual void Die()
        {
            EventSystem.Unsubscribe<BuildingHighlightChangedEvent>(OnBuildingHighlighted, this);
            EventSystem.Unsubscribe<BuildingSelectedEvent>(OnBuildingSelected, this);
            EventSystem.Unsubscribe<CancelSelectionEvent>(OnSelectionCancelled, this);

            // Published before Destroy, and Unity's Destroy takes effect at the end of the frame.
            // Listeners such as ConstructionManager and HarvestableResource therefore still get a
            // live Target to compare.
            EventSystem.Publish<BuildingDestroyedEvent>(new BuildingDestroyedEvent(this));

            Destroy(gameObject);
        }

        protected virtual void OnBuildingHighlighted(BuildingHighlightChangedEvent e)
        {
            if (!Placed)
            {
                return;
            }

            // Every placed building receives the event, so the target turns highlighted and all
            // others clear their highlight.
            highlighted = e.Target == this;

            if (Placed && highlighted)
            {
                SoundEffectManager.PlaySound(SoundEffectName.HoverTower, transform.position, true);
            }

            UpdateHighlighting();
        }

        protected virtual void OnBuildingSelected(BuildingSelectedEvent e)
        {
            if (!Placed)
            {
                return;
            }

            selected = e.Target == this;

            if (selected)
            {
                SoundEffectManager.PlaySound(SoundEffectName.SelectTower, transform.position, true);
            }

            UpdateHighlighting();
        }

        protected virtual void OnSelectionCancelled(CancelSelectionEvent e)
        {
            if (!Placed)
            {
                return;
            }

            // Only the selection is cleared; a hover highlight stays.
            selected = false;

            UpdateHighlighting();
        }

        protected virtual void UpdateHighlighting()
        {
            // Unity's overloaded equality reports a destroyed component as null, so this skips
            // outline work after destruction.
            if (this == null)
            {
                return;
            }

            if (highlighted || selected)
            {
                foreach (Outline o in outlines)
                {
                    o.enabled = true;
                    // Color index 1 marks a selection and 0 a hover highlight; selection wins when
                    // both hold.
                    o.color = selected ? 1 : 0;
                }
            }
            else
            {
                foreach (Outline o in outlines)
                {
                    o.enabled = false;
                }
            }
        }
    }
}
