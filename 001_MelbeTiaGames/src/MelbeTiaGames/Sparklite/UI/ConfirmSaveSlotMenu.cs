/*
 * Panel that offers a choice between going back and starting the game by loading a scene. Clicking
 * play disables both buttons first, so neither can be clicked again while the scene loads.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MelbeTiaGames.Sparklite.UI
{
	public class ConfirmSaveSlotMenu : RBPanel
	{
		[Tooltip("Reference to the back button")]
		[SerializeField]
		[NotNull]
		private Button backButton;

		[Tooltip("Reference to the start game button")]
		[SerializeField]
		[NotNull]
		private Button startGameButton;

		protected override void Initialize()
		{
			base.Initialize();
			this.startGameButton.onClick.AddListener(this.ClickPlay);
			this.backButton.onClick.AddListener(this.GoBack);
		}

		private void ClickPlay()
		{
			this.backButton.interactable = false;
			this.startGameButton.interactable = false;

			SceneLoader.LoadScene("TutorialGyro", null, false);
		}
	}
}
