/*
 * Names which stat a modifier or buff targets: a StatType plus three flag filters for damage
 * element, method and source. The ConditionalShow attributes display those filters in the
 * inspector only for DamageIn and DamageOut. StatModifier.TryApply matches the flags by bitwise
 * overlap, and it treats a zero filter on the modifier as matching anything.
 */
using UnityEngine;
using System;
using MelbeTiaGames.Tools;

[Serializable]
public struct StatDescriptor
{
	public enum ModifyMode
	{
		None,
		Additive,
		Scale,
		Replace,
	}

	[SerializeField, Tooltip("")] StatType statType;
	public StatType StatType
	{ get { return statType; } set { statType = value; } }

	/// <summary>
	/// Flags can be combined; for example, a modifier with two element bits applies to a stat whose
	/// element shares either bit.
	/// </summary>
	[EnumFlags, SerializeField, Tooltip("The DamageElement that applies to this StatDescriptor. Only valid for DamageIn/Out Stats."),
		ConditionalShow("statType", true, (int)StatType.DamageIn, (int)StatType.DamageOut)]
	DamageInfo.DamageElement damageElement;
	public DamageInfo.DamageElement DamageElement
	{ get { return this.damageElement; } set { this.damageElement = value; } }

	[EnumFlags, SerializeField, Tooltip("The DamageMethod that applies to this StatDescriptor. Only valid for DamageIn/Out Stats."),
		ConditionalShow("statType", true, (int)StatType.DamageIn, (int)StatType.DamageOut)]
	DamageInfo.DamageMethod damageMethod;
	public DamageInfo.DamageMethod DamageMethod { get { return this.damageMethod; } set { damageMethod = value; } }

	[EnumFlags, SerializeField, Tooltip("The DamageSource that applies to this StatDescriptor. Only valid for DamageIn/Out Stats."),
		ConditionalShow("statType", true, (int)StatType.DamageIn, (int)StatType.DamageOut)]
	DamageInfo.DamageSource damageSource;
	public DamageInfo.DamageSource DamageSource { get { return this.damageSource; } set { damageSource = value; } }
}
