namespace IslandDefence
{
    public class UpgradeButtonHoverHandler : HoverHandler
    {
        ///<summary>Callback for upgrade button showing upgrade bars on hover.</summary>
        private static HoverCallback showCallback;

        ///<summary>Callback for upgrade button hiding upgrade bars when unhovered.</summary>
        private static HoverCallback hideCallback;

        void Awake ()
        {
            // Both callbacks are assigned in Awake, so hovering before Awake runs shows and hides
            // nothing.
            OnHoverCallback = BuildingInfoPanel.ShowUpgradeBars;
            OnUnhoverCallback = BuildingInfoPanel.HideUpgradeBars;
        }
    }
}
