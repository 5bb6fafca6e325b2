using System.Collections;
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// Base component used by components that flash a color on a spriteRenderer
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
public abstract class SpriteFlasher : RBMonoBehaviour
{
	private const float DefaultFlashInterval = 0.1f;
	private const float DefaultFlashDuration = 0.1f;

	private Coroutine flashCoroutine;

	private SpriteRenderer spriteRenderer;

	/// <summary>
	/// Gets a value indicating whether this component is flashing.
	/// </summary>
	public bool IsFlashing { get { return this.flashCoroutine != null; } }

	/// <summary>
	/// Gets the sprite renderer.
	/// </summary>
	protected SpriteRenderer SpriteRenderer
	{
		get
		{
			if (this.spriteRenderer == null)
			{
				this.spriteRenderer = this.GetExpectedComponent<SpriteRenderer>();
			}

			return this.spriteRenderer;
		}
	}

	/// <summary>
	/// Causes the renderer to flash a color for the default duration.
	/// </summary>
	public void Flash()
	{
		this.Flash(DefaultFlashDuration);
	}

	/// <summary>
	/// Causes the renderer to flash a color for the specified duration.
	/// </summary>
	/// <param name="duration">The duration to flash.</param>
	public void Flash(float duration)
	{
		this.Flash(duration, DefaultFlashInterval);
	}

	/// <summary>
	/// Causes the renderer to flash a color for the specified duration and at the specified interval.
	/// </summary>
	/// <param name="duration">The duration to flash.</param>
	/// <param name="flashInterval">The interval to flash at (i.e. 1 flash == flashInterval to show, then flashInterval to hide).</param>
	public void Flash(float duration, float flashInterval)
	{
		if (this.flashCoroutine != null)
		{
			// A new flash replaces any running one without restoring the original color first,
			// because it turns the flash color straight back on.
			this.StopCoroutine(this.flashCoroutine);
			this.flashCoroutine = null;
		}

		// Starts the flash
		this.flashCoroutine = this.StartCoroutine(this.FlashOverTime(duration, flashInterval));
	}

	/// <summary>
	/// Stop flashing and return to the original color immediately.
	/// </summary>
	public void StopFlashing()
	{
		if (this.flashCoroutine != null)
		{
			this.StopCoroutine(this.flashCoroutine);
			this.flashCoroutine = null;
			this.ShowOriginalColor();
		}
	}

	protected override void OnDisable()
	{
		base.OnDisable();

		this.flashCoroutine = null;
		// Disabling stops coroutines, so the color is restored unconditionally.
		this.ShowOriginalColor();
	}

	/// <summary>
	/// Flash the color for the specified duration and interval.
	/// </summary>
	/// <returns>The over time resolution coroutine.</returns>
	/// <param name="duration">The duration to flash for.</param>
	/// <param name="flashInterval">The interval to flash at.</param>
	private IEnumerator FlashOverTime(float duration, float flashInterval)
	{
		// A zero duration exits before showing anything, which leaves flashCoroutine set until the
		// next flash or disable.
		if (Mathf.Approximately(duration, 0f))
		{
			// Zero-length duration is a no-op
			yield break;
		}

		if (duration < 0f)
		{
			// A negative duration flashes until StopFlashing or disable.
			duration = float.MaxValue;
		}

		if (flashInterval < 0f)
		{
			// Negative interval is invalid, so the flash color is held without toggling.
			flashInterval = float.MaxValue;
		}

		this.ShowFlashColor();
		float accruedTime = 0.0f;
		while (accruedTime < duration)
		{
			// Wait for a flash "on" interval 
			yield return new WaitForSeconds(flashInterval);
			this.ShowOriginalColor();

			// Wait for a flash "off" interval.
			yield return new WaitForSeconds(flashInterval);
			this.ShowFlashColor();

			// accrue the intervals toward the total duration.
			accruedTime += 2f * flashInterval;
		}

		// Now that the flash coroutine is complete, make sure we're on the normal shader.
		this.ShowOriginalColor();
		this.flashCoroutine = null;
	}

	/// <summary>
	/// Handles showing the flashed color
	/// </summary>
	protected abstract void ShowFlashColor();

	/// <summary>
	/// Handles showing the original color
	/// </summary>
	protected abstract void ShowOriginalColor();
}
