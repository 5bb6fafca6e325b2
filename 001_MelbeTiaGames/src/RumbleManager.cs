using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// Starts rumbles in the world; players' <see cref="RumbleListener"/>s feel them.
/// </summary>
public class RumbleManager : Singleton<RumbleManager>
{
    /// <summary>
    /// Starts <paramref name="info"/> at <paramref name="position"/>. Destroying the returned
    /// source's object stops it early.
    /// </summary>
    public RumbleSource StartRumble(Vector3 position, RumbleInfo info)
    {
        var container = new GameObject("Rumble " + info.name);
        container.transform.position = position;
        var source = container.AddComponent<RumbleSource>();
        source.Info = info;
        return source;
    }
}
