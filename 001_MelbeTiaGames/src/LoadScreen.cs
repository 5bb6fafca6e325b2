/*
 * Shows the companion image only when save data exists and has the companion unlocked, and points
 * the parent canvas at the main camera.
 */
using MelbeTiaGames.Tools;
using UnityEngine;
public class LoadScreen : RBMonoBehaviour {
	[SerializeField] private GameObject companionImage = null;
	protected override void LateInitialize() {
		base.LateInitialize();
		SaveGameData data = Singleton<ApplicationManager>.Instance.CurrentSaveGameData;
		this.companionImage.SetActive(data != null && data.HasUnlockedCompanion);
		this.GetComponentInParent<Canvas>().worldCamera = Camera.main;
	}
}
