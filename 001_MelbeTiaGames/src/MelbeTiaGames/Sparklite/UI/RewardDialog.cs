using UnityEngine;
using UnityEngine.Events;
using System;
using MelbeTiaGames.Tools;
using MelbeTiaGames.Tools.TextTyper;

namespace MelbeTiaGames.Sparklite.UI
{
    /// <summary>
    /// Modal that shows the player about a reward they got
    /// </summary>
    public class RewardDialog : UIWidget
    {
        [Header("Reward Dialog")]
        [NotNull]
        [SerializeField]
        private PatternedText titleText;

        [NotNull]
        [SerializeField]
        private PatternedText descriptionText;

        private GameStringInfo title;
        private GameStringInfo description;
        private UnityAction onHiddenCallback;
        private TextTyper activeTextTyper;

        /// <summary>
        /// Input is always read from the primary player, whoever triggered the reward.
        /// </summary>
        private Player OwningPlayer
        {
            get
            {
                return Player.Primary;
            }
        }

        /// <summary>
        /// Sets the data.
        /// </summary>
        /// <param name="reward">Reward.</param>
        /// <param name="callback">Callback Unity action.</param>
        public void SetData(Reward reward, UnityAction callback)
        {
            this.title = reward.DisplayName;
            this.description = reward.TextWhenAcquired;
            this.onHiddenCallback = callback;

            this.Refresh();
        }

        protected override void Initialize()
        {
            base.Initialize();

            // This state only works with the typed text script, so set up the demand
            this.activeTextTyper = this.descriptionText.GetOrAddComponent<TextTyper>();
        }

        /// <summary>
        /// Update this instance, handling pressing submit to pass through text typing or hiding the dialog.
        /// </summary>
        private void Update()
        {
            // Ignores submit while the dialog is tweening so the opening press doesn't skip or
            // close it.
            if (this.IsTweening)
            {
                return;
            }

            if (this.OwningPlayer.Input.GetButtonDown(RewiredConsts.Action.UI_Submit))
            {
                // The first submit finishes typing; only a later one closes the dialog.
                if (this.activeTextTyper.IsTyping)
                {
                    this.activeTextTyper.Skip();
                }
                else
                {
                    this.Hide();
                    // The callback runs right after Hide is started, not after the hide tween
                    // finishes.
                    if (this.onHiddenCallback != null)
                    {
                        this.onHiddenCallback();
                    }
                }
            }
        }

        /// <summary>
        /// Refresh this instance.
        /// </summary>
        private void Refresh()
        {
            this.titleText.GameString = this.title;
            // Refresh relies on Initialize having created the typer, so SetData must come after
            // initialization.
            this.activeTextTyper.TypeText(this.description);
        }
    }
}
