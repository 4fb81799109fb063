/*
 * Lets a dictionary survive Unity serialization by mirroring it into a list of key/value entries.
 * Before serializing, the runtime dictionary is copied into the list. After deserializing, the
 * cached dictionary is dropped and rebuilt lazily from the list on first access. Every public
 * operation goes through the lazy Dict property, so between serializations the list is only the
 * saved form and may be out of date.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NORDERIA.GameState
{
    /// <summary>
    /// Diccionario serializable compatible con JsonUtility (sin motores externos).
    /// Usado para GameState.flags.
    /// La clave y el valor deben ser serializables por Unity.
    /// </summary>
    [System.Serializable]
    public sealed class SerializableDictionary<TKey, TValue> : ISerializationCallbackReceiver
    {
        [System.Serializable]
        public struct Entry
        {
            public TKey key;
            public TValue value;

            public Entry(TKey key, TValue value)
            {
                this.key = key;
                this.value = value;
            }
        }

        [SerializeField]
        private List<Entry> entries = new List<Entry>();

        /// <summary>
        /// This is null until first access and again after deserialization; Dict rebuilds it from
        /// entries.
        /// </summary>
        private Dictionary<TKey, TValue> _dict;

        private Dictionary<TKey, TValue> Dict
        {
            get
            {
                if (_dict == null)
                {
                    _dict = new Dictionary<TKey, TValue>();
                    if (entries != null)
                    {
                        for (int i = 0; i < entries.Count; i++)
                        {
                            var entry = entries[i];
                            // Null keys are skipped because Dictionary rejects them. For duplicate
                            // keys the later entry wins, so a:true followed by a:false gives
                            // a=false.
                            if (entry.key != null)
                                _dict[entry.key] = entry.value;
                        }
                    }
                }
                return _dict;
            }
        }

        public int Count => Dict.Count;

        public IEnumerable<TKey> Keys => Dict.Keys;

        public IEnumerable<TValue> Values => Dict.Values;

        public TValue this[TKey key]
        {
            get => Dict[key];
            set => Dict[key] = value;
        }

        public bool ContainsKey(TKey key) => Dict.ContainsKey(key);

        public bool TryGetValue(TKey key, out TValue value) => Dict.TryGetValue(key, out value);

        public void Add(TKey key, TValue value) => Dict.Add(key, value);

        public bool Remove(TKey key) => Dict.Remove(key);

        public void Clear()
        {
            Dict.Clear();
            // The saved list is emptied too, so it no longer holds the old pairs before the next
            // serialize.
            entries.Clear();
        }

        public bool TryAdd(TKey key, TValue value)
        {
            // Unlike Add, an existing key returns false instead of throwing.
            if (Dict.ContainsKey(key)) return false;
            Dict.Add(key, value);
            return true;
        }

        public void OnBeforeSerialize()
        {
            entries.Clear();
            // The list is fully rewritten from the dictionary, so list order follows the
            // dictionary's enumeration order.
            foreach (var kvp in Dict)
            {
                entries.Add(new Entry(kvp.Key, kvp.Value));
            }
        }

        public void OnAfterDeserialize()
        {
            _dict = null; // will be rebuilt on next access
        }
    }
}
