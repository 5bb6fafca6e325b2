/*
 * Returns a curve's duration as the time of its last key; a curve with no keys throws.
 */
using UnityEngine;

namespace MelbeTiaGames.Tools
{
	/// <summary>
	/// Animation curve extensions.
	/// </summary>
	public static class AnimationCurveExtensions
	{
		public static float GetLifetime(this AnimationCurve curve)
		{
			return curve.keys[curve.length - 1].time;
		}
	}
}
