/*
 * Tints every border image to one colour and every gear image to another over 0.35 seconds.
 * SetUpdate(true) runs the tweens on unscaled time, so they still play while Time.timeScale is
 * zero.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections.Generic;

public class ScreenshotSaturdayFrame : RBMonoBehaviour
{
	#region Inspector Varables

	[NotNull]
	[SerializeField]
	private List<Image> borders;

	[NotNull]
	[SerializeField]
	private List<Image> gears;

	#endregion

	protected override void Initialize()
	{
	}

	public void SetBorderColors(Color borderColor, Color gearColor)
	{
		foreach (var border in this.borders)
		{
			border.DOColor(borderColor, 0.35f).SetUpdate(true);
		}

		foreach (var gear in this.gears)
		{
			gear.DOColor(gearColor, 0.35f).SetUpdate(true);
		}
	}
}
