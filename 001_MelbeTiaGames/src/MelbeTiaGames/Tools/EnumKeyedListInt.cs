namespace MelbeTiaGames.Tools
{
    using System;

    /// <summary>
    /// An <see cref="EnumKeyedList{T}"/> of ints, concrete so that it serializes.
    /// </summary>
    [Serializable]
    public class EnumKeyedListInt : EnumKeyedList<int>
    {
    }
}
