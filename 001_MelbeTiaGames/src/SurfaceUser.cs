using MelbeTiaGames.Tools;
using System;
using UnityEngine;

/// <summary>
/// Class for any object that's meant to interact with Surfaces. 
/// Add this component to have it interact with Surfaces, then
/// add a SurfaceListener component to any renderers used by this object,
/// and the listeners will automatically handle the Material settings
/// of the renderers.
/// </summary>
[DisallowMultipleComponent]
public class SurfaceUser : RBMonoBehaviour
{
    [Serializable]
    public class SurfaceOverrideData
    {
        [SerializeField]
        [MelbeTiaGames.Tools.BackingFieldTooltip]
        private bool ignoreSurface = false;

        public bool IgnoreSurface
        {
            get { return this.ignoreSurface; }
        }
    }

    [Serializable]
    private class EnumKeyedListSurfaceOverrideData : EnumKeyedList<SurfaceOverrideData>
    {
    }

    [SerializeField, EnumKey(typeof(SurfaceID)), Tooltip("Override data for how this SurfaceUser interacts with Surfaces.")]
    private EnumKeyedListSurfaceOverrideData surfaceOverrideData;

    /// <summary>
    /// Lookup is by SurfaceID through the enum-keyed list, one entry per surface.
    /// </summary>
    public SurfaceOverrideData GetSurfaceOverrideData(SurfaceID surfaceID)
    {
        return this.surfaceOverrideData[surfaceID];
    }
}
