/*
 * Trigger action that sends both trigger hits and void events into the same private Execute
 * method.
 */
using MelbeTiaGames.Tools;
using UnityEngine;

[AddComponentMenu("TriggerActions/RBDebugLog")]
public class RBDebugLog : RBMonoBehaviour, ITriggerAction
{
    [SerializeField]
    private string log;

    public void HandleTriggerEvent(Collider2D touchingCollider)
    {
        this.Execute();
    }

    public void HandleVoidEvent()
    {
        this.Execute();
    }

    private void Execute()
    {
    }
}
