/// <summary>
/// Declares the protected Animations enum that derived components use when querying animation
/// templates.
/// </summary>
public class ZAnimTemplateUser_Parent : RBMonoBehaviour
{
    protected enum Animations
    {
        Spawn = 0,
        Idle = 1,
        Die = 2
    }
}
