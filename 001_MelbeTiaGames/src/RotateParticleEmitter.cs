/*
 * Each LateUpdate, sets this emitter's z-rotation to its starting z angle plus the parent Node's
 * FaceHeading, but only while that Node's NodeID is Character.
 */
using UnityEngine;

public sealed class RotateParticleEmitter : RBMonoBehaviour
{
	private float initialHeading;

	protected override void Initialize()
	{
		base.Initialize();
		this.initialHeading = this.transform.rotation.eulerAngles.z;
	}

	private void LateUpdate()
	{
		Node facingReferenceNode = this.GetComponentInParent<Node>();
		if (facingReferenceNode.NodeID != NodeID.Character)
		{
			return;
		}

		Quaternion targetRotation = Quaternion.AngleAxis(facingReferenceNode.FaceHeading + this.initialHeading, Vector3.forward);
		this.transform.rotation = targetRotation;
	}
}
