namespace MelbeTiaGames.Sparklite.UI
{
    using System;
    using DG.Tweening;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    /// <summary>
    /// A top-level interface spawned from a prefab with <see cref="ShowOnCamera"/> or
    /// <see cref="ShowAsOverlay"/>. The copy is shown at once; hiding it closes it: when the hide
    /// fade ends, listeners get <see cref="Notify.Closed"/> and the copy is destroyed. A dialog set
    /// to pause the game requests a pause while it is shown.
    /// </summary>
    public class UIDialog : UIWidget, INotificationSender
    {
        [SerializeField]
        [Tooltip("Pauses the game from the first Show until the dialog closes.")]
        private bool pausesGame;

        private Camera cameraToShowOn;

        private bool isPauseRequested;

        private NotificationListeners notificationListeners;

        /// <summary>
        /// Gets the listeners told when this dialog closes (and of the dialog's own notifications).
        /// </summary>
        public NotificationListeners NotificationListeners
        {
            get
            {
                if (this.notificationListeners == null)
                {
                    this.notificationListeners = new NotificationListeners();
                }

                return this.notificationListeners;
            }
        }

        /// <summary>
        /// Gets the camera the dialog was shown on; null for an overlay.
        /// </summary>
        public Camera CameraToShowOn
        {
            get { return this.cameraToShowOn; }
        }

        /// <summary>
        /// Spawns a copy of this dialog prefab drawn for <paramref name="renderCamera"/>, hands it to
        /// <paramref name="onPreShow"/>, then shows it.
        /// </summary>
        /// <param name="renderCamera">The camera the dialog's canvas draws for.</param>
        /// <param name="controllingPlayer">The player the dialog answers to; null for the primary player.</param>
        /// <param name="onPreShow">Called with the new dialog before it is shown, to configure it.</param>
        /// <returns>The shown copy.</returns>
        public virtual UIDialog ShowOnCamera(Camera renderCamera, Player controllingPlayer = null, Action<UIDialog> onPreShow = null)
        {
            return this.Spawn(renderCamera, controllingPlayer, onPreShow);
        }

        /// <summary>
        /// Spawns a copy of this dialog prefab drawn over the whole screen, hands it to
        /// <paramref name="onPreShow"/>, then shows it.
        /// </summary>
        /// <param name="controllingPlayer">The player the dialog answers to; null for the primary player.</param>
        /// <param name="onPreShow">Called with the new dialog before it is shown, to configure it.</param>
        /// <returns>The shown copy.</returns>
        public UIDialog ShowAsOverlay(Player controllingPlayer, Action<UIDialog> onPreShow = null)
        {
            return this.Spawn(null, controllingPlayer, onPreShow);
        }

        /// <summary>
        /// Shows the dialog, pausing the game if it is set to, and selects its first selectable
        /// unless something in it is selected already.
        /// </summary>
        /// <returns>The playing fade sequence.</returns>
        public override Sequence Show()
        {
            Sequence sequence = base.Show();
            if (this.pausesGame && !this.isPauseRequested && TimeManager.Instance != null)
            {
                TimeManager.Instance.RequestPause();
                this.isPauseRequested = true;
            }

            this.SelectFirstSelectable();
            return sequence;
        }

        /// <summary>
        /// Hides the dialog; when the fade ends the dialog closes. A Show before then cancels the
        /// close.
        /// </summary>
        /// <returns>The playing fade sequence.</returns>
        public override Sequence Hide()
        {
            Sequence sequence = base.Hide();
            sequence.onComplete += this.Close;
            return sequence;
        }

        /// <summary>
        /// Gets the selectable to select when the dialog shows.
        /// </summary>
        /// <returns>The first selectable under the dialog, or null.</returns>
        protected virtual Selectable GetFirstSelectedObject()
        {
            return this.GetComponentInChildren<Selectable>();
        }

        /// <summary>
        /// Releases the pause this dialog requested, if any, at once (for a dialog about to leave
        /// the scene some other way than closing), and records that a pausing dialog closed this
        /// frame so the press that closed it does not also act in the game.
        /// </summary>
        protected void RequestUnpauseForDialog()
        {
            if (!this.isPauseRequested)
            {
                return;
            }

            this.isPauseRequested = false;
            if (TimeManager.Instance != null)
            {
                TimeManager.Instance.RequestUnpause();
            }

            if (ApplicationManager.Instance != null)
            {
                ApplicationManager.Instance.SetPausingDialogClosedTime();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            this.RequestUnpauseForDialog();
        }

        private UIDialog Spawn(Camera renderCamera, Player player, Action<UIDialog> onPreShow)
        {
            UIDialog dialog = Instantiate(this);
            dialog.cameraToShowOn = renderCamera;
            dialog.controllingPlayer = player;

            Canvas canvas = dialog.GetComponent<Canvas>();
            if (canvas != null)
            {
                canvas.worldCamera = renderCamera;
            }

            if (onPreShow != null)
            {
                onPreShow(dialog);
            }

            dialog.Show();
            return dialog;
        }

        private void SelectFirstSelectable()
        {
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem == null)
            {
                return;
            }

            GameObject selected = eventSystem.currentSelectedGameObject;
            if (selected != null && selected.GetComponentInParent<UIDialog>() == this)
            {
                return;
            }

            Selectable first = this.GetFirstSelectedObject();
            if (first != null)
            {
                first.Select();
            }
        }

        private void Close()
        {
            this.RequestUnpauseForDialog();
            this.NotificationListeners.SendMessageToAll(new Notify.Closed());
            Destroy(this.gameObject);
        }

        /// <summary>
        /// Notifications a dialog sends to its listeners.
        /// </summary>
        public static class Notify
        {
            /// <summary>
            /// Sent once the dialog has faded out, just before it is destroyed.
            /// </summary>
            public struct Closed
            {
            }
        }
    }
}
