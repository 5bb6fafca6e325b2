/*
 * Answers queries over a gear's list of attributes: whether any attribute carries a given
 * mechanic, which stat types or functionalities the gear affects, and how its stat-affecting
 * attributes change a value. Each query scans the list in order and returns at the first match. An
 * empty list yields false, or the value unchanged.
 */
using System.Collections.Generic;
using UnityEngine;

public class Gear : InventionData
{
    [Header("Gear")]
    [SerializeField]
    [Tooltip("Flag the gear to never be shown in the inventory. This is used for Gear as Skills for GDC18.")]
    private bool hideInInventory;

    [SerializeField]
    [Tooltip("")]
    private List<GearAttribute> attributes;

    public bool HideInInventory
    {
        get
        {
            return this.hideInInventory;
        }
    }

    public bool HasMechanic(GearAttribute.GearMechanic mechanic)
    {
        foreach (GearAttribute attribute in this.attributes)
        {
            if (attribute.Mechanic == mechanic)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// cumulativeValue is threaded through every AffectStat attribute in list order, so each one
    /// sees the previous result, while initialValue is handed unchanged to all of them; attributes
    /// with other mechanics are skipped.
    /// </summary>
    public float ApplyAttributesToStatValue(StatDescriptor statDescriptor, float cumulativeValue, float initialValue)
    {
        foreach (GearAttribute attribute in this.attributes)
        {
            if (attribute.Mechanic == GearAttribute.GearMechanic.AffectStat)
            {
                cumulativeValue = attribute.TryApplyToStatValue(statDescriptor, cumulativeValue, initialValue);
            }
        }

        return cumulativeValue;
    }

    public bool AffectsStat(StatType statType)
    {
        foreach (GearAttribute attribute in this.attributes)
        {
            if (attribute.Mechanic == GearAttribute.GearMechanic.AffectStat)
            {
                // Matches on StatType only, not on the whole StatDescriptor.
                if (attribute.StatModifier.StatDescriptor.StatType == statType)
                {
                    return true;
                }
            }
        }

        return false;
    }

    public bool EnablesFunctionality(GearAttribute.GearEnabledFunctionality functionality)
    {
        foreach (GearAttribute attribute in this.attributes)
        {
            if (attribute.Mechanic == GearAttribute.GearMechanic.EnablesFunctionality)
            {
                if (attribute.EnabledFunctionality == functionality)
                {
                    return true;
                }
            }
        }

        return false;
    }
}
