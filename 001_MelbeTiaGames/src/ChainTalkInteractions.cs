using UnityEngine;

/// <summary>
/// Chain talk conversations together at the end of a typical conversation.
/// </summary>
public class ChainTalkInteractions : RBMonoBehaviour
{
	#region Editor

	[SerializeField]
	private DialogueNode finishedRootNode;

	[SerializeField]
	private TalkInteractable chainedTalker;

	[SerializeField]
	private DialogueNode nextNode;

	#endregion

	/// <summary>
	/// Only the conversation ending on finishedRootNode starts the chained talker, beginning at
	/// nextNode and used by the same user.
	/// </summary>
	public void TryChaining(DialogueNode lastSpokenNode, InteractableUser user)
	{
		if (lastSpokenNode == this.finishedRootNode)
		{
			this.chainedTalker.SetNextTextNode(this.nextNode);
			this.chainedTalker.SendMsg(new Interactable.Messages.StartUsing() { RequestingUser = user });
		}
	}
}
