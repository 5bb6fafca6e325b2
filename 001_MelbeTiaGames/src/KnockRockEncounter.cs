/*
 * Starts itself by sending its own Begin message at late initialization. It succeeds once every
 * end point has a rock resting on it, and it never fails.
 */
using System.Collections.Generic;
using UnityEngine;

public class KnockRockEncounter : Encounter
{
	[Header("KnockRock Encounter")]
    [Tooltip("The distance each rock needs to be to an end point")]
    [SerializeField]
    private float successTolerance = 3.0f;

    [Tooltip("List of KnockRocks within the encounter")]
    [SerializeField]
    private List<WorldObject> knockRocks = new List<WorldObject>();

    [Tooltip("List of EndPoints for the knock rocks")]
    [SerializeField]
    private List<Node> knockRockEndPoints = new List<Node>();

    protected override void LateInitialize()
    {
        base.LateInitialize();

        this.SendMsg(new Encounter.Messages.Begin());
    }

    protected override bool CheckForSuccess()
    {
        return this.AreAllKnockRocksInPlace();
    }

    protected override bool CheckForFailure()
    {
        return false;
    }

    private bool AreAllKnockRocksInPlace()
    {
        if (this.knockRocks == null || this.knockRocks.Count == 0)
        {
            return true;
        }

        // Each end point needs some rock within tolerance that is grounded or has no
        // BaseController2D. One rock can satisfy several nearby end points. An empty knockRocks
        // list returns true above, whatever the end points are.
        foreach (Node endPoint in this.knockRockEndPoints)
        {
            bool foundActiveRock = false;
            foreach (var rock in this.knockRocks)
            {
                if (Vector3.Distance(endPoint.Position, rock.Root.Position) <= this.successTolerance)
                {
                    BaseController2D controller = rock.GetComponent<BaseController2D>();
                    if (controller == null || controller.IsGrounded)
                    {
                        foundActiveRock = true;
                        break;
                    }
                }
            }

            if (!foundActiveRock)
            {
                return false;
            }
        }

        return true;
    }
}
