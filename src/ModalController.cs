/*
 * Runs one shared confirm-or-cancel dialog through static methods that act on the instance stored
 * in Start, so those calls need such an instance to have started. ShowModal brings the dialog to
 * the front, fills its text, stores both callbacks and routes the back action to cancel. Either
 * button closes the dialog, plays a sound and invokes its callback.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

namespace IslandDefence
{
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
            // Each Start overwrites Singleton, so the instance that started last handles every
            // static call.
            Singleton = this;

            ConfirmButton.onClick.AddListener(OnConfirmButtonClicked);
            CancelButton.onClick.AddListener(OnCancelButtonClicked);

            // The dialog stays hidden until ShowModal is called.
            HideModal();
        }

        public static void ShowModal(string content, string okButtonText, UnityAction okButtonCallback, string cancelButtonText, UnityAction cancelButtonCallback = null)
        {
            // Moving the modal to the last sibling index draws it above its siblings.
            Singleton.Modal.transform.SetSiblingIndex(Singleton.Modal.transform.parent.childCount - 1);
            Singleton.Content.text = content;
            Singleton.ConfirmButtonText.text = okButtonText;
            Singleton.CancelButtonText.text = cancelButtonText;
            Singleton.okButtonCallback = okButtonCallback;
            // The cancel callback defaults to null, in which case cancel only closes the dialog.
            Singleton.cancelButtonCallback = cancelButtonCallback;
            // The back action now runs the cancel path, so it closes the dialog as the Cancel
            // button does.
            UIManager.GoBackCallback = Singleton.OnCancelButtonClicked;
            Singleton.Modal.SetActive(true);
        }

        public static void HideModal()
        {
            Singleton.Modal.SetActive(false);
        }

        public static bool ModalOpen
        {
            // activeSelf reads the modal's own flag and ignores whether its parents are active.
            get { return Singleton.Modal.activeSelf; }
        }

        private void OnConfirmButtonClicked()
        {
            // The callbacks are cleared, the dialog closed and back handling released before the
            // callback runs, so a later click cannot repeat it, the back key cannot reach the old
            // cancel, and a dialog the callback opens stays open.
            UnityAction callback = okButtonCallback;
            okButtonCallback = null;
            cancelButtonCallback = null;
            HideModal();
            UIManager.GoBackCallback = null;
            if (callback != null)
            {
                callback.Invoke();
            }
            // The sound plays after the callback returns.
            SoundEffectManager.PlaySound(SoundEffectName.UIButtonPress, Vector3.zero, true, 0, false);
        }

        private void OnCancelButtonClicked()
        {
            // Cleared and closed before the callback runs, as on confirm.
            UnityAction callback = cancelButtonCallback;
            cancelButtonCallback = null;
            HideModal();
            UIManager.GoBackCallback = null;
            if (callback != null)
            {
                callback.Invoke();
            }
            SoundEffectManager.PlaySound(SoundEffectName.UIButtonBack, Vector3.zero, true, 0, false);
        }
    }
}
