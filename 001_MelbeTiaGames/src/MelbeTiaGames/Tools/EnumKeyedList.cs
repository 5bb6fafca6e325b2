namespace MelbeTiaGames.Tools
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// A serialized list holding one entry per value of an enum, read and written by the enum
    /// value (entry i belongs to the value i). Subclass it with a concrete T so the engine can
    /// serialize it, and mark the field with [EnumKey(typeof(TheEnum))] to label the entries.
    /// </summary>
    [Serializable]
    public class EnumKeyedList<T> : IEnumerable<T>
    {
        [SerializeField]
        private List<T> list = new List<T>();

        public int Count
        {
            get { return this.list.Count; }
        }

        /// <summary>
        /// Gets the entry for an enum value (default when the list is shorter) or sets it,
        /// lengthening the list as needed.
        /// </summary>
        public T this[Enum key]
        {
            get { return this[Convert.ToInt32(key)]; }
            set { this[Convert.ToInt32(key)] = value; }
        }

        /// <summary>
        /// Gets the entry at <paramref name="index"/> (default when the list is shorter) or sets
        /// it, lengthening the list as needed.
        /// </summary>
        public T this[int index]
        {
            get
            {
                return index >= 0 && index < this.list.Count ? this.list[index] : default(T);
            }

            set
            {
                while (this.list.Count <= index)
                {
                    this.list.Add(default(T));
                }

                this.list[index] = value;
            }
        }

        /// <summary>
        /// Inserts an entry, moving the later ones up by one (for an enum that gained a value).
        /// </summary>
        public void Insert(int index, T item)
        {
            this.list.Insert(index, item);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return this.list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
