using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// An animation curve kept as an asset, so that several objects can share one.
/// </summary>
[CreateAssetMenu]
public class Curve : ScriptableObject
{
    [SerializeField]
    private AnimationCurve data = new AnimationCurve();

    /// <summary>
    /// Gets the curve.
    /// </summary>
    public AnimationCurve Data
    {
        get { return this.data; }
    }

    /// <summary>
    /// Gets the time of the curve's last key.
    /// </summary>
    public float Length
    {
        get { return this.data.GetLifetime(); }
    }

    /// <summary>
    /// Makes a curve asset through the given keys.
    /// </summary>
    public static Curve CreateCurve(params Keyframe[] keys)
    {
        Curve curve = ScriptableObject.CreateInstance<Curve>();
        curve.data = new AnimationCurve(keys);
        return curve;
    }
}
