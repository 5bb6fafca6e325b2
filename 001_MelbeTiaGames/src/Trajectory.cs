using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// A struct for a trajectory from source point to destination point with a specifed launch speed.
/// </summary>
public struct Trajectory
{
	/// <summary>
	/// A trajectory arc from source point to destination point.
	/// </summary>
	public struct Arc
	{
		public float Angle;
		public float Time;
		public Vector2 LaunchVelocity;
	}

	private bool isValid;

	private TopDown2DVector source;
	private TopDown2DVector destination;
	private Vector3 vectorToDestination;

	private Vector3 direction;

	private float gravityScale;

	private float speed;

	private Arc lowArc;
	private Arc highArc;

	/// <summary>
	/// Initializes a new instance of the <see cref="Trajectory"/> struct.
	/// </summary>
	/// <param name="source">Source Position.</param>
	/// <param name="destination">Destination Position.</param>
	/// <param name="gravityScale">Gravity Scale Multiplier.</param>
	public Trajectory(TopDown2DVector source, TopDown2DVector destination, float gravityScale = 1f)
	{
		this.isValid = false;
		this.source = source;
		this.destination = destination;

		var vectorToDestination2D = destination - source;
		// Height becomes the z component, scaled by 0.91845 before any arc is solved, so every
		// vertical distance below is in these scaled units.
		this.vectorToDestination = new Vector3(vectorToDestination2D.GameSpaceXY.x, vectorToDestination2D.GameSpaceXY.y, vectorToDestination2D.GameHeight * 0.91845f);
		this.direction = this.vectorToDestination.normalized;
		this.gravityScale = gravityScale;

		this.speed = 0f;

		this.lowArc = new Arc();
		this.highArc = new Arc();
	}

	public bool IsValid
	{
		get { return this.isValid; }
	}

	public Vector3 Direction
	{
		get { return this.direction; }
	}

	public float LaunchSpeed
	{
		get
		{
			if (!this.isValid)
			{
				throw new System.Exception("Cannot get launch speed - Trajectory is invalid!");
			}

			return this.speed;
		}
	}

	public Arc HighArc
	{
		get
		{
			if (!this.isValid)
			{
				throw new System.Exception("Cannot get Arc - Trajectory is invalid!");
			}

			return this.highArc;
		}
	}

	public Arc LowArc
	{
		get
		{
			if (!this.isValid)
			{
				throw new System.Exception("Cannot get Arc - Trajectory is invalid!");
			}

			return this.lowArc;
		}
	}

	public TopDown2DVector Source
	{
		get { return source; }
	}

	public TopDown2DVector Destination
	{
		get { return destination; }
	}

	/// <summary>
	/// Calculates the trajectory for a given velocity.
	/// </summary>
	/// <param name="speed">Launch Speed.</param>
	public void CalculateTrajectoryForSpeed(float speed)
	{
		float gravity = -Consts.CurrentGravityInYUnits * this.gravityScale;

		float speedSq = speed * speed;
		float speedQuad = speedSq * speedSq;

		float horizontalDist = ((Vector2)this.vectorToDestination).magnitude;
		float horizontalDistSq = horizontalDist * horizontalDist;
		float verticalDist = this.vectorToDestination.z;

		// Discriminant of the launch-angle equation tan(a) = (v^2 ± sqrt(v^4 - g(g x^2 + 2 y
		// v^2))) / (g x). Below zero the speed cannot reach the target and the trajectory is
		// marked invalid.
		float determinant = speedQuad - gravity * (gravity * horizontalDistSq + 2 * verticalDist * speedSq);

		if (determinant < 0)
		{
			this.isValid = false;
			return;
		}

		float root = Mathf.Sqrt(determinant);

		// The plus root gives the steeper arc and the minus root the flatter one. At exactly zero
		// determinant both arcs match.
		float highNum = speedSq + root;
		float lowNum = speedSq - root;

		// Gravity here is its positive magnitude, so top is positive for any forward distance. A zero
		// horizontal distance makes it zero and the angle division infinite.
		float top = gravity * horizontalDist;

		float highAngle = Mathf.Atan(highNum / top);
		float lowAngle = Mathf.Atan(lowNum / top);

		this.highArc.Angle = highAngle * Mathf.Rad2Deg;
		this.lowArc.Angle = lowAngle * Mathf.Rad2Deg;

		this.speed = speed;

		this.highArc.LaunchVelocity = new Vector2(Mathf.Cos(highAngle), Mathf.Sin(highAngle)) * this.speed;
		this.lowArc.LaunchVelocity = new Vector2(Mathf.Cos(lowAngle), Mathf.Sin(lowAngle)) * this.speed;

		// Flight time is horizontal distance over horizontal speed, which grows without bound as
		// the angle nears 90 degrees.
		this.highArc.Time = horizontalDist / (speed * Mathf.Cos(highAngle));
		this.lowArc.Time = horizontalDist / (speed * Mathf.Cos(lowAngle));

		this.isValid = true;
	}

