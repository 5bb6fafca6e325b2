using MelbeTiaGames.Tools;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Definition of a node in a ConversationDefinition
/// </summary>
public abstract class DialogueNode : ScriptableObject
{
	/// <summary>
	/// Describes the response the player can give to a DialogueNode prompt
	/// </summary>
	[Serializable]
	public class Response
	{
		[SerializeField]
		[BackingFieldTooltip]
		private GameStringInfo prompt;

		[SerializeField]
		[BackingFieldTooltip]
		private DialogueNode nextNode;

		/// <summary>
		/// Never returns null, so callers can read a prompt without checking.
		/// </summary>
		public GameStringInfo Prompt
		{
			get
			{
				// We can't initialize these Scriptable Datas due to them being authored in the editor
				// So just return an empty Prompt if no GameString is found.
				if(this.prompt == null)
				{
					return GameStringInfo.Empty;
				}

				return this.prompt;
			}
		}

		public DialogueNode NextNode
		{
			get
			{
				return this.nextNode;
			}
		}
	}

	[SerializeField]
	[ReadOnly]
	private List<TalkEvent> talkEvents;

	/// <summary>
	/// Gets the string to speak when entering this node
	/// </summary>
	public abstract GameStringInfo StringToSpeak
	{
		get;
	}

	/// <summary>
	/// Gets a value indicating whether this node has no transition to other nodes, thus being the leaf of the conversation tree
	/// 
	/// NOTE: This is not the same as HasResponses, because some leaf nodes shouldn't ask for responses, like when a dialogue ends.
	/// </summary>
	public abstract bool IsLeafNode
	{
		get;
	}

	/// <summary>
	/// Gets a value indicating whether this node has responses that can be used to branch the conversation
	/// </summary>
	public abstract bool HasResponses
	{
		get;
	}

	/// <summary>
	/// Gets a value indicating whether the player can talk to this node. True speakable nodes are read by the talker and stored in 
	/// the conversation history. Other node types may be responses, done actions, or debug prints.
	/// </summary>
	public abstract bool IsTalkable
	{
		get;
	}

	/// <summary>
	/// Created on demand because serialized assets may deserialize with no list.
	/// </summary>
	public List<TalkEvent> TalkEvents
	{
		get
		{
			if (this.talkEvents == null)
			{
				this.talkEvents = new List<TalkEvent>();
			}

			return this.talkEvents;
		}
	}

	/// <summary>
	/// Gets the list of prompts/responses for this node. Prompts are indexed by the int key,
	/// determining their order in Ink scripts. Each prompt also has a Node to go to when the
	/// association prompt is selected.
	/// </summary>
	/// <returns>The list of responses to display with this Node</returns>
	public abstract Dictionary<int, Response> GetResponses();

	/// <summary>
	/// Gets the node that follows this one if the associated response was given by the player
	/// The responses used for the following map are returned by GetResponses()
	/// </summary>
	/// <returns>The node that follows this one in the conversation</returns>
	/// <param name="response">Response that was chosen</param>
	public abstract DialogueNode GetNextNodeForResponse(IList<DialogueNode> spokenNodes, int response = -1);

	public void AddTalkEvent(TalkEvent talkEvent)
	{
		this.TalkEvents.Add(talkEvent);
	}

	/// <summary>
	/// Events run in list order; null entries left behind by deleted event assets are skipped so
	/// the rest still run.
	/// </summary>
	public virtual void ExecuteEvents()
	{
		foreach(TalkEvent evt in this.TalkEvents) 
		{
			if(evt == null)
			{
				// This builds the message but doesn't log or store it anywhere.
				string.Format("DialogueNode [{0}] told to Execute null talkEvent. Skipping it. Did an event script asset get deleted and not all nodes cleaned up?", this);
				continue;
			}
			evt.Execute();
		}
	}
}
