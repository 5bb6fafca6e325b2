/// <summary>
/// ReticleFX is the outline of where you're targeting
/// </summary>
public abstract class ReticleFX : RBMonoBehaviour
{
    /// <summary>
    /// The hide pair differs: Hide may animate, HideInstantly must take effect at once.
    /// </summary>
    public abstract void Show();
    public abstract void SetChargePercentage(float chargePercent);
    public abstract void Hide();
    public abstract void HideInstantly();
}
