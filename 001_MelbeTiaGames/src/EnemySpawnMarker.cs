/// <summary>
/// This script finds the first spawned character it can,
/// and returns it. Useful for looking up objects spawned by 
/// EnemySpawn during Plays.
/// </summary>
using MelbeTiaGames.Tools;
using UnityEngine;

public class EnemySpawnMarker : RBMonoBehaviour
{
    /// <summary>
    /// Assumes the marker's first child is the spawned object. GetChild throws if there is none.
    /// </summary>
    public WorldObject SpawnedCharacter
    {
        get { return this.transform.GetChild(0).gameObject.GetRootWorldObject(); }
    }
}
