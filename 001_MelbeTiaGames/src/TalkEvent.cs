using UnityEngine;

/// <summary>
/// Events that happen involving the Talker and dialogue system.
/// </summary>
[System.Serializable]
public abstract class TalkEvent : ScriptableObject
{
	/// <summary>
	/// Run by the Talker each time a node is executed, whether or not the node shows text.
	/// </summary>
	public abstract void Execute();
}
