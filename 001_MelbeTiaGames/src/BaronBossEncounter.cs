/*
 * Holds the Baron boss fight's scene setup (teleport area and path, attack points, laser lanes,
 * lightning and bullet-hell objects) and exposes it through read-only properties. It extends
 * BossEncounter by choosing which intro cinematic plays and, once play begins, widening the camera
 * bounds to cover every room in the zone.
 */
using UnityEngine;
using PathCreation;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;


public class BaronBossEncounter : BossEncounter
{
    protected class BaronBossEncounterStateMachine : BossEncounterStateMachine
    {
        protected new class InProgress : BossEncounterStateMachine.InProgress
        {}
    }

    [Header("Baron Boss Encounter")]

    [SerializeField, Tooltip("")]
    private Rect teleportArea;

    [SerializeField, Tooltip("")]
    private PathCreator teleportPath;

    [SerializeField, Tooltip("")]
    private BaronAttackPoint bulletHellPoint;

    [SerializeField, Tooltip("")]
    private GameObject bulletHellWarning;

    [SerializeField, Tooltip("")]
    private BaronAttackPoint[] attackPoints;

    [SerializeField, Tooltip("")]
    private GameObject[] laserLanesVertical;

    [SerializeField, Tooltip("")]
    private GameObject[] laserLanesHorizontal;

    [SerializeField, Tooltip("")]
    private GameObject lightningBoltInsta;

    [SerializeField, Tooltip("")]
    private GameObject[] lightningBoltRain;


    /// <summary>
    /// Rect is a struct, so shifting the local copy leaves the serialized field untouched; e.g. a
    /// field at (-2,-1) with the object at (10,5) yields a world-space area starting at (8,4).
    /// </summary>
    public Rect TeleportationArea
    {
        get
        {
            Rect area = this.teleportArea;
            area.position += (Vector2)this.gameObject.transform.position;
            return area;
        }
    }

    public PathCreator TeleportPath
    {
        get
        {
            return this.teleportPath;
        }
    }

    public BaronAttackPoint BulletHellPoint
    {
        get
        {
            return this.bulletHellPoint;
        }
    }

    public BaronAttackPoint[] AttackPoints
    {
        get
        {
            return this.attackPoints;
        }
    }

    public GameObject[] LaserLanesVertical
    {
        get
        {
            return this.laserLanesVertical;
        }
    }

    public GameObject[] LaserLanesHorizontal
    {
        get
        {
            return this.laserLanesHorizontal;
        }
    }

    public GameObject LightningBoltInsta
    {
        get
        {
            return this.lightningBoltInsta;
        }
    }

    public GameObject[] LightningBoltRain
    {
        get
        {
            return this.lightningBoltRain;
        }
    }

    public GameObject BulletHellWarning
    {
        get
        {
            return this.bulletHellWarning;
        }
    }


    /// <summary>
    /// Linear scan comparing squared distances, which avoids square roots and keeps the same order
    /// as true distance. The strict less-than keeps the earlier point on ties, and an empty array
    /// returns null.
    /// </summary>
    public BaronAttackPoint GetClosestAttackPoint(TopDown2DVector position)
    {
        // An anonymous type pairs the best point with its distance; starting at float.MaxValue
        // lets the first point always win the first comparison.
        var closest = new { Point = (BaronAttackPoint)null, SqrDistance = float.MaxValue };
        for (int i = 0; i < this.AttackPoints.Length; i++)
        {
            BaronAttackPoint point = this.AttackPoints[i];
            float sqrDistance = (point.Position - position).SqrMagnitude;

            if (sqrDistance < closest.SqrDistance)
            {
                closest = new { Point = point, SqrDistance = sqrDistance };
            }
        }

        return closest.Point;
    }


    protected override void Initialize()
    {
        base.Initialize();
    }

    protected override void LateInitialize()
    {
        base.LateInitialize();
    }

    /// <summary>
    /// Without a quick intro cinematic this falls back to the normal boss intro, so
    /// CinematicOnBegin is set on both paths.
    /// </summary>
    protected override void SetupRoomForQuickIntroCinematic()
    {
        base.SetupRoomForQuickIntroCinematic();

        if (this.QuickIntroCinematic != null)
        {
            this.CinematicOnBegin = this.QuickIntroCinematic;
        }
        else
        {
            this.SetupRoomForNormalIntroCinematic();
        }
	}

    protected override void SetupRoomForNormalIntroCinematic()
    {
        this.CinematicOnBegin = this.BossIntroCinematic;
    }

    protected override void OnPlayingEnter()
    {
        base.OnPlayingEnter();

        // Update Camera to Mounts Zone, which will have two rooms together.
        var levelManager = (GameLevelManager)LevelManager.Instance;
        // Bounds are rebuilt from all rooms in the zone before the camera is placed in the current
        // room.
        CameraManager.Instance.RefreshRoomBoundaries(levelManager.Zone.AllRooms);
        CameraManager.Instance.SetCameraToRoom(levelManager.CurrentRoom, false);
    }
}
