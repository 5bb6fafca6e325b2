/*
 * Shows and hides panels by toggling their GameObject and keeps a back link, so GoBack can hide
 * this panel and reopen the one it was opened from.
 */
using UnityEngine;

namespace MelbeTiaGames.Sparklite.UI
{
    /// <summary>
    /// Base panel for UI, which can be shown/hidden or return to its previous panel.
    /// </summary>
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class RBPanel : RBMonoBehaviour
    {
        protected RBPanel PreviousPanel { get; set; }

        public virtual void Show(RBPanel previousPanel = null)
        {
            // A null argument keeps any stored link rather than clearing it.
            if (previousPanel != null)
            {
                this.PreviousPanel = previousPanel;
            }

            this.gameObject.SetActive(true);
        }

        public virtual void Hide()
        {
            this.gameObject.SetActive(false);
        }

        public virtual void HideImmediately()
        {
            this.gameObject.SetActive(false);
        }

        public virtual void GoBack()
        {
            // With no stored panel, GoBack does nothing and this panel stays shown.
            if (this.PreviousPanel != null)
            {
                this.Hide();
                // Called without an argument, so that panel keeps its own back link.
                this.PreviousPanel.Show();
            }
        }
    }
}
