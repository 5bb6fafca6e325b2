using System;
using UnityEngine;

/// <summary>
/// Acts as a container for platform specific versions of a GameStringInfo
/// </summary>
[Serializable]
public class PlatformSpecificGameStringInfo
{
    [SerializeField]
    private GameStringInfo defaultString;

    [SerializeField]
    private GameStringInfo ps4String;

    public GameStringInfo PlatformString
    {
        get
        {
            // The default string is always returned; ps4String is never read here.
            return this.defaultString;
		}
    }
}
