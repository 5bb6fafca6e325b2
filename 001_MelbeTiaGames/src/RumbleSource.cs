using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A rumble playing at this object's position. It ends when its time is up or when its object is
/// destroyed.
/// </summary>
public class RumbleSource : RBMonoBehaviour
{
    [SerializeField]
    private RumbleInfo info;

    private float elapsedTime;

    /// <summary>
    /// The rumble playing.
    /// </summary>
    public RumbleInfo Info
    {
        get { return this.info; }
        set { this.info = value; }
    }

    /// <summary>
    /// The sources playing now.
    /// </summary>
    internal static List<RumbleSource> Playing { get; } = new List<RumbleSource>();

    protected override void OnEnable()
    {
        base.OnEnable();
        RumbleSource.Playing.Add(this);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        RumbleSource.Playing.Remove(this);
    }

    private void Update()
    {
        this.elapsedTime += Time.deltaTime;
        if (this.info != null && this.info.Duration > 0f && this.elapsedTime >= this.info.Duration)
        {
            Destroy(this.gameObject);
        }
    }
}
