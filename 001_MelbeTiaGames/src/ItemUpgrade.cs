/// <summary>
/// A reward that improves one kind of item; the item is handed the upgrades it knows when it is
/// equipped.
/// </summary>
public abstract class ItemUpgrade : Reward
{
}
