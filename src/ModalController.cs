using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

namespace IslandDefence
{
    /// <summary>
    /// One shared confirm dialog; the last started instance is the one the static methods use, so
    /// one must exist before they are called.
    /// </summary>
    public class ModalController : Meldelin.CBGUIComponent
    {
        protected static ModalController Singleton;

        public GameObject Modal;
        public TextMeshProUGUI Content;
        public Button ConfirmButton;
        public TextMeshProUGUI ConfirmButtonText;
        public Button CancelButton;
        public TextMeshProUGUI CancelButtonText;
        protected UnityAction okButtonCallback;
        protected UnityAction cancelButtonCallback;

        private void Start()
        {
            Singleton = this;

            ConfirmButton.onClick.AddListener(OnConfirmButtonClicked);
            CancelButton.onClick.AddListener(OnCancelButtonClicked);

            HideModal();
        }

        public static void ShowModal(string content, string okButtonText, UnityAction okButtonCallback, string cancelButtonText, UnityAction cancelButtonCallback = null)
        {
            // Moved to the last sibling so it draws above everything else under the same parent.
            Singleton.Modal.transform.SetSiblingIndex(Singleton.Modal.transform.parent.childCount - 1);
            Singleton.Content.text = content;
            Singleton.ConfirmButtonText.text = okButtonText;
            Singleton.CancelButtonText.text = cancelButtonText;
            Singleton.okButtonCallback = okButtonCallback;
            Singleton.cancelButtonCallback = cancelButtonCallback;
            // The global back action is routed to cancel while the dialog is open.
            UIManager.GoBackCallback = Singleton.OnCancelButtonClicked;
            Singleton.Modal.SetActive(true);
        }

        public static void HideModal()
        {
            Singleton.Modal.SetActive(false);
        }

        public static bool ModalOpen
        {
            get { return Singleton.Modal.activeSelf; }
        }

        private void OnConfirmButtonClicked()
        {
            if (okButtonCallback != null)
            {
                okButtonCallback.Invoke();
            }
            SoundEffectManager.PlaySound(SoundEffectName.UIButtonPress, Vector3.zero, true, 0, false);
            // The callback is cleared after one use so a later click cannot repeat it.
            okButtonCallback = null;
            HideModal();
        }

        private void OnCancelButtonClicked()
        {
            if (cancelButtonCallback != null)
            {
                cancelButtonCallback.Invoke();
            }
            SoundEffectManager.PlaySound(SoundEffectName.UIButtonBack, Vector3.zero, true, 0, false);
            cancelButtonCallback = null;
            HideModal();
            // Back handling is released when the dialog closes through cancel.
            UIManager.GoBackCallback = null;
        }
    }
}
