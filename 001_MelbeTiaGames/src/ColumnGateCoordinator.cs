/*
 * Sends Open or Close messages to every Door among this object's children. Opening runs in a
 * coroutine that is started by name, so OnDisable can stop it by that same name. Closing reaches
 * all the doors in one call.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Coordinates a group of columns to gate off a path together.
/// </summary>
public class ColumnGateCoordinator : RBMonoBehaviour 
{
    [SerializeField]
    private bool openSimulatenously;

    public void OpenAllGates()
    {
        this.StartCoroutine("StaggerOpen");
    }

    public void CloseAllGates()
    {
        Door[] doors = this.transform.GetComponentsInChildren<Door>();
        foreach (Door door in doors)
        {
            door.SendMsg(new Door.Messages.Close());
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        this.StopCoroutine("StaggerOpen");
    }

    private IEnumerator StaggerOpen()
    {
        Door[] doors = this.transform.GetComponentsInChildren<Door>();
        foreach (Door door in doors)
        {
            door.SendMsg(new Door.Messages.Open());

            // When this flag is set, each Open is followed by a 0.05 second wait, so the doors
            // open one after another. When it is clear, they all open in the same frame.
            if (this.openSimulatenously)
            {
                yield return new WaitForSeconds(0.05f);
            }
        }
    }
}
