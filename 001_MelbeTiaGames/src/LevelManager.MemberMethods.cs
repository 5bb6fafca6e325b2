public abstract partial class LevelManager
{
    /// <summary>
    /// The zone holding the level's rooms: a game level's own, otherwise the one on this object.
    /// </summary>
    public Zone Zone
    {
        get
        {
            var gameLevelManager = this as GameLevelManager;
            return gameLevelManager != null ? gameLevelManager.Zone : this.GetComponent<Zone>();
        }
    }

    /// <summary>
    /// The room the hero started in; null outside game levels.
    /// </summary>
    public Room StartingRoom
    {
        get
        {
            var gameLevelManager = this as GameLevelManager;
            return gameLevelManager != null ? gameLevelManager.StartingRoom : null;
        }
    }

    /// <summary>
    /// Moves <paramref name="user"/> into <paramref name="room"/> through
    /// <paramref name="doorToEnter"/>; the camera cuts to the room.
    /// </summary>
    public void EnterRoom(Room room, WorldObject user, DoorInteractable doorToEnter)
    {
        this.EnterRoom(room, user, doorToEnter, false);
    }

    /// <summary>
    /// A level that auto-creates its primary player gets the default one (first gamepad, keyboard
    /// and mouse) when there is none yet.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();

        if (this.autoCreatePrimaryPlayer && Player.Primary == null)
        {
            Player.CreateDefault();
        }
    }
}
