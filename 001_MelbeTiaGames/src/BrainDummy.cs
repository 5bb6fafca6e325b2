/// <summary>
/// Brain whose reset of desired variables leaves the object's wants untouched.
/// </summary>
public class BrainDummy : Brain
{
    protected override void ResetDesiredVars()
    {
    }
}
