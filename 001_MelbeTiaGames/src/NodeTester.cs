/*
 * Test component that requires a Node. After late initialization it looks up nodeToFind from its
 * own Node and stores the result for viewing in the inspector. Every frame it writes the inspector
 * heading into the Node's local face heading, overriding changes made elsewhere.
 */
using UnityEngine;

[RequireComponent(typeof(Node))]
public class NodeTester : RBMonoBehaviour
{
    [Range(-360f, 360f)]
    [SerializeField]
    private float faceHeading;

    [Tooltip("Node to find in the hierachy")]
    [SerializeField]
    private NodeID nodeToFind;

    [Tooltip("Reference that is filled in by find on Start.")]
    [MelbeTiaGames.Tools.ReadOnly]
    [SerializeField]
    private Node foundNode;

    protected override void LateInitialize()
    {
        base.LateInitialize();

        this.PerformFindNodeTest();
    }

    private void PerformFindNodeTest()
    {
        Node node = this.GetComponent<Node>();
        this.foundNode = node.FindNodeByID(this.nodeToFind);
    }

    private void Update()
    {
        this.GetComponent<Node>().LocalFaceHeading = faceHeading;
    }
}
