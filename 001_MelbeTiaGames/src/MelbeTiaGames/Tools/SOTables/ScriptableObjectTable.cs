namespace MelbeTiaGames.Tools.SOTables
{
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// An asset listing the row assets of one type that are exported to and imported from a
    /// spreadsheet.
    /// </summary>
    public abstract class ScriptableObjectTable<T> : ScriptableObject where T : ScriptableObject
    {
        [SerializeField]
        private List<T> entries = new List<T>();

        /// <summary>
        /// Gets a value indicating whether <paramref name="entry"/> is left out of the spreadsheet.
        /// </summary>
        public abstract bool ShouldSkipEntry(T entry);
    }
}
