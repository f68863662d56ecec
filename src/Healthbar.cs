/*
 * Extends the library health bar into a stat bar with an icon and colour for each HealthbarType,
 * plus a second fill image showing an upgrade difference. Values are held in MaxValue units, and
 * the normalized properties convert to and from 0..1. The difference fill is redrawn with the main
 * bar in UpdateLeftToRightBar. HideUpgradeBar zeroes that fill and ShowUpgradeBar sets it to the
 * stored difference.
 */
namespace IslandDefence
{
    public class Healthbar : Meldelin.Strategy.Healthbar
    {
        public enum HealthbarType
        {
            DPS,
            Range,
            Splash,
            Slowdown
        }

        public UnityEngine.UI.Image UpgradeDifferenceBar;
        public UnityEngine.UI.Image Icon;
        public UnityEngine.Sprite[] IconSprites;
        public UnityEngine.Sprite[] BarColours;
        protected float upgradeDifferenceValue;
        public float UpgradeDifferenceValue
        {
            get
            {
                return upgradeDifferenceValue;
            }
            set
            {
                upgradeDifferenceValue = value;
            }
        }

        public float NormalizedValue
        {
            get
            {
                return Value / MaxValue;
            }
            set
            {
                // Input is clamped before scaling: with MaxValue 50, 0.4 gives 20 and 1.5 gives
                // 50.
                Value = UnityEngine.Mathf.Clamp01(value) * MaxValue;
            }
        }

        public float NormalizedUpgradeDifferenceValue
        {
            get
            {
                return UpgradeDifferenceValue / MaxValue;
            }
            set
            {
                UpgradeDifferenceValue = UnityEngine.Mathf.Clamp01(value) * MaxValue;
                // Only this setter redraws; UpgradeDifferenceValue's own setter stores the value
                // without redrawing.
                UpdateBar();
            }
        }

        private void Start()
        {
            upgradeDifferenceValue = 0;
            HideUpgradeBar();
        }

        protected override void UpdateLeftToRightBar()
        {
            base.UpdateLeftToRightBar();
            UpgradeDifferenceBar.fillMethod = UnityEngine.UI.Image.FillMethod.Horizontal;
            UpgradeDifferenceBar.fillOrigin = 0;
            // The fill is the difference divided by MaxValue; for example, 10 of 50 fills a fifth.
            UpgradeDifferenceBar.fillAmount = UpgradeDifferenceValue / MaxValue;
        }

        public void SetType(HealthbarType newType)
        {
            // The enum's integer value indexes both arrays, so their order must follow DPS, Range,
            // Splash, Slowdown.
            Icon.sprite = IconSprites[(int)newType];
            BarInner.sprite = BarColours[(int)newType];
        }

        public void ShowUpgradeBar()
        {
            UpgradeDifferenceBar.fillAmount = NormalizedUpgradeDifferenceValue;
        }

        public void HideUpgradeBar()
        {
            UpgradeDifferenceBar.fillAmount = 0;
        }
    }
}
