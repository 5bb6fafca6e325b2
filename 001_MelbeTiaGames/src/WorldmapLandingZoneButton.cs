/*
 * Shows the label and border only while this button is the EventSystem's selected object, and
 * checks this every frame in Update. Initialize hides the border so it starts off before the first
 * Update.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Tilemaps;
using UnityEngine.EventSystems;
using MelbeTiaGames.Tools;

[RequireComponent(typeof(Button))]
public class WorldmapLandingZoneButton : RBMonoBehaviour
{
	#region Inspector Variables

	[NotNull]
	[SerializeField]
	[Tooltip("The text widget label")]
	private Text label;

	[NotNull]
	[SerializeField]
	private Image border;

	#endregion

	private Button button;

	public bool IsSelected
	{
		get
		{
			// Compares against the EventSystem's current selection, so this is false whenever
			// nothing is selected.
			GameObject current = EventSystem.current.currentSelectedGameObject;
			return this.gameObject == current;
		}
	}

	private Button Button
	{
		get
		{
			if (this.button == null)
			{
				this.button = this.GetExpectedComponent<Button>();
			}

			return this.button;
		}
	}

	protected override void Initialize()
	{
		base.Initialize();

		this.border.gameObject.SetActive(false);
	}

	private void Update()
	{
		this.label.gameObject.SetActive(this.IsSelected);
		this.border.gameObject.SetActive(this.IsSelected);
	}
}
