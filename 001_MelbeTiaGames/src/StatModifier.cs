using System;
using UnityEngine;

using System.Linq;

/// <summary>
/// One change to a stat, applied on top of the running value and clamped from below.
/// </summary>
[Serializable]
public struct StatModifier
{
	public enum ModifyMode
	{
		None,
		AddValue,
		AddPercentage,
		Scale,
		Replace
	}

	[SerializeField, Tooltip("")] StatDescriptor statDescriptor;

	[SerializeField, Tooltip("")] ModifyMode modifyMode;

	[SerializeField, Tooltip("")] float value;

	[SerializeField, Tooltip("")] float minimumResultingValue;

	public StatDescriptor StatDescriptor { get { return this.statDescriptor; } }

	// Apply a modifier to a stat if it applies to the stat. This checks for matching type and any Damage restrictions
	public float TryApply(StatDescriptor statDescriptor, float modifiedValue, float initialValue)
	{
		bool isValid = false;
		if (this.statDescriptor.StatType == statDescriptor.StatType)
		{
			switch (this.statDescriptor.StatType)
			{
				case StatType.DamageIn:
				case StatType.DamageOut:
					// Check if there is any overlap between this modifier and the stats, for each value.
					bool elementMatch = ((this.StatDescriptor.DamageElement & statDescriptor.DamageElement) > 0);
					bool methodMatch = ((this.StatDescriptor.DamageMethod & statDescriptor.DamageMethod) > 0);
					bool sourceMatch = ((this.StatDescriptor.DamageSource & statDescriptor.DamageSource) > 0);
					// At least one filter must match, and each filter the modifier sets must match.
					isValid = (elementMatch || methodMatch || sourceMatch)
						&& (elementMatch || this.StatDescriptor.DamageElement == 0)
						&& (methodMatch || this.StatDescriptor.DamageMethod == 0)
						&& (sourceMatch || this.StatDescriptor.DamageSource == 0);
					break;
				default:
					isValid = true;
					break;
			}
		}

		if (isValid)
		{
			switch (this.modifyMode)
			{
				case ModifyMode.AddValue:
					modifiedValue = modifiedValue + this.value;
					break;
				case ModifyMode.AddPercentage:
					// Percent is taken from the unmodified initial value, not the running value,
					// so 0.1 on an initial 50 always adds 5 regardless of earlier buffs.
					modifiedValue = modifiedValue + (initialValue * this.value);
					break;
				case ModifyMode.Scale:
					modifiedValue = modifiedValue * this.value;
					break;
				case ModifyMode.Replace:
					modifiedValue = this.value;
					break;
			}
		}

		// The minimum applies even when the modifier does not match, so a non-matching modifier
		// can still raise the value up to minimumResultingValue.
		return Mathf.Max(modifiedValue, this.minimumResultingValue);
	}
}
