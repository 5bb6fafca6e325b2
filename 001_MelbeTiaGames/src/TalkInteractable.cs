/*
 * Runs a dialogue tree when a user interacts. OnEnterUseInteractable speaks RootDialogueNode
 * through the Talker, makes the camera follow a target above the speaker and fades the HUD out;
 * OnExitUseInteractable undoes the camera and the fade. The Talker calls HandleNodeAdvanced on
 * each advance and HandleRootDialogueClosed at the end. The close handler marks the dialogue
 * complete, fires the inspector events, stops use and offers the user to any ChainTalkInteractions
 * on the object. Subclasses steer the conversation by replacing the root node before calling the
 * base entry method, and by returning format arguments from HandleGetStringParams.
 */
using System;
using System.Collections.Generic;
using MelbeTiaGames.Sparklite.UI;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Interactable component that a character entity uses to talk.
/// </summary>
public class TalkInteractable : Interactable
{
    [Header("Talk Interactable")]
    [SerializeField]
    private bool useCompanionAsTalker;

    /// <summary>
    /// Hidden in the inspector while the companion option is on. If left empty, a Talker is fetched
    /// or added on first access.
    /// </summary>
    [SerializeField]
    [ConditionalShow("useCompanionAsTalker", false, false)]
    [Tooltip("Reference to the component that handles talking")]
    private Talker talker;

    [SerializeField]
    [Tooltip("Optional position for the camera to focus on when talking.")]
    private Transform overrideCameraTarget;

    [NotNull]
    [SerializeField]
    [Tooltip("Reference to the DialogueNode to start with.")]
    private DialogueNode rootDialogueNode;

    [SerializeField]
    [Tooltip("Called when root dialogue is advanced.")]
    private UnityEvent rootDialogueAdvanceCallback;

    [SerializeField]
    [Tooltip("Called when root dialogue is over with.")]
    private UnityEvent rootDialogueCompleteCallback;

    /// <summary>
    /// Pairs a dialogue node with an inspector callback, so an event can fire for one specific
    /// node.
    /// </summary>
    [Serializable]
    private class DialgoueNodeEvent
    {
        [SerializeField]
        private DialogueNode node;

        [SerializeField]
        private UnityEvent callback;

        public DialogueNode Node { get { return this.node; } }

        public UnityEvent Callback { get { return this.callback; } }
    }

    /// <summary>
    /// Event that can be hooked up in-editor on specific nodes of a dialog tree. The callback will only be provided for the
    /// prescribed node.
    /// </summary>
    [SerializeField]
    private List<DialgoueNodeEvent> onNodeSpokenEvents;

    /// <summary>
    /// Fired when the tree closes and the last spoken node matches the entry.
    /// </summary>
    [SerializeField]
    private List<DialgoueNodeEvent> onDialgoueTreeFinishedEvents;

    /// <summary>
    /// Created in LateInitialize; the camera follows it during a conversation.
    /// </summary>
    private Transform cameraTarget;

    protected Talker Talker
    {
        get
        {
            if (this.useCompanionAsTalker)
            {
                // If the companion option is on but the last spawned hero has no companion, this
                // object's own talker is used.
                var heroCompanion = ((GameLevelManager)Singleton<LevelManager>.Instance).LastSpawnedHero.Companion;
                if (heroCompanion != null)
                {
                    return heroCompanion.GetComponent<Talker>();
                }
            }

            if (this.talker == null)
            {
                this.talker = this.GetOrAddComponent<Talker>();
            }

            return this.talker;
        }
    }

    protected UnityEvent RootAdvanceCallback
    {
        get { return this.rootDialogueAdvanceCallback; }
    }

    protected UnityEvent RootCompleteCallback
    {
        get { return this.rootDialogueCompleteCallback; }
    }

    protected override bool IsInstantUse
    {
        get { return false; } // The nature of talking is to spend some time on an interactable.
    }

    /// <summary>
    /// Set to true by HandleRootDialogueClosed and never reset in this class.
    /// </summary>
    protected virtual bool IsRootDialogueComplete { get; set; }

    protected DialogueNode RootDialogueNode
    {
        get
        {
            return this.rootDialogueNode;
        }

        set
        {
            this.rootDialogueNode = value;
        }
    }

    public override bool IsUsable()
    {
        return true;
    }

    /// <summary>
    /// Same effect as the RootDialogueNode setter, but public so other objects can pick the next
    /// line, as ShopItemInteractable does for its sign.
    /// </summary>
    public void SetNextTextNode(DialogueNode node)
    {
        this.rootDialogueNode = node;
    }

