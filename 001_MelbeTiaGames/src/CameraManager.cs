/*
 * Controls the game camera on top of ProCamera2D. It handles target following through a marker
 * transform, cinematic mode, per-room camera bounds, a fixed pixel-perfect viewport, lightness
 * shown through a lightmap camera, weather-effect toggling and bloom effects tweened with DOTween.
 * Initialize creates the marker and finds the post-processing behaviour on the main camera.
 * LateInitialize sets full lightness, parents the marker and sizes the viewport, and LateUpdate
 * keeps the marker on the follow target. Room bounds are built from groups of linked rooms and
 * looked up through a local index list, so SetCameraToRoom only finds rooms after
 * RefreshRoomBoundaries. Both bloom effects keep the replaced profile in the same field, which
 * their cleanup restores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Com.LuisPedroFonseca.ProCamera2D;
using DG.Tweening;
using UnityEngine.PostProcessing;
using MelbeTiaGames.Tools;

/// <summary>
/// Handles modifications to the Camera for game-displaying via PixelPerfectCamera. Used when
/// normal game play is occuring and everything needs to be drawn in order to not step on any
/// other cameras.
/// </summary>
public class CameraManager : MelbeTiaGames.Tools.Singleton<CameraManager>
{
    /// <summary>
	/// Max lightness level (0 is darkest, 1 is brightest)
	/// </summary>
	public const float MaxLightness = 1;
    
    // Helper class to expose which WeatherEffect component belongs to which WeatherID
    [System.Serializable]
    private class WeatherIDToComponent
    {
        [SerializeField]
        private WeatherID weatherID;
        [SerializeField]
        private WeatherEffect weatherEffect;

        public WeatherID WeatherID { get { return this.weatherID; } }
        public WeatherEffect WeatherEffect { get { return this.weatherEffect; } }
    }

   /// <summary>
   /// Reference to the Lightmap camera, which will render the lightmap to the background color
   /// </summary>
    [SerializeField]
    [NotNull(IgnorePrefab = true)]
    private Camera lightmapCamera = null;

    /// <summary>
    /// Reference to the black box that will overlay the entire screen when lightness is 0
    /// </summary>
    [SerializeField]
    [NotNull(IgnorePrefab = true)]
    private GameObject darknessOverlay = null;

    /// <summary>
    /// EnableWeatherEffect activates only the entries whose ID matches; GetCurrentWeatherEffect
    /// returns the first entry whose object is active.
    /// </summary>
    [SerializeField]
    [Tooltip("Reference to the components that manage the various weather effects.")]
    private List<WeatherIDToComponent> weatherComponents = null;

    /// <summary>
    /// Transform whose position the marker copies every LateUpdate; while null, the marker stays
    /// where it was last placed.
    /// </summary>
    private Transform followTarget;

    /// <summary>
    /// The camera follows this marker instead of the follow target itself, so switching follow
    /// targets only moves the marker and never changes ProCamera2D's target list.
    /// </summary>
    private Transform targetMarker;
    private Transform currentCinematicTarget;

    /// <summary>
    /// Kept within 0 to MaxLightness by the Lightness setter.
    /// </summary>
    private float lightness = 0f;
    private PostProcessingBehaviour postProcess;

    /// <summary>
    /// Profile that was in place before a bloom effect started; StopVaultFade or the flash cleanup
    /// put it back and then null it.
    /// </summary>
    private PostProcessingProfile originalPostProcessProfile = null;
    /// <summary>
    /// Instantiated copy that the bloom tweens modify, so the original profile asset stays
    /// unchanged; it is also the DOTween id for the vault fade tweens.
    /// </summary>
    private PostProcessingProfile runtimePostProcessProfile = null;

    private TweenCallback gameOverFinishedCallback = null;

    // Due to ProCamera2D bug (see GitHub issue) the ProCamera2D index is unreliable, so we
    // track the index we got back from creating them so we can actually reference them later.
    private class RoomToProCameraRoomIndex
    {
        /// <summary>
        /// ProCameraIndex is the slot in ProCamera2DRooms.Rooms right after the room was added;
        /// linked game rooms share one slot.
        /// </summary>
        public RoomToProCameraRoomIndex(Room room, int index)
        {
            this.Room = room;
            this.ProCameraIndex = index;
        }

        public Room Room { get; private set; }

        public int ProCameraIndex { get; private set; }
    }

    /// <summary>
    /// Read through RoomsWithCameraBounds, which creates the list on first use.
    /// </summary>
    private List<RoomToProCameraRoomIndex> roomsWithCameraBounds = null;

    public Camera Camera
    {
        // Camera.main is the first enabled camera tagged MainCamera, and is null when there is
        // none.
        get { return Camera.main; }
    }

    public float Lightness
    {
        get
        {
            return this.lightness;
        }
        set
        {
            // For example 1.4 is clamped to 1 and -0.2 to 0; a lightness of 0.5 gives the lightmap
            // camera a mid-grey, fully opaque background.
            this.lightness = Mathf.Clamp(value, 0, MaxLightness);
            this.lightmapCamera.backgroundColor = new Color(this.lightness, this.lightness, this.lightness, 1);
        }
    }

    public Rect ScreenRect
    {
        get
        {
            Vector2 screenSize = Com.LuisPedroFonseca.ProCamera2D.ProCamera2D.Instance.ScreenSizeInWorldCoordinates;
            // The rect is centred on the camera: with the camera at (10, 5) and a screen of 16x9
            // world units, the origin is (2, 0.5) and the size is (16, 9).
            Rect screenRect = new Rect(Com.LuisPedroFonseca.ProCamera2D.ProCamera2D.Instance.transform.position - (Vector3)(screenSize * 0.5f), screenSize);
            return screenRect;
        }
    }

    private List<RoomToProCameraRoomIndex> RoomsWithCameraBounds
    {
        get
        {
            if (this.roomsWithCameraBounds == null)
            {
                this.roomsWithCameraBounds = new List<RoomToProCameraRoomIndex>();
            }
            return this.roomsWithCameraBounds;
        }
    }

    public bool IsInCinematicMode { get; private set; }

    public void EnableWeatherEffect(WeatherID weatherID)
    {
        // Every entry is set either active or inactive, so at most the matching entries remain on;
        // Initialize passes WeatherID.None to turn off every entry not mapped to None.
        foreach (WeatherIDToComponent component in this.weatherComponents) {
            bool setEnabled = component.WeatherID == weatherID;
            component.WeatherEffect.gameObject.SetActive(setEnabled);
        }
    }

    public WeatherEffect GetCurrentWeatherEffect()
    {
        foreach (WeatherIDToComponent component in this.weatherComponents)
        {
            // activeSelf checks the object's own flag only, not whether its parents are active;
            // null is returned if no entry is on.
            bool foundAnAssignedWeatherEffect = component.WeatherEffect.gameObject.activeSelf;
            if (foundAnAssignedWeatherEffect)
            {
                return component.WeatherEffect;
            }
        }
        return null;
    }

    public void SetResolution(Resolution resolution, bool fullscreen)
    {
        Screen.SetResolution(resolution.width, resolution.height, fullscreen);
        
        Debug.Log("Screen resolution changed to " + resolution.width + "x" + resolution.height);

        
        // The viewport is reapplied after every resolution change.
        this.ResizeCameraForCurrentResolution();
    }

    // Resize camera to largest size that can scale pixel-perfect to screen
    public void ResizeCameraForCurrentResolution()
    {
        ProCamera2DPixelPerfect ppc = ProCamera2D.Instance.GetComponent<ProCamera2DPixelPerfect>();
        // The target viewport is always 480x270 at zoom 1, whatever the resolution; the
        // pixel-perfect component fits it to the screen.
        ppc.TargetViewportSizeInPixels = new Vector2(480f, 270f);
        ppc.Zoom = 1;
    }

    public void SetMotionBlurEnabled(bool enabled)
    {
        // This edits whichever profile is assigned at the moment, which is the runtime copy while
        // a bloom effect is running.
        postProcess.profile.motionBlur.enabled = enabled;
    }

    public void SetFollowTarget(Transform target, bool snapCamera)
    {
        this.followTarget = target;

        // The marker jumps to the new target at once, so the camera doesn't drift from the old
        // position until the next LateUpdate; a null target throws here.
        this.targetMarker.position = this.followTarget.position;
        this.AddTargetMarkerToCameraTargets();

        if (snapCamera)
        {
            // Snapping also resets forward focus, so an old look-ahead offset doesn't pull the
            // camera away from the position it just jumped to.
            ProCamera2D.Instance.MoveCameraInstantlyToPosition(this.targetMarker.position);
            ProCamera2DForwardFocus forwardFocus = ProCamera2D.Instance.GetComponent<ProCamera2DForwardFocus>();
            if (forwardFocus != null)
            {
                forwardFocus.OnReset();
            }
        }
    }

    public void AddFollowTarget(Transform target, float transitionTime, float horizontalWeight = 1.0f, float verticalWeight = 1.0f)
    {
        // Extra targets sit in ProCamera2D's list next to the marker, and the camera blends
        // between them using the weights.
        ProCamera2D.Instance.AddCameraTarget(target, horizontalWeight, verticalWeight, transitionTime);
    }

    public void RemoveFollowTarget(Transform target, float transitionTime)
    {
        ProCamera2D.Instance.RemoveCameraTarget(target, transitionTime);
    }

    public void RemoveAllFollowTargets()
    {
        // This removes the marker as well; the next SetFollowTarget adds it back, because
        // AddTargetMarkerToCameraTargets checks whether it is registered.
        ProCamera2D.Instance.RemoveAllCameraTargets();
    }

    public void StartVaultFadeToWhite(float duration, float desiredBloomIntensity = 200)
    {
        originalPostProcessProfile = postProcess.profile;
        // Tweening a copy leaves the shared profile asset untouched; StopVaultFade swaps the
        // original back in.
        runtimePostProcessProfile = Instantiate(postProcess.profile);
        postProcess.profile = runtimePostProcessProfile;

        var bloomSettings = postProcess.profile.bloom.settings;
        var baseSettings = originalPostProcessProfile.bloom.settings;

        bloomSettings.bloom = baseSettings.bloom;
        bloomSettings.bloom.radius = baseSettings.bloom.radius;

        postProcess.profile.bloom.enabled = true;
        // Bloom settings are read, changed and written back as a whole; every tween setter below
        // follows the same read-modify-write pattern.
        postProcess.profile.bloom.settings = bloomSettings;

        // Intensity rises to desiredBloomIntensity while threshold falls to 0 and radius grows to
        // 7, all over duration with the same ease. The shared id lets StopVaultFade kill all three
        // together, and they run until it is called.
        DOTween.To(() => bloomSettings.bloom.intensity, d =>
            {
                var s = postProcess.profile.bloom.settings;
                s.bloom.intensity = d;
                postProcess.profile.bloom.settings = s;
            }, desiredBloomIntensity,
            duration).SetEase(Ease.InCubic).SetId(runtimePostProcessProfile);

        DOTween.To(() => bloomSettings.bloom.threshold, d =>
           {
               var s = postProcess.profile.bloom.settings;
               s.bloom.threshold = d;
               postProcess.profile.bloom.settings = s;
           }, 0,
           duration).SetEase(Ease.InCubic).SetId(runtimePostProcessProfile);

        DOTween.To(() => bloomSettings.bloom.radius, d =>
           {
               var s = postProcess.profile.bloom.settings;
               s.bloom.radius = d;
               postProcess.profile.bloom.settings = s;
           }, 7f,
           duration).SetEase(Ease.InCubic).SetId(runtimePostProcessProfile);
    }

    public void StopVaultFade()
    {
        // The tweens from StartVaultFadeToWhite are killed, then the original profile is restored.
        DOTween.Kill(runtimePostProcessProfile);
        postProcess.profile = originalPostProcessProfile;
        originalPostProcessProfile = null;
        runtimePostProcessProfile = null;
    }

    public void PerformGenericWhiteBloomFlash(float inDuration, float opaqueDuration, float outDuration, TweenCallback onFinishedCallback)
    {
        originalPostProcessProfile = postProcess.profile;
        runtimePostProcessProfile = Instantiate(postProcess.profile);
        postProcess.profile = runtimePostProcessProfile;

        var bloomSettings = postProcess.profile.bloom.settings;

        // Fixed starting values, so each flash begins the same way whatever state the profile was
        // in.
        bloomSettings.bloom.intensity = 0;
        bloomSettings.bloom.threshold = 1.2f;
        bloomSettings.bloom.softKnee = 0.5f;
        bloomSettings.bloom.radius = 4;

        postProcess.profile.bloom.enabled = true;
        postProcess.profile.bloom.settings = bloomSettings;

        // In phase over inDuration: intensity 0 to 200 and threshold 1.2 to 0 ease in cubically,
        // while radius 4 to 7 is linear.
        DOTween.To(() => bloomSettings.bloom.intensity, v =>
        {
            var s = postProcess.profile.bloom.settings;
            s.bloom.intensity = v;
            postProcess.profile.bloom.settings = s;
        }, 200,
            inDuration).SetEase(Ease.InCubic);

        DOTween.To(() => bloomSettings.bloom.threshold, v =>
        {
            var s = postProcess.profile.bloom.settings;
            s.bloom.threshold = v;
            postProcess.profile.bloom.settings = s;
        }, 0,
            inDuration).SetEase(Ease.InCubic);

        var t = DOTween.To(() => bloomSettings.bloom.radius, v =>
        {
            var s = postProcess.profile.bloom.settings;
            s.bloom.radius = v;
            postProcess.profile.bloom.settings = s;
        }, 7,
            inDuration).SetEase(Ease.Linear);

        // All three in tweens share inDuration, so the radius tween's completion alone starts the
        // out phase.
        t.onComplete += () =>
        {
            // Bring it down!
            bloomSettings = postProcess.profile.bloom.settings;
            // Each out tween waits opaqueDuration and then returns to the start values over
            // outDuration; with 0.5, 1 and 0.5 the whole flash takes 2 seconds.
            DOTween.To(() => bloomSettings.bloom.intensity, v =>
            {
                var s = postProcess.profile.bloom.settings;
                s.bloom.intensity = v;
                postProcess.profile.bloom.settings = s;
            }, 0,
                outDuration).SetEase(Ease.InCubic).SetDelay(opaqueDuration);

            DOTween.To(() => bloomSettings.bloom.threshold, v =>
            {
                var s = postProcess.profile.bloom.settings;
                s.bloom.threshold = v;
                postProcess.profile.bloom.settings = s;
            }, 1.2f,
                outDuration).SetEase(Ease.InCubic).SetDelay(opaqueDuration);

            var r2 = DOTween.To(() => bloomSettings.bloom.radius, v =>
            {
                var s = postProcess.profile.bloom.settings;
                s.bloom.radius = v;
                postProcess.profile.bloom.settings = s;
            }, 4,
                outDuration).SetEase(Ease.Linear).SetDelay(opaqueDuration);
            // Cleanup is registered first, so onFinishedCallback runs with the original profile
            // already restored.
            r2.onComplete += CleanUpGenericWhiteBloomFlash;
            r2.onComplete += onFinishedCallback;
        };
    }

    /// <summary>
    /// Unlike StopVaultFade this kills no tweens, because it only runs once the last out tween has
    /// finished.
    /// </summary>
    private void CleanUpGenericWhiteBloomFlash()
    {
        postProcess.profile = originalPostProcessProfile;
        originalPostProcessProfile = null;
        runtimePostProcessProfile = null;
    }

    public void StartCinematicCamera(Transform defaultCameraTarget, float defaultDuration, float easeInDuration = 1.0f, bool useLetterbox = true)
    {
        try
        {
            this.IsInCinematicMode = true;
            ProCamera2DCinematics cinematics = ProCamera2D.Instance.GetComponent<ProCamera2DCinematics>();

            cinematics.UseLetterbox = useLetterbox;
            // The target is eased to over easeInDuration and held for defaultDuration once Play
            // starts.
            cinematics.AddCinematicTarget(defaultCameraTarget, easeInDuration, defaultDuration);
            this.currentCinematicTarget = defaultCameraTarget;
            cinematics.Play();
        }
        catch (UnityException)
        {
            // Unity couldn't find a camera...
        }
    }

    public void StopCinematicCamera()
    {
        try
        {
            ProCamera2DCinematics cinematics = ProCamera2D.Instance.GetComponent<ProCamera2DCinematics>();
            // Clearing the targets before stopping means the next StartCinematicCamera starts with
            // only its own target.
            cinematics.CinematicTargets.Clear();
            cinematics.Stop();
            this.IsInCinematicMode = false;
        }
        catch (UnityException)
        {
            // Unity couldn't find a camera...
        }
    }

    public void ClearAllRoomBoundaries()
    {
        // Without a ProCamera2D instance there are no camera rooms, and the local index list is
        // left as it was.
        if (!Com.LuisPedroFonseca.ProCamera2D.ProCamera2D.Exists)
        {
            // No camera, no cameraBounds
            return;
        }

        ProCamera2DRooms proCameraRooms = Com.LuisPedroFonseca.ProCamera2D.ProCamera2D.Instance.GetExpectedComponent<ProCamera2DRooms>();
        // The camera leaves its current room before the rooms are removed, and then the library
        // list and the local index list are both cleared so they stay in step.
        proCameraRooms.ExitRoom();
        proCameraRooms.Rooms.Clear();

        this.RoomsWithCameraBounds.Clear();
    }

    public void RefreshRoomBoundaries(IList<Room> rooms)
    {
        this.ClearAllRoomBoundaries();
        this.CreateCameraRoomsForZoneRooms(rooms);
        // Once the bounds are rebuilt, the camera is recentred on its current targets.
        Com.LuisPedroFonseca.ProCamera2D.ProCamera2D.Instance.CenterOnTargets();
    }

    public void SetRoomTransitionDuration(float duration)
    {
        ProCamera2DRooms rooms = Com.LuisPedroFonseca.ProCamera2D.ProCamera2D.Instance.GetComponent<ProCamera2DRooms>();
        foreach (Com.LuisPedroFonseca.ProCamera2D.Room room in rooms.Rooms)
        {
            // This affects every camera room; AddProCameraRoomForRooms creates them with a
            // duration of 0.
            room.TransitionDuration = duration;
        }
    }

    public void SnapToTarget()
    {
        if (this.followTarget != null)
        {
            Com.LuisPedroFonseca.ProCamera2D.ProCamera2D.Instance.MoveCameraInstantlyToPosition(this.followTarget.position);
        }
    }

    public void SetCameraToRoom(Room roomToEnter, bool useTransition)
    {
        // A room that is not in the list is ignored without error.
        for (int i = 0; i < this.RoomsWithCameraBounds.Count; ++i)
        {
            if (roomToEnter == this.RoomsWithCameraBounds[i].Room)
            {
                ProCamera2DRooms proCameraRooms = Com.LuisPedroFonseca.ProCamera2D.ProCamera2D.Instance.GetExpectedComponent<ProCamera2DRooms>();
                int roomIndex = this.RoomsWithCameraBounds[i].ProCameraIndex;
                proCameraRooms.EnterRoom(roomIndex, useTransition, false);
            }
        }
    }

    public void SetLightnessEnabled(bool enabled)
    {
        // The lightmap camera and the darkness overlay are always switched together.
        this.lightmapCamera.enabled = enabled;
        this.darknessOverlay.SetActive(enabled);
    }
    
    protected override void Initialize()
    {
        base.Initialize();

        // The marker starts with no parent; LateInitialize puts it under this manager.
        Transform targetMarker = new GameObject("CameraTargetMarker").transform;
        this.targetMarker = targetMarker;
        this.postProcess = Camera.gameObject.GetExpectedComponent<PostProcessingBehaviour>();

        this.EnableWeatherEffect(WeatherID.None);
    }

    protected override void LateInitialize()
    {
        base.LateInitialize();

        // Using the property instead of the field also sets the lightmap background to white.
        this.Lightness = 1.0f;
        this.targetMarker.SetParent(this.transform);

        this.ResizeCameraForCurrentResolution();
    }
    
    protected void LateUpdate()
    {
        // LateUpdate runs after all Update calls, so the marker uses the target's position for
        // this frame.
        if (this.followTarget != null)
        {
            this.targetMarker.position = this.followTarget.position;
        }
    }

    private void CreateCameraRoomsForZoneRooms(IList<Room> rooms)
    {
        this.RoomsWithCameraBounds.Clear();

        if (rooms == null || rooms.Count == 0)
        {
            // Nothing to do.
            return;
        }

        // If our Zone doesn't have walls between two Rooms, we need the camera to bind to a single
        // room that encompasses those linked rooms. This gathers all of the cameraBounds for
        // connected rooms for each room in the Zone
        List<List<Room>> fullyConnectedRooms = new List<List<Room>>();
        // Grouping works like this: take the first unchecked room, get its fully linked set, and
        // remove that set from the unchecked rooms. For A and B joined without a wall plus a
        // separate C, the groups are {A, B} and {C}. The loop only advances if the returned set
        // includes that first room.
        List<Room> roomsToCheck = rooms.ToList();
        while (roomsToCheck.Count > 0)
        {
            List<Room> connectedRooms = roomsToCheck[0].GetFullyLinkedRooms();

            foreach (Room connectedRoom in connectedRooms)
            {
                roomsToCheck.Remove(connectedRoom);
            }

            fullyConnectedRooms.Add(connectedRooms);
        }

        foreach (List<Room> connectedRooms in fullyConnectedRooms)
        {
            this.AddProCameraRoomForRooms(connectedRooms);
        }
    }

    private void AddProCameraRoomForRooms(List<Room> rooms)
    {
        Rect bounds = new Rect();
        // Inverted extremes make the first room's bounds replace them. For rooms (0,0)-(10,8) and
        // (10,0)-(20,8) the union is (0,0)-(20,8), which is 20 wide, 8 high, centred at (10, 4).
        bounds.xMin = float.MaxValue;
        bounds.yMin = float.MaxValue;
        bounds.xMax = float.MinValue;
        bounds.yMax = float.MinValue;

        foreach (Room room in rooms)
        {
            bounds.xMin = Mathf.Min(room.CameraBounds.xMin, bounds.xMin);
            bounds.xMax = Mathf.Max(room.CameraBounds.xMax, bounds.xMax);

            bounds.yMin = Mathf.Min(room.CameraBounds.yMin, bounds.yMin);
            bounds.yMax = Mathf.Max(room.CameraBounds.yMax, bounds.yMax);
        }

        Com.LuisPedroFonseca.ProCamera2D.Room cameraRoom = new Com.LuisPedroFonseca.ProCamera2D.Room();
        cameraRoom.Dimensions.width = bounds.width;
        cameraRoom.Dimensions.height = bounds.height;
        // The camera room's x and y are given as the centre of the union bounds, not as its
        // corner.
        cameraRoom.Dimensions.x = bounds.center.x;
        cameraRoom.Dimensions.y = bounds.center.y;
        cameraRoom.Zoom = false;
        cameraRoom.ZoomScale = 1.0f;
        cameraRoom.TransitionDuration = 0; // Zones will transition themselves

        ProCamera2DRooms proCameraRooms = Com.LuisPedroFonseca.ProCamera2D.ProCamera2D.Instance.GetExpectedComponent<ProCamera2DRooms>();
        proCameraRooms.AddRoom(cameraRoom);

        foreach (Room room in rooms)
        {
            // The new room's slot is Count - 1 right after AddRoom, and every room in the group
            // maps to that same slot.
            RoomToProCameraRoomIndex cameraBoundsForRoom = new RoomToProCameraRoomIndex(room, proCameraRooms.Rooms.Count - 1);
            this.RoomsWithCameraBounds.Add(cameraBoundsForRoom);
        }
    }

    /// <summary>
	/// Adds target marker to camera targets.
	/// </summary>
	private void AddTargetMarkerToCameraTargets()
    {
        try
        {
            ProCamera2D.Instance.CenterTargetOnStart = true;
            // Checking first avoids registering the marker twice when SetFollowTarget is called
            // again.
            if (Com.LuisPedroFonseca.ProCamera2D.ProCamera2D.Instance.GetCameraTarget(this.targetMarker) == null)
            {
                Com.LuisPedroFonseca.ProCamera2D.ProCamera2D.Instance.AddCameraTarget(this.targetMarker, 1f, 1f, 0);
            }
        }
        catch (UnityException e)
        {
            string.Format("CamerHelper, [{0}] failed to add TargetMarker to Camera targets. No Camera exists. Exception: {1}", this.name, e.Message);
        }
    }
}
