/*
 * Debug keys for TimeManager: 9 requests pause, 0 requests unpause, and minus and equals start
 * slow motion at 0.5 and 0.1, each with a second argument of 2.
 */
using MelbeTiaGames.Tools;
using UnityEngine;

public class TimeManagerTester : RBMonoBehaviour
{
	protected void Update()
	{
		if (Input.GetKeyDown(KeyCode.Alpha9))
		{
			Singleton<TimeManager>.Instance.RequestPause();
		}

		if (Input.GetKeyDown(KeyCode.Alpha0))
		{
			Singleton<TimeManager>.Instance.RequestUnpause();
		}

		if (Input.GetKeyDown(KeyCode.Minus))
		{
			Singleton<TimeManager>.Instance.BeginSlowMo(.5f, 2);
		}

		if (Input.GetKeyDown(KeyCode.Equals))
		{
			Singleton<TimeManager>.Instance.BeginSlowMo(.1f, 2);
		}
	}
}
