/// <summary>
/// A component whose action an event can run with no argument.
/// </summary>
public interface INiladicAction
{
    void ExecuteAction();
}
