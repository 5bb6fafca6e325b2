using System.Collections.Generic;
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// FXLibrary is an asset that holds a list of loaded FX.
/// </summary>
public class FXLibrary : ScriptableObject
{
    /// <summary>
    /// Has only a private setter; this class never assigns it.
    /// </summary>
    public List<FX> LoadedFX
    {
        get;
        private set;
    }
}
