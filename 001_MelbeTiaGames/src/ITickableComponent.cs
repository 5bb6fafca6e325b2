/// <summary>
/// A component that its WorldObject advances each update, with the WorldObject's own time scale.
/// </summary>
public interface ITickableComponent
{
    void Tick(float deltaTime);
}
