using Rewired;

/// <summary>
/// The signed-in user playing as the primary player: their name, settings profile and
/// achievements, through the platform's user service.
/// </summary>
public class User
{
    private const string ProfileFileName = "UserProfile.json";

    /// <summary>
    /// Signs in the user of <paramref name="joystick"/> (or of the keyboard and mouse) and reads
    /// their stored profile.
    /// </summary>
    public User(Joystick joystick, bool useMouseAndKeyboard)
    {
        this.Name = PlatformUserService.UserName;
        this.Profile = new UserProfile(PlatformUserService.ReadFile(User.ProfileFileName));
        this.Achievements = new UserAchievements();
    }

    /// <summary>
    /// The user's name on the platform.
    /// </summary>
    public string Name { get; private set; }

    /// <summary>
    /// The user's settings.
    /// </summary>
    public UserProfile Profile { get; private set; }

    /// <summary>
    /// The user's achievements and stats.
    /// </summary>
    public UserAchievements Achievements { get; private set; }

    /// <summary>
    /// Makes sure a user is signed in for the controller about to be used; false when sign-in was
    /// cancelled.
    /// </summary>
    public static bool EnsureValidLogin(Joystick joystick, bool useMouseAndKeyboard)
    {
        return PlatformUserService.SignIn();
    }

    /// <summary>
    /// Writes the profile to the platform's storage.
    /// </summary>
    public void SaveProfileToStorage()
    {
        PlatformUserService.WriteFile(User.ProfileFileName, this.Profile.ToJson());
    }
}
