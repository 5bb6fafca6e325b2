/*
 * A ScriptableObject listing the ShopItem choices, each a Reward with a Cost, for four shop slots.
 * GetShopItemsInSlot returns the array for slots 0 to 3.
 */
using System;
using UnityEngine;

public class ShopLootTable : ScriptableObject
{
    [SerializeField]
    private ShopItem[] itemsInSlot0;
    
    [SerializeField]
    private ShopItem[] itemsInSlot1;
    
    [SerializeField]
    private ShopItem[] itemsInSlot2;
    
    [SerializeField]
    private ShopItem[] itemsInSlot3;

    public ShopItem[] GetShopItemsInSlot(int slotIndex)
    {
        if (slotIndex == 0)
        {
            return itemsInSlot0;
        }
        else if (slotIndex == 1)
        {
            return itemsInSlot1;
        }
        else if (slotIndex == 2)
        {
            return itemsInSlot2;
        }
        else if (slotIndex == 3)
        {
            return itemsInSlot3;
        }
        // Any other index, including a negative one, gets null, so callers must handle that case.
        return null;
    }

    [Serializable]
    public class ShopItem
    {
        [SerializeField]
        public int Cost;
        [SerializeField]
        public Reward Reward;
    }
}
