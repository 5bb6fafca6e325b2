/*
 * Plays a loading animation from an AnimTemplate: after initialization it installs the template's
 * generated animator controller, plays the configured entry, sets the facing blend values, and
 * triggers a one-time hit flash if one is attached.
 */
using MelbeTiaGames.Tools;
using UnityEngine;

[RequireComponent(typeof(Animator), typeof(SpriteRenderer))]
public class LoadingIcon : RBMonoBehaviour 
{
	[Tooltip("The AnimTemplate to look into for what loading anim to play.")]
	[SerializeField] AnimTemplate animTemplate = null;

	[Tooltip("The anim enum in the AnimTemplate to play.")]
	[SerializeField]
	EnumerationEntry animToPlay = default;

	[Tooltip("")]
	[SerializeField]
	bool hackFaceDown = false;

	public void PlayAnimation(System.Enum animEnum)
	{
		Animator anim = this.GetExpectedComponent<Animator>();
		Anim animType = this.animTemplate.GetAnimFromEnum(animEnum);
		anim.Play(animType.AnimatorState);
	}

	protected override void LateInitialize()
	{
		base.LateInitialize();

		Animator anim = this.GetExpectedComponent<Animator>();
		anim.runtimeAnimatorController = this.animTemplate.GeneratedController;
		this.PlayAnimation(this.animToPlay);

		// The FaceX and FaceY floats select the blend direction, down when hackFaceDown is set and
		// right otherwise.
		BlendDirection blendDirection = this.hackFaceDown ? BlendDirection.Down : BlendDirection.Right;
		anim.SetFloat("FaceX", blendDirection.BlendValue.x);
		anim.SetFloat("FaceY", blendDirection.BlendValue.y);

		// We'll need to flash for one frame to activate the blinker on first time
		if (this.GetComponent<HitFlash>() != null)
		{
			this.StartCoroutine(this.TurnOnFlash());
		}
	}

	System.Collections.IEnumerator TurnOnFlash()
	{
		// Defers the flash to the end of the frame instead of firing it inside LateInitialize.
		yield return new WaitForEndOfFrame();
		this.GetExpectedComponent<HitFlash>().Flash();
	}
}
