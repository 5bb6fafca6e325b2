using UnityEngine;

/// <summary>
/// Base Behaviour that provides a public variable assigned to a WeedingGroup to apply
/// to the Doodad.
/// </summary>
public class DoodadPruningGroupUser : RBMonoBehaviour
{
    [SerializeField]
    private DoodadPruningGroup weedingGroup;

    /// <summary>
    /// Never returns null. An unassigned field falls back to the shared Empty group, which keeps
    /// everything.
    /// </summary>
    public DoodadPruningGroup WeedingGroup
    {
        get
        {
            // Guard against null weeding groups so that we always get something valid.
            if (this.weedingGroup == null)
            {
                return DoodadPruningGroup.Empty;
            }

            return this.weedingGroup;
        }
    }
}
