namespace MelbeTiaGames.Tools
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// A dictionary that the engine's serializer (and so saves) can store: its pairs are written
    /// to two lists before serializing and read back after. Subclass it with concrete types.
    /// </summary>
    [Serializable]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
    {
        [SerializeField]
        private List<TKey> keys = new List<TKey>();

        [SerializeField]
        private List<TValue> values = new List<TValue>();

        public void OnBeforeSerialize()
        {
            this.keys.Clear();
            this.values.Clear();
            foreach (KeyValuePair<TKey, TValue> pair in this)
            {
                this.keys.Add(pair.Key);
                this.values.Add(pair.Value);
            }
        }

        /// <summary>
        /// Rebuilds the dictionary from the lists; a key without a value gets the default.
        /// </summary>
        public void OnAfterDeserialize()
        {
            this.Clear();
            for (int i = 0; i < this.keys.Count; i++)
            {
                this[this.keys[i]] = i < this.values.Count ? this.values[i] : default(TValue);
            }
        }
    }
}
