using MelbeTiaGames.Sparklite.UI;
using UnityEngine;

public class InGameMenuPage : UIWidget
{
	public virtual void FocusInitialElement () { }

	/// <summary>
	/// Clear all focus, returning focus to the UI Manager EventSystem.
	/// </summary>
	public virtual void UnfocusAllElements()
	{
	}

	/// <summary>
	/// Handles the cancel pressed.
	/// </summary>
	/// <returns><c>true</c> if this instance handled cancel pressed (or it was absorbed, i.e. doesnt make sense in right context/page); otherwise, <c>false</c>.</returns>
	public virtual bool HandleCancelPressed()
	{
		// Base pages never consume cancel, so the caller's default cancel handling runs.
		return false;
	}
}
