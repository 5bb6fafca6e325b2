using System;
using System.Linq;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Drives the ScubaTitan's four laser sources as one set: broadcasts sink, warm-up, fire and stop
/// messages to all four, and rotates them through mainPivotNode or per laser.
/// </summary>
public class ScubaTitanLaserHelper : WorldObject {
    [Header("ScubaTitan Laser Helper")]
    [NotNull]
    [SerializeField]
    [Tooltip("The Node to use to pivot/rotate the whole set of lasers.")]
    public Node mainPivotNode;

    [SerializeField]
    [Tooltip("Reference to the ScubaTitan's LaserSource instances.")]
    private LaserSources laserSources;

    private Tween rotationTween;
    private ScubaTitanLaserSource[] frontPinchLasers;
    private ScubaTitanLaserSource[] backPinchLasers;
    private TopDown2DVector pinchVectorToTarget;

    /// <summary>
    /// Sink all the ScubaTitan's lasers.
    /// </summary>
    public void SinkAllLasers(bool sinkImmediately = false) {
        foreach (ScubaTitanLaserSource laser in this.laserSources.AllLaserSources) {
            laser.SendMsg(new ScubaTitanLaserSource.Messages.Sink() { SinkImmediately = sinkImmediately });
        }
    }

    public void UnSinkAllLasers() {
        foreach (ScubaTitanLaserSource laser in this.laserSources.AllLaserSources) {
            laser.SendMsg(new ScubaTitanLaserSource.Messages.UnSink());
        }
    }

    public void WarmUpAllLasers() {
        foreach (ScubaTitanLaserSource laser in this.laserSources.AllLaserSources) {
            laser.SendMsg(new ScubaTitanLaserSource.Messages.WarmUpLaser());
        }
    }

    public void StartAllLasers() {
        foreach (ScubaTitanLaserSource laser in this.laserSources.AllLaserSources) {
            laser.SendMsg(new ScubaTitanLaserSource.Messages.ShootLaser());
        }
    }

    public void StopAllLasers(bool destroyImmediately=false) {
        foreach (ScubaTitanLaserSource laser in this.laserSources.AllLaserSources) {
            laser.SendMsg(new ScubaTitanLaserSource.Messages.StopLaser());
        }
    }

    /// <summary>
    /// Splits the lasers into front and back pairs by which one sits nearest the target, stores the
    /// pivot-to-target vector for RotatePinchLasersTogether, and swings the back pair out 90
    /// degrees. Call this before RotatePinchLasersTogether, because that method indexes
    /// frontPinchLasers and backPinchLasers, which start out null.
    /// </summary>
    public void MovePinchLasersIntoPosition(Node target, float duration) {
        // find the pinch set closest to the target. 
        // Unlike the original Arabian code, we're not really picking a pair. We're just finding the closest.
        // because of the math given previous codebase (we're going with it), there will be a direct relationship between the 
        // closest-to-endpoint lasers that we grab, and the set that follows the closest-to-endpoint. E.g. if we grab the two lasers
        // at the front of the ship, the two in the set behind leapfrog them, and vice versa.
        ScubaTitanLaserSource closestLaser = this.laserSources.AllLaserSources.OrderBy(l => (l.Root.TopDownPosition - target.TopDownPosition).SqrMagnitude).ToArray().First();

        // push the pinch pairs to the front and back, designating front and back
        if (this.laserSources.PinchLaserPairA.Contains(closestLaser)) {
            // The nearest laser belongs to pair A, so pair B becomes the front pair and A the back
            // pair. The pair holding the nearest laser is the one flung out to the sides.
            this.frontPinchLasers = this.laserSources.PinchLaserPairB;
            this.backPinchLasers = this.laserSources.PinchLaserPairA;
        } else {
            this.frontPinchLasers = this.laserSources.PinchLaserPairA;
            this.backPinchLasers = this.laserSources.PinchLaserPairB;
        }

        // store off the vector from the pivot node to the target. Because we're going to diff the heading now
        this.pinchVectorToTarget = target.TopDownPosition - this.mainPivotNode.TopDownPosition;

        // rotate the back pairs, so they fling out to the sides.
        float spreadAngle = 90f;
        foreach (ScubaTitanLaserSource backLaser in this.backPinchLasers) {
            backLaser.RotateLaser(spreadAngle, duration);
        }
    }

    /// <summary>
    /// The back pair aims along the reversed target vector, so each pair closes toward its own side
    /// of the pivot.
    /// </summary>
    public void RotatePinchLasersTogether(float endingSpreadDegrees, float duration) {
        this.RotatePinchLaserPairTogether(this.frontPinchLasers[0], this.frontPinchLasers[1], this.pinchVectorToTarget, endingSpreadDegrees, duration);
        this.RotatePinchLaserPairTogether(this.backPinchLasers[0], this.backPinchLasers[1], -this.pinchVectorToTarget, endingSpreadDegrees, duration);
    }

    /// <summary>
    /// Only warms up the nearest numLasers lasers and does not fire them. numLasers must be between
    /// 0 and 4, because a larger value runs past the end of the four-element array.
    /// </summary>
    public void StartLasersClosestToTarget(Node target, int numLasers) {
        ScubaTitanLaserSource[] closestLasers = this.laserSources.AllLaserSources.OrderBy(l => (l.Root.TopDownPosition - target.TopDownPosition).SqrMagnitude).ToArray();

        for (int i = 0; i < numLasers; i++) {
            closestLasers[i].SendMsg(new ScubaTitanLaserSource.Messages.WarmUpLaser());
        }
    }

