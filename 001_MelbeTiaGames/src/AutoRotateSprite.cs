using UnityEngine;

/// <summary>
/// Spins its object around the view axis at a steady rate.
/// </summary>
public class AutoRotateSprite : MonoBehaviour
{
    [SerializeField]
    [Tooltip("Rate of the spin; positive is counter-clockwise.")]
    private float radiansPerSecond;

    public float RadiansPerSecond
    {
        get { return this.radiansPerSecond; }
        set { this.radiansPerSecond = value; }
    }

    private void Update()
    {
        this.transform.Rotate(0f, 0f, this.radiansPerSecond * Mathf.Rad2Deg * Time.deltaTime);
    }
}
