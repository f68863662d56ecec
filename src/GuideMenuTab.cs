/*
 * Makes the guide menu's tabs mutually exclusive through a shared event. A click on any tab
 * publishes GuideTabSelectedEvent naming that tab. Every subscribed tab then activates itself if
 * it is the named one and deactivates otherwise. In Start, tabs whose object name begins with
 * "Gameplay" are left as they are, and every other tab deactivates.
 */
namespace IslandDefence
{
    public class GuideMenuTab : Meldelin.CBGUIComponent
    {
        protected static bool INITIAL_PUBLISH = false;

        public UnityEngine.UI.Button Button;
        public UnityEngine.UI.Image TabHighlight;
        public UnityEngine.GameObject Content;
        public UnityEngine.UI.RectMask2D[] Masks;

        private void Start()
        {
            Meldelin.EventSystem.Subscribe<GuideTabSelectedEvent>(OnGuideTabPressed, this, false);
            Button.onClick.AddListener(() => { Meldelin.EventSystem.Publish(new GuideTabSelectedEvent(this)); });

            if (!name.StartsWith("Gameplay"))
            {
                DeactivateSelf();
            }
        }

        private void OnGuideTabPressed(GuideTabSelectedEvent e)
        {
            if (e.Target == this)
            {
                // Only the selected tab plays the slider sound, so one click gives one sound.
                ActivateSelf();
                SoundEffectManager.PlaySound(SoundEffectName.UISliderMove, UnityEngine.Vector3.zero, true, 0, false);
            }
            else
            {
                DeactivateSelf();
            }
        }

        public void ActivateSelf()
        {
            // The selected tab's own button is disabled, so clicking it again publishes nothing.
            Button.interactable = false;
            TabHighlight.enabled = true;
            Content.gameObject.SetActive(true);
            // The masks are switched on a hundredth of a second after the content is activated,
            // not in the same step; deactivation turns them off at once.
            Meldelin.Timer.CreateTimer(gameObject, 0.01f, () =>
            {
                foreach (UnityEngine.UI.RectMask2D mask in Masks)
                {
                    mask.enabled = true;
                }
            }, null, true, true, false, false, false);
        }

        public void DeactivateSelf()
        {
            Content.gameObject.SetActive(false);
            TabHighlight.enabled = false;
            Button.interactable = true;
            foreach (UnityEngine.UI.RectMask2D mask in Masks)
            {
                mask.enabled = false;
            }
        }
    }
}
