/*
 * Item data entry that exposes a Gun prefab as its Prefab, plus a serializable enum-keyed list of
 * these entries.
 */
using MelbeTiaGames.Tools;
using UnityEngine;

public class GunData : ItemData
{
    [Space]
    [Header("Gun Data")]
    [SerializeField]
    [BackingFieldTooltip]
    private Gun prefab;

    public override Item Prefab => this.prefab;

    [System.Serializable]
    public class EnumKeyedListGunData : EnumKeyedList<GunData>
    {
    }
}
