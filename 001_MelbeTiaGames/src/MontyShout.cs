/*
 * Reacts to the outcome of a Monty's Haul encounter. LateInitialize registers this object as a
 * notification listener on the encounter. Incoming messages arrive through SendMsg, and the shared
 * static dispatcher routes each one to the matching private Handle method. On success, the listed
 * cannons shake one after another while the success line is spoken; on failure, only the fail line
 * is spoken.
 */
using System.Collections;
using System.Collections.Generic;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// Shouts Monty's dialog when the Monty's Haul encounter succeeds or fails.
/// </summary>
public class MontyShout : RBMonoBehaviour, IMessageReceiver
{
    [SerializeField]
    [NotNull(IgnorePrefab = true)]
    [Tooltip("Reference to the current Monty's Haul Encounter, which controls the minigame. This likely needs to be " +
        "an array when multiple are supported.")]
    private MontysHaulEncounter montysHaulEncounter;

    [SerializeField]
    [NotNull(IgnorePrefab = true)]
    [Tooltip("Reference to the Monty shout Talking copmonent")]
    private Talker talker;

    [SerializeField]
    private SpeechDialogueNode successShoutNode;

    [SerializeField]
    private SpeechDialogueNode failShoutNode;

    [SerializeField]
    private List<Doodad> cannons;

    // Message dispatching
    private static MessageDispatcher<MontyShout> dispatcher = new MessageDispatcher<MontyShout>();

    public void SendMsg<T>(T msg) where T : struct
    {
        // The dispatcher is static and shared by every MontyShout, so this instance is passed in
        // as the receiver.
        dispatcher.Dispatch(this, msg);
    }

    private void Handle(Encounter.Notify.Succeeded succeeded)
    {
        this.StartCoroutine(this.SendCannonsShakeMsg());
        // The cannon coroutine keeps running while this line is spoken. No advance, close or
        // string-parameter callbacks are passed, so this shout does not drive a TalkInteractable
        // conversation.
        this.talker.Speak(this.successShoutNode, null, null, null, 2.5f);
    }

    private IEnumerator SendCannonsShakeMsg()
    {
        foreach (var cannon in this.cannons)
        {
            // Each wait comes before its shake, so with three cannons the shakes happen 0.25, 0.5
            // and 0.75 seconds after success.
            yield return new WaitForSeconds(0.25f);
            cannon.SendMsg(default(Doodad.Messages.Shake));
        }
    }

    private void Handle(Encounter.Notify.Failed failed)
    {
        this.talker.Speak(this.failShoutNode, null, null, null, 2.5f);
    }

    protected override void LateInitialize()
    {
        base.LateInitialize();
        // Registering here needs the encounter reference, which is only allowed to be empty on
        // prefabs.
        this.montysHaulEncounter.NotificationListeners.AddListener(this);
    }
}
