// Stand-in for Grasshopper's SDK (GH_IO): an in-memory archive; writers and readers share one chunk so Write/Read round-trip.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace GH_IO
{
    public interface GH_ISerializable
    {
        bool Write(GH_IO.Serialization.GH_IWriter writer);
        bool Read(GH_IO.Serialization.GH_IReader reader);
    }
}

namespace GH_IO.Serialization
{
    public interface GH_IChunk
    {
        string Name { get; }
        bool ItemExists(string name);
        bool ItemExists(string name, int index);
    }

    public interface GH_IWriter : GH_IChunk
    {
        GH_IWriter CreateChunk(string name);
        GH_IWriter CreateChunk(string name, int index);
        void SetBoolean(string name, bool value);
        void SetInt32(string name, int value);
        void SetInt32(string name, int index, int value);
        void SetDouble(string name, double value);
        void SetString(string name, string value);
        void SetString(string name, int index, string value);
        void SetGuid(string name, Guid value);
        void SetDrawingColor(string name, Color value);
        void SetDoubleArray(string name, double[] value);
    }

    public interface GH_IReader : GH_IChunk
    {
        GH_IReader FindChunk(string name);
        GH_IReader FindChunk(string name, int index);
        bool GetBoolean(string name);
        int GetInt32(string name);
        int GetInt32(string name, int index);
        string GetString(string name);
        string GetString(string name, int index);
        Guid GetGuid(string name);
        double[] GetDoubleArray(string name);
        bool TryGetBoolean(string name, ref bool value);
        bool TryGetInt32(string name, ref int value);
        bool TryGetString(string name, ref string value);
        bool TryGetGuid(string name, ref Guid value);
    }

    // One chunk is both writer and reader: items and sub-chunks are kept in memory by name (and index).
    public class GH_Chunk : GH_IWriter, GH_IReader
    {
        readonly Dictionary<string, object> m_items = new Dictionary<string, object>();
        readonly Dictionary<string, GH_Chunk> m_chunks = new Dictionary<string, GH_Chunk>();
        public GH_Chunk(string name) { Name = name; }
        public string Name { get; }
        static string Key(string name, int index) => name + "\u0001" + index;
        public IEnumerable<string> ItemNames => m_items.Keys;
        public bool ItemExists(string name) => m_items.ContainsKey(name);
        public bool ItemExists(string name, int index) => m_items.ContainsKey(Key(name, index));
        public GH_IWriter CreateChunk(string name) => m_chunks[name] = new GH_Chunk(name);
        public GH_IWriter CreateChunk(string name, int index) => m_chunks[Key(name, index)] = new GH_Chunk(name);
        public GH_IReader FindChunk(string name) => m_chunks.TryGetValue(name, out var c) ? c : null;
        public GH_IReader FindChunk(string name, int index) => m_chunks.TryGetValue(Key(name, index), out var c) ? c : null;
        public void SetBoolean(string name, bool value) => m_items[name] = value;
        public void SetInt32(string name, int value) => m_items[name] = value;
        public void SetInt32(string name, int index, int value) => m_items[Key(name, index)] = value;
        public void SetDouble(string name, double value) => m_items[name] = value;
        public void SetString(string name, string value) => m_items[name] = value;
        public void SetString(string name, int index, string value) => m_items[Key(name, index)] = value;
        public void SetGuid(string name, Guid value) => m_items[name] = value;
        public void SetDrawingColor(string name, Color value) => m_items[name] = value;
        public void SetDoubleArray(string name, double[] value) => m_items[name] = value?.Clone();
        T Get<T>(string key)
        {
            if (!m_items.TryGetValue(key, out var v)) throw new KeyError(key);
            return (T)v;
        }
        bool TryGet<T>(string key, ref T value)
        {
            if (m_items.TryGetValue(key, out var v) && v is T t) { value = t; return true; }
            return false;
        }
        public bool GetBoolean(string name) => Get<bool>(name);
        public int GetInt32(string name) => Get<int>(name);
        public int GetInt32(string name, int index) => Get<int>(Key(name, index));
        public string GetString(string name) => Get<string>(name);
        public string GetString(string name, int index) => Get<string>(Key(name, index));
        public Guid GetGuid(string name) => Get<Guid>(name);
        public double[] GetDoubleArray(string name) => (double[])Get<double[]>(name)?.Clone();
        public bool TryGetBoolean(string name, ref bool value) => TryGet(name, ref value);
        public bool TryGetInt32(string name, ref int value) => TryGet(name, ref value);
        public bool TryGetString(string name, ref string value) => TryGet(name, ref value);
        public bool TryGetGuid(string name, ref Guid value) => TryGet(name, ref value);
        public object GetItem(string name) => m_items.TryGetValue(name, out var v) ? v : null;
        public void SetItem(string name, object value) => m_items[name] = value;

        class KeyError : Exception { public KeyError(string k) : base("GH_IO: item '" + k.Replace("\u0001", "#") + "' does not exist") { } }
    }
}