    /// <summary>
    /// Rotates the ScubaTitanLaserHelper.mainPivotNode so all lasers on this unit will rotate by a delta.
    /// E.g. if the lasers are currently facing degress=45 when this method is called, and 90 is passed in for the degrees,
    /// then the lasers will have a net face heading change of 90 degrees. Like Node.MoveHeadingDegrees, sign of the degrees arg
    /// determines directionality (with negative being CCW).
    /// </summary>
    public void RotateLaserHelper(float degrees, float duration, Ease tweenEase = Ease.InOutCubic) {
        // Kill(true) completes the running tween before it is replaced. The new rotation therefore
        // starts from the old tween's end heading, and back-to-back calls add up instead of being
        // cut short.
        if (this.rotationTween != null) {
            this.rotationTween.Kill(true);
        }

        // The target is absolute, fixed when the call is made. For example, heading 45 with
        // degrees 90 tweens to 135, so calling this while a tween is running still adds the full
        // delta.
        this.rotationTween = DOTween.To(() => this.mainPivotNode.FaceHeading, f => this.mainPivotNode.FaceHeading = f, this.mainPivotNode.FaceHeading + degrees, duration);
        this.rotationTween.SetEase(tweenEase);
        // Clearing the reference on kill keeps the null check above meaningful once a tween ends
        // or is killed elsewhere.
        this.rotationTween.OnKill(() => { this.rotationTween = null; });
    }

    /// <summary>
    /// Gradually move each ScubaTitan laser to face 0.
    /// </summary>
    /// <param name="duration"></param>
    public void ResetLaserFaceHeadings(float duration = 0) {
        foreach (ScubaTitanLaserSource laserSource in this.laserSources.AllLaserSources) {
            laserSource.ResetRotation(duration);
        }
    }

    protected override void Initialize() {
        base.Initialize();
    }

    [Serializable]
    private class LaserSources {
        [SerializeField]
        public ScubaTitanLaserSource LaserSourcesUR;
        [SerializeField]
        public ScubaTitanLaserSource LaserSourcesDR;
        [SerializeField]
        public ScubaTitanLaserSource LaserSourcesDL;
        [SerializeField]
        public ScubaTitanLaserSource LaserSourcesUL;

        private ScubaTitanLaserSource[] allLaserSources;
        private ScubaTitanLaserSource[] pinchLaserPairA;
        private ScubaTitanLaserSource[] pinchLaserPairB;

        /// <summary>
        /// Builds each array lazily from the serialized fields on first access. A field assigned
        /// later will not appear in these arrays.
        /// </summary>
        public ScubaTitanLaserSource[] AllLaserSources {
            get {
                if (allLaserSources == null || allLaserSources.Length == 0) {
                    allLaserSources = new ScubaTitanLaserSource[] { LaserSourcesUR, LaserSourcesDR, LaserSourcesDL, LaserSourcesUL };
                }
                return allLaserSources;
            }
        }

        public ScubaTitanLaserSource[] PinchLaserPairA {
            get {
                if (pinchLaserPairA == null || pinchLaserPairA.Length == 0) {
                    // Each pinch pair is a diagonal: UR with DL, and DR with UL. Between them,
                    // pairs A and B cover all four lasers exactly once.
                    pinchLaserPairA = new ScubaTitanLaserSource[] { LaserSourcesUR, LaserSourcesDL };
                }
                return pinchLaserPairA;
            }
        }

        public ScubaTitanLaserSource[] PinchLaserPairB {
            get {
                if (pinchLaserPairB == null || pinchLaserPairB.Length == 0) {
                    pinchLaserPairB = new ScubaTitanLaserSource[] { LaserSourcesDR, LaserSourcesUL };
                }
                return pinchLaserPairB;
            }
        }
    }

    /// <summary>
    ///  Let a laser pair know certain stuff, so it can rotate itself.
    ///  We require: each laser, the vector to the target, and the end result spread between the two (e.g. two lasers moving
    ///  equally should end up with a spread equal to the end result spread)
    /// Passing in a vector to the target means the lasers will test which direction they are facing (e.g. the vector follows)
    /// </summary>
    private void RotatePinchLaserPairTogether(ScubaTitanLaserSource laserA, ScubaTitanLaserSource laserB, TopDown2DVector vectorToTarget, float endingSpreadDegrees, float duration) {
        // Unsigned current gap between the two headings, in the range 0 to 180. Each laser then
        // turns toward the target by half the gap to close, for example a gap of 30 toward an
        // ending spread of 10 gives delta 10 per laser.
        float diffCurrentSpread = Mathf.Abs(Mathf.DeltaAngle(laserA.LaserFaceHeading, laserB.LaserFaceHeading));
        float delta = (diffCurrentSpread - endingSpreadDegrees) /2f; // split it between the two lasers.

        // establish the direction needed to apply
        float firstLaserDegreesDiff = MelbeTiaGames.Tools.Vector2Utilities.GetDegreesBetweenVectorsCCW(laserA.LaserFaceDirection, vectorToTarget.GameSpaceXY);
        float secondLaserDegreesDiff = MelbeTiaGames.Tools.Vector2Utilities.GetDegreesBetweenVectorsCCW(laserB.LaserFaceDirection, vectorToTarget.GameSpaceXY);

        // The sign of each laser's CCW angle to the target vector sets which way it turns, so
        // lasers on opposite sides of the vector turn in mirrored directions. A laser already
        // exactly on the vector gives a sign of 1, because Mathf.Sign(0) returns 1.
        float firstLaserScaledDelta = delta * Mathf.Sign(firstLaserDegreesDiff);
        float secondLaserScaledDelta  = delta * Mathf.Sign(secondLaserDegreesDiff);

        laserA.RotateLaser(firstLaserScaledDelta, duration);
        laserB.RotateLaser(secondLaserScaledDelta, duration);
    }
}