    protected override void LateInitialize()
    {
        base.LateInitialize();

        // Initialize target for camera. This may be null, in which case, we'll use the transform
        var cameraTargetObject = new GameObject("TalkCameraTarget");
        Transform target = null;
        if (this.overrideCameraTarget != null)
        {
            target = this.overrideCameraTarget;
        }
        else
        {
            target = this.transform;
        }

        cameraTargetObject.transform.SetParent(this.transform, worldPositionStays: false);
        // The target sits 50 units higher on world Y than the chosen point; for example, a point
        // at (10, 0, 5) gives (10, 50, 5). Because it is parented, it moves with this object.
        cameraTargetObject.transform.position = target.position + new Vector3(0f, 50f, 0f);

        this.cameraTarget = cameraTargetObject.transform;
    }

    protected override void OnEnterUseInteractable()
    {
        base.OnEnterUseInteractable();

        // The root node is read at this point, so subclasses must assign it before calling this
        // base method.
        this.SpeakAsRootNode(this.RootDialogueNode);

        this.CenterCameraOnTalkDialog();

        var hud = Singleton<LevelManager>.Instance.SpawnedHUD as HUD;
        if (hud != null)
        {
            hud.FadeOut(0.5f);
        }
    }

    protected void SpeakAsRootNode(DialogueNode nodeToSpeak)
    {
        this.Talker.Speak(
            nodeToSpeak,
            this.HandleNodeAdvanced,
            this.HandleRootDialogueClosed,
            this.HandleGetStringParams,
            -1f);
    }

    protected override void OnExitUseInteractable()
    {
        base.OnExitUseInteractable();

        this.UncenterCamera();

        var hud = Singleton<LevelManager>.Instance.SpawnedHUD as HUD;
        if (hud != null)
        {
            hud.FadeIn(0.5f);
        }
    }

    protected virtual void HandleNodeAdvanced(DialogueNode nodeClosed, DialogueNode nodeSpoken, DialogueNode nextNode)
    {
        // Fires on every advance, whatever the node.
        if (this.rootDialogueAdvanceCallback != null)
        {
            this.rootDialogueAdvanceCallback.Invoke();
        }

        foreach (var dialogNodeToFunc in this.onNodeSpokenEvents)
        {
            // Nodes are matched by reference against the node now being spoken, and every entry
            // for that node fires.
            if (dialogNodeToFunc.Node == nodeSpoken && dialogNodeToFunc.Callback != null)
            {
                dialogNodeToFunc.Callback.Invoke();
            }
        }
    }

    protected virtual void HandleRootDialogueClosed(DialogueNode rootNode, DialogueNode spokenNode)
    {
        // Completion and the callback happen before StopUsing. The user is captured first, so
        // chaining receives the user who was talking.
        this.IsRootDialogueComplete = true;
        if (this.rootDialogueCompleteCallback != null)
        {
            this.rootDialogueCompleteCallback.Invoke();
        }

        var interactableUser = this.CurrentUser;
        this.StopUsing();

        foreach (var dialogNodeToFunc in this.onDialgoueTreeFinishedEvents)
        {
            // Matched against the last spoken node, so different endings of one tree can trigger
            // different callbacks.
            if (dialogNodeToFunc.Node == spokenNode && dialogNodeToFunc.Callback != null)
            {
                dialogNodeToFunc.Callback.Invoke();
            }
        }

        // Attempt to chain to next interactable, if there's any on this object
        var chainComponents = this.GetComponentsPooled<ChainTalkInteractions>();
        foreach (var chainComponent in chainComponents)
        {
            chainComponent.TryChaining(spokenNode, interactableUser);
        }

        // The pooled list must go back to the pool once chaining is done.
        ListPool.Free(chainComponents);
    }

    protected virtual object[] HandleGetStringParams(DialogueNode dialogueNode)
    {
        // Returning null means the dialogue text is shown without format arguments.
        return null;
    }

    private void CenterCameraOnTalkDialog()
    {
        Singleton<CameraManager>.Instance.AddFollowTarget(this.cameraTarget, 0.5f, 2f, 2f);
    }

    private void UncenterCamera()
    {
        // Removes the same target that CenterCameraOnTalkDialog added when the conversation
        // started.
        Singleton<CameraManager>.Instance.RemoveFollowTarget(this.cameraTarget, 0.5f);
    }
}
