/*
 * Dialog that shows a boss's name and description, which the caller supplies through SetBossText.
 */
using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.UI;

namespace MelbeTiaGames.Sparklite.UI
{
	/// <summary>
	/// This is displayed when the player starts a stage with a Boss.
	/// </summary>
	public class BossIntro : UIDialog
	{
		[SerializeField]
		[NotNull]
		[Tooltip("Reference to the Text component that displays the Boss' name.")]
		private PatternedText nameTitleText = null;

		[SerializeField]
		[NotNull]
		[Tooltip("Reference to the Text component that displays the Boss' description.")]
		private PatternedText subtitleText = null;

		/// <summary>
		/// Both texts are replaced together. The GameStringInfo values are assigned directly to the
		/// two PatternedText components.
		/// </summary>
		public void SetBossText(GameStringInfo nameText, GameStringInfo descriptionText)
		{
			this.nameTitleText.GameString = nameText;
			this.subtitleText.GameString = descriptionText;
		}

		protected override void Initialize()
		{
			base.Initialize();
		}
	}
}
