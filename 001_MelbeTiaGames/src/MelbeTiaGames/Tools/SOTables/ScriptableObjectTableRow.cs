namespace MelbeTiaGames.Tools.SOTables
{
    using UnityEngine;

    /// <summary>
    /// An asset that a <see cref="ScriptableObjectTable{T}"/> exports and imports as one row of a
    /// spreadsheet: subclasses name their columns and read and write each by its header.
    /// </summary>
    public abstract class ScriptableObjectTableRow : ScriptableObject
    {
        /// <summary>
        /// Gets the column headers, in column order.
        /// </summary>
        public abstract string[] GetHeaders();

        /// <summary>
        /// Gets the cell for <paramref name="header"/>: empty for a header this row does not know.
        /// </summary>
        public virtual string GetStringValueForHeader(string header)
        {
            return string.Empty;
        }

        /// <summary>
        /// Applies the cell for <paramref name="header"/>; a header this row does not know is
        /// ignored with a warning.
        /// </summary>
        public virtual void SetValueForHeaderValuePair(string header, string value)
        {
            Debug.LogWarningFormat("Row [{0}] has no column [{1}]; its value is ignored.", this.name, header);
        }

        /// <summary>
        /// Quotes a cell that holds a comma, quote or tab, doubling its quotes, so the cell
        /// reads back as one value.
        /// </summary>
        protected static string SanitizeStringForCSV(string value)
        {
            if (value.IndexOfAny(new[] { ',', '"', '\t' }) < 0)
            {
                return value;
            }

            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }
    }
}