	/// <summary>
	/// Calculates the trajectory for a given initial angle.
	/// </summary>
	/// <param name="angle">Initial angle of motion in degrees, measured from the horizontal.</param>
	public void CalculateTrajectoryForAngle(float angle)
	{
		float gravity = -Consts.CurrentGravityInYUnits * this.gravityScale;

		float angleRad = angle * Mathf.Deg2Rad;
		float cos = Mathf.Cos(angleRad);

		float horizontalDist = ((Vector2)this.vectorToDestination).magnitude;
		float horizontalDistSq = horizontalDist * horizontalDist;
		float verticalDist = this.vectorToDestination.z;

		// Solves v^2 = -g x^2 / (2 cos^2(a) (y - x tan(a))). A negative ratio means the angle
		// cannot reach the target. A zero bottom, where the target lies on the launch line,
		// divides by zero.
		float top = -gravity * horizontalDistSq;
		float bottom = 2 * cos * cos * (verticalDist - horizontalDist * Mathf.Tan(angleRad));

		if (top / bottom < 0)
		{
			this.isValid = false;
			return;
		}

		this.speed = Mathf.Sqrt(top / bottom);

		this.highArc.Angle = angle;
		float launchAngleMag = angle * Mathf.Deg2Rad;
		this.highArc.LaunchVelocity = new Vector2(Mathf.Cos(launchAngleMag), Mathf.Sin(launchAngleMag)) * this.speed;
		this.highArc.Time = horizontalDist / (this.speed * cos);

		// A fixed angle gives a single arc, so the low and high arcs are copies and either getter
		// returns the same result.
		this.lowArc = this.highArc;

		this.isValid = true;
	}

	public void CalculateTrajectoryForHeight(float height)
	{
		var gravity = Consts.CurrentGravityInYUnits * this.gravityScale;

		// The apex is taken at the horizontal midpoint, raised by height above the midpoint of the
		// straight line to the target.
		var topHeight = this.vectorToDestination / 2f + new Vector3(0f, 0f, height);

		var heightMag = ((Vector2)topHeight).magnitude;
		var heightDif = topHeight.z;

		var distMag = ((Vector2)this.vectorToDestination).magnitude;
		var distNormalized = this.vectorToDestination.z;

		// Gravity is negative in this method, unlike the other two, where it is its magnitude. Since
		// heightMag is half of distMag, bottom is g * 0.5.
		var top = 2f * (distNormalized - heightDif * distMag / heightMag);
		var bottom = gravity * (1f - heightMag / distMag);

		if ((top / bottom) < 0f)
		{
			this.isValid = false;
			return;
		}

		var time = Mathf.Sqrt(top / bottom);

		// Initial velocity from displacement over time less half of g*t, which offsets the negative
		// gravity. For example, x=10, y=0, t=2, g=-10 gives (5, 10).
		var launchVelocity = new Vector2(distMag, distNormalized) / time - time * new Vector2(0, gravity) / 2f;
		var angle = Mathf.Asin(launchVelocity.normalized.y) * Mathf.Rad2Deg;
		this.speed = launchVelocity.magnitude;
		this.highArc.Time = time;
		this.highArc.Angle = angle;
		this.highArc.LaunchVelocity = launchVelocity;

		this.lowArc = this.highArc;

		this.isValid = true;
	}
}
