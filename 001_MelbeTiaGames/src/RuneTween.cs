using BitStrap;
using DG.Tweening;
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// Creates a tween on fading in and out. Specifically for RunnerDrone enemies.
/// </summary>
[RequireComponent(typeof(DOTweenAnimation))]
public class RuneTween : RBMonoBehaviour
{
	/// <summary>
	/// This runs in the editor on every inspector change, so these values override any manual
	/// settings on the tween.
	/// </summary>
	protected void OnValidate()
	{
		DOTweenAnimation tween = this.GetExpectedComponent<DOTweenAnimation>();
		tween.autoPlay = true;
		tween.duration = 0.75f;
		tween.animationType = DOTweenAnimation.AnimationType.Fade;
		tween.loopType = LoopType.Yoyo;
		tween.easeType = Ease.InOutCubic;
		tween.endValueFloat = 0.75f;
		// -1 loops forever. With Yoyo, alpha moves between its start and 0.75 every 0.75 seconds.
		tween.loops = -1;
	}
}
