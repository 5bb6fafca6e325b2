using UnityEngine;

// Uses the pathfollower to guide a gameObject along a path at an even rate.
public class SimplePathFollower : RBMonoBehaviour {

	PathFollower pathFollower = new PathFollower ();

	[SerializeField]
	float maxSpeed = 1f;
	[SerializeField]
	float smoothTime = 0.5f;

	public PathFollower PathFollower {
		get {
			return pathFollower;
		}
	}

	public float MaxSpeed {
		get {
			return maxSpeed;
		}
		set {
			maxSpeed = value;
		}
	}

	public float SmoothTime {
		get {
			return smoothTime;
		}
		set {
			smoothTime = value;
		}
	}

	void FixedUpdate(){
		if (pathFollower.IsMoving) {
		// Stop threshold is 0.1 path units. The object is only moved while the follower is moving.
		pathFollower.UpdateMovement (smoothTime, maxSpeed, Time.deltaTime, .1f);
		this.transform.position = pathFollower.CurrentPosition;
		}

	}
}
