// Stand-in for the Colyseus Unity client's schema types (Colyseus.Schema): the state classes
// the game rooms sync. Here they are plain containers that the in-process scenario room
// (ScenarioServer.cs) fills through ISchemaCollection; there is no wire decoding.
using System;
using System.Collections.Generic;

namespace Colyseus.Schema
{
    /// <summary>Base of every synced state class; fields marked [Type] are the synced ones.</summary>
    public class Schema
    {
    }

    /// <summary>Marks a synced field: wire index, wire type, and for collections their element type.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class TypeAttribute : Attribute
    {
        public readonly int Index;
        public readonly string FieldType;
        public readonly Type ChildType;
        public readonly string ChildPrimitiveType;

        public TypeAttribute(int index, string type, Type childType = null, string childPrimitiveType = null)
        {
            Index = index;
            FieldType = type;
            ChildType = childType;
            ChildPrimitiveType = childPrimitiveType;
        }
    }

    /// <summary>What the scenario room needs to edit a collection without knowing its element type.</summary>
    internal interface ISchemaCollection
    {
        Type ElementType { get; }
        object Get(string key);
        void Set(string key, object value);
        void Add(object value);
        bool Remove(string key);
        void Clear();
    }

    /// <summary>Ordered list of schema values (or primitives).</summary>
    public class ArraySchema<T> : ISchemaCollection
    {
        public List<T> items = new List<T>();

        public ArraySchema() { }

        public int Count => items.Count;

        public T this[int index] => items[index];

        public void ForEach(Action<int, T> action)
        {
            // Iterates a copy so that a callback may read the array while the room edits it later.
            var copy = items.ToArray();
            for (int i = 0; i < copy.Length; i++) action(i, copy[i]);
        }

        Type ISchemaCollection.ElementType => typeof(T);

        object ISchemaCollection.Get(string key)
        {
            int i = int.Parse(key);
            return i >= 0 && i < items.Count ? items[i] : null;
        }

        void ISchemaCollection.Set(string key, object value)
        {
            int i = int.Parse(key);
            // Setting the index just past the end appends, like the server pushing an item.
            if (i == items.Count) items.Add((T)value);
            else if (i >= 0 && i < items.Count) items[i] = (T)value;
            else throw new ArgumentOutOfRangeException(nameof(key), $"index {i} outside 0..{items.Count}");
        }

        void ISchemaCollection.Add(object value) => items.Add((T)value);

        bool ISchemaCollection.Remove(string key)
        {
            int i = int.Parse(key);
            if (i < 0 || i >= items.Count) return false;
            items.RemoveAt(i);
            return true;
        }

        void ISchemaCollection.Clear() => items.Clear();
    }

    /// <summary>String-keyed schema values, iterated in insertion order.</summary>
    public class MapSchema<T> : ISchemaCollection
    {
        readonly OrderedDictionary<string, T> entries = new OrderedDictionary<string, T>();

        public MapSchema() { }

        /// <summary>The value for key, or default when the key is absent.</summary>
        public T this[string key] => key != null && entries.TryGetValue(key, out var v) ? v : default;

        public bool ContainsKey(string key) => key != null && entries.ContainsKey(key);

        public void ForEach(Action<string, T> action)
        {
            foreach (var kv in new List<KeyValuePair<string, T>>(entries)) action(kv.Key, kv.Value);
        }

        Type ISchemaCollection.ElementType => typeof(T);

        object ISchemaCollection.Get(string key) => entries.TryGetValue(key, out var v) ? v : null;

        void ISchemaCollection.Set(string key, object value) => entries[key] = (T)value;

        void ISchemaCollection.Add(object value) =>
            throw new InvalidOperationException("a map entry needs a key: add {\"key\": value} to the map");

        bool ISchemaCollection.Remove(string key) => entries.Remove(key);

        void ISchemaCollection.Clear() => entries.Clear();
    }
}
