using UnityEngine;
using System;
using MelbeTiaGames.Tools;

/// <summary>
/// An AttackWindow is a set of data meant to identify when/where something should happen.
/// </summary>
[System.Serializable]
public class AttackWindow : ISerializationCallbackReceiver
{
    // We use this as the invalid time because it's negative (starting times should be positive)
    private const float InvalidTime = -1f;

    /// <summary>
    /// Values are in the same units as whatever drives the attack. A window left unedited keeps
    /// both ends at InvalidTime.
    /// </summary>
    [SerializeField, Tooltip("The starting time for the window")]
    private float startTime;

    [SerializeField, Tooltip("The ending time for the window")]
    private float endTime;
        
    [SerializeField, HideInInspector]
    private bool hasSerialized;

    /// <summary>
    /// Only the serializer can construct this type. It starts both ends at InvalidTime.
    /// </summary>
    private AttackWindow()
    {
        this.SetInitialValues();
    }

    public float StartTime
    {
        get { return this.startTime; }
    }

    public float EndTime
    {
        get { return this.endTime; }
    }

    void ISerializationCallbackReceiver.OnBeforeSerialize()
    {
        // Only the first serialization resets the times to InvalidTime. After that the flag is
        // saved, so values edited in the inspector survive later saves.
        if (!this.hasSerialized)
        {
            this.SetInitialValues();
            this.hasSerialized = true;
        }
    }

    void ISerializationCallbackReceiver.OnAfterDeserialize()
    {
    }

    private void SetInitialValues()
    {
        this.startTime = InvalidTime;
        this.endTime = InvalidTime;
    }

    /// <summary>
    /// Enum-keyed list of AttackWindows.
    /// </summary>
    [System.Serializable]
    public class EnumKeyedListAttackWindow : EnumKeyedList<AttackWindow>
    {
    }
}
