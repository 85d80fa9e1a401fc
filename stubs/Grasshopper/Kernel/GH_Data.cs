// Stand-in for Grasshopper's SDK: data trees (paths, GH_Structure<T>, DataTree<T>).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Data
{
    public enum GH_SimplificationMode { None, CollapseLeadingOverlaps, CollapseAllOverlaps, CollapseAll }
    [Flags] public enum GH_GraftMode { None = 0, GraftNullItems = 1, GraftEmptyLists = 2, GraftAll = 3, Greedy = 3 }

    public class GH_Path : IComparable<GH_Path>, IEquatable<GH_Path>
    {
        int[] m_idx;
        public GH_Path() { m_idx = new int[] { 0 }; }
        public GH_Path(int index) { m_idx = new[] { index }; }
        public GH_Path(params int[] args) { m_idx = args == null || args.Length == 0 ? new int[] { 0 } : (int[])args.Clone(); }
        public GH_Path(GH_Path other) { m_idx = (int[])other.m_idx.Clone(); }
        public GH_Path(GH_Path other, int index) { m_idx = other.m_idx.Concat(new[] { index }).ToArray(); }
        public int[] Indices { get { return (int[])m_idx.Clone(); } set { m_idx = value == null ? new int[0] : (int[])value.Clone(); } }
        public int Length => m_idx.Length;
        public int this[int index] => m_idx[index];
        public bool Valid => m_idx.Length > 0 && m_idx.All(i => i >= 0);
        public GH_Path AppendElement(int index) => new GH_Path(this, index);
        public GH_Path CullElement() => m_idx.Length <= 1 ? new GH_Path(new int[0]) { m_idx = new int[0] } : new GH_Path(m_idx.Take(m_idx.Length - 1).ToArray());
        public GH_Path CullFirstElement() => m_idx.Length <= 1 ? new GH_Path(new int[0]) { m_idx = new int[0] } : new GH_Path(m_idx.Skip(1).ToArray());
        public override string ToString() => ToString(true);
        public string ToString(bool includeBrackets) { var s = string.Join(";", m_idx); return includeBrackets ? "{" + s + "}" : s; }
        public static bool TryParse(string str, out GH_Path path)
        {
            path = null;
            if (str == null) return false;
            str = str.Trim();
            if (str.StartsWith("{")) str = str.Substring(1);
            if (str.EndsWith("}")) str = str.Substring(0, str.Length - 1);
            var parts = str.Split(new[] { ';', ',' });
            var idx = new int[parts.Length];
            for (int i = 0; i < parts.Length; i++) if (!int.TryParse(parts[i].Trim(), out idx[i])) return false;
            path = new GH_Path(idx); return true;
        }
        public bool FromString(string str)
        {
            if (!TryParse(str, out var p)) return false;
            m_idx = p.m_idx; return true;
        }
        public int CompareTo(GH_Path other)
        {
            if (other is null) return 1;
            int n = Math.Min(Length, other.Length);
            for (int i = 0; i < n; i++) { int c = m_idx[i].CompareTo(other.m_idx[i]); if (c != 0) return c; }
            return Length.CompareTo(other.Length);
        }
        public bool Equals(GH_Path other) => !(other is null) && m_idx.SequenceEqual(other.m_idx);
        public override bool Equals(object obj) => Equals(obj as GH_Path);
        public override int GetHashCode() { int h = 17; foreach (int i in m_idx) h = h * 31 + i; return h; }
        public static bool operator ==(GH_Path a, GH_Path b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(GH_Path a, GH_Path b) => !(a == b);
        public static bool operator <(GH_Path a, GH_Path b) => a.CompareTo(b) < 0;
        public static bool operator >(GH_Path a, GH_Path b) => a.CompareTo(b) > 0;
    }

    public interface IGH_DataTree
    {
        int BranchCount { get; }
        GH_Path Path(int index);
        IList Branch(int index);
    }

    public interface IGH_Structure
    {
        int PathCount { get; }
        int DataCount { get; }
        bool IsEmpty { get; }
        IList<GH_Path> Paths { get; }
        IList get_Branch(GH_Path path);
        IList get_Branch(int index);
        GH_Path get_Path(int index);
        IEnumerable<IGH_Goo> AllData(bool skipNulls);
        void Clear();
        void ClearData();
        void EnsurePath(GH_Path path);
        void Graft(GH_GraftMode mode);
        void Flatten(GH_Path path);
        IList<GH_Path> Simplify(GH_SimplificationMode mode);
        IGH_Structure ShallowDuplicate();
    }

    // A sorted map of paths to lists; every branch keeps its own list instance.
    public class GH_Structure<T> : IGH_Structure, IEnumerable<T> where T : IGH_Goo
    {
        readonly SortedList<GH_Path, List<T>> m_data = new SortedList<GH_Path, List<T>>();
        public GH_Structure() { }
        public GH_Structure(GH_Structure<T> other, bool shallow)
        {
            if (other == null) return;
            foreach (var kv in other.m_data)
                m_data.Add(new GH_Path(kv.Key), kv.Value.Select(x => shallow || x == null ? x : (T)x.Duplicate()).ToList());
        }

        public int PathCount => m_data.Count;
        public int DataCount => m_data.Values.Sum(b => b.Count);
        public bool IsEmpty => DataCount == 0;
        public IList<GH_Path> Paths => m_data.Keys.ToList();
        public IList<List<T>> Branches => m_data.Values.ToList();
        public List<T> get_Branch(GH_Path path) => m_data.TryGetValue(path, out var b) ? b : null;
        public List<T> get_Branch(int index) => m_data.Values[index];
        IList IGH_Structure.get_Branch(GH_Path path) => get_Branch(path);
        IList IGH_Structure.get_Branch(int index) => get_Branch(index);
        public List<T> get_DataList(GH_Path path) => get_Branch(path);
        public List<T> get_DataList(int index) => get_Branch(index);
        public T get_DataItem(GH_Path path, int index) { var b = get_Branch(path); return b != null && index >= 0 && index < b.Count ? b[index] : default(T); }
        public T get_DataItem(int index) { foreach (var b in m_data.Values) { if (index < b.Count) return b[index]; index -= b.Count; } return default(T); }
        public T get_FirstItem(bool ignoreNulls) { foreach (var t in AllItems) if (!ignoreNulls || t != null) return t; return default(T); }
        public GH_Path get_Path(int index) => m_data.Keys[index];
        IEnumerable<T> AllItems => m_data.Values.SelectMany(b => b);
        public IEnumerable<IGH_Goo> AllData(bool skipNulls) => AllItems.Where(x => !skipNulls || x != null).Cast<IGH_Goo>();
        public List<T> FlattenData() => AllItems.ToList();
        public IEnumerator<T> GetEnumerator() => AllItems.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Clear() => m_data.Clear();
        /// <summary>
        /// This stub's ClearData removes the paths as well as the items, just as Clear does, while
        /// Grasshopper's ClearData empties the branches but keeps the tree's paths.
        /// </summary>
        public void ClearData() => m_data.Clear();
        public void EnsurePath(GH_Path path) { if (!m_data.ContainsKey(path)) m_data.Add(new GH_Path(path), new List<T>()); }
        public List<T> EnsureBranch(GH_Path path) { EnsurePath(path); return m_data[path]; }
        public void Append(T data) => Append(data, m_data.Count == 0 ? new GH_Path(0) : m_data.Keys[m_data.Count - 1]);
        public void Append(T data, GH_Path path) => EnsureBranch(path).Add(data);
        public void AppendRange(IEnumerable<T> data) => AppendRange(data, m_data.Count == 0 ? new GH_Path(0) : m_data.Keys[m_data.Count - 1]);
        public void AppendRange(IEnumerable<T> data, GH_Path path) { var b = EnsureBranch(path); if (data != null) b.AddRange(data); }
        public void Insert(T data, GH_Path path, int index)
        {
            var b = EnsureBranch(path);
            while (b.Count < index) b.Add(default(T));
            b.Insert(index, data);
        }
        public void Replace(T data, GH_Path path, int index)
        {
            var b = EnsureBranch(path);
            while (b.Count <= index) b.Add(default(T));
            b[index] = data;
        }
        public bool RemovePath(GH_Path path) => m_data.Remove(path);
        public GH_Structure<T> Duplicate() => new GH_Structure<T>(this, false);
        public GH_Structure<T> ShallowDuplicate() => new GH_Structure<T>(this, true);
        IGH_Structure IGH_Structure.ShallowDuplicate() => ShallowDuplicate();

        public void Flatten() => Flatten(new GH_Path(0));
        public void Flatten(GH_Path path)
        {
            var all = AllItems.ToList();
            m_data.Clear();
            AppendRange(all, path ?? new GH_Path(0));
        }
        public void Graft(GH_GraftMode mode)
        {
            // Every mode grafts each item to its own child path; the flags keep null items and empty lists ({p} -> empty {p;0}).
            var old = m_data.ToList();
            m_data.Clear();
            foreach (var kv in old)
            {
                if (kv.Value.Count == 0 && mode.HasFlag(GH_GraftMode.GraftEmptyLists)) EnsurePath(kv.Key.AppendElement(0));
                for (int i = 0; i < kv.Value.Count; i++)
                    if (kv.Value[i] != null || mode.HasFlag(GH_GraftMode.GraftNullItems)) Append(kv.Value[i], kv.Key.AppendElement(i));
            }
        }

        // Removes path elements shared by all paths (leading overlaps only, or anywhere but the last element).
        public IList<GH_Path> Simplify(GH_SimplificationMode mode)
        {
            if (mode == GH_SimplificationMode.None || m_data.Count == 0) return Paths;
            var paths = m_data.Keys.Select(p => p.Indices.ToList()).ToList();
            int i = 0;
            while (paths.All(p => p.Count > i + 1))
            {
                int v = paths[0][i];
                if (paths.All(p => p[i] == v)) { foreach (var p in paths) p.RemoveAt(i); }
                else if (mode == GH_SimplificationMode.CollapseLeadingOverlaps) break;
                else i++;
            }
            var newPaths = paths.Select(p => new GH_Path(p.ToArray())).ToList();
            if (newPaths.Distinct().Count() != newPaths.Count) return Paths;
            var old = m_data.Values.ToList();
            m_data.Clear();
            for (int k = 0; k < old.Count; k++) m_data.Add(newPaths[k], old[k]);
            return Paths;
        }

        public override string ToString() => "Tree (Paths = " + PathCount + ", Data = " + DataCount + ")";
    }
}

namespace Grasshopper
{
    using Grasshopper.Kernel.Data;

    // Plain data tree of any T, a sorted map of paths to lists.
    public class DataTree<T> : IGH_DataTree, IEnumerable<T>
    {
        readonly SortedList<GH_Path, List<T>> m_data = new SortedList<GH_Path, List<T>>();
        public DataTree() { }
        public DataTree(DataTree<T> other) { if (other != null) foreach (var kv in other.m_data) m_data.Add(new GH_Path(kv.Key), new List<T>(kv.Value)); }
        public DataTree(IEnumerable<T> data, GH_Path path) { AddRange(data, path); }
        public int BranchCount => m_data.Count;
        public int DataCount => m_data.Values.Sum(b => b.Count);
        public List<GH_Path> Paths => m_data.Keys.ToList();
        public List<List<T>> Branches => m_data.Values.ToList();
        public List<T> Branch(GH_Path path) => m_data.TryGetValue(path, out var b) ? b : null;
        public List<T> Branch(params int[] path) => Branch(new GH_Path(path));
        IList IGH_DataTree.Branch(int index) => m_data.Values[index];
        public GH_Path Path(int index) => m_data.Keys[index];
        public List<T> AllData() => m_data.Values.SelectMany(b => b).ToList();
        public T this[GH_Path path, int index] { get => m_data[path][index]; set => m_data[path][index] = value; }
        public List<T> EnsurePath(GH_Path path) { if (!m_data.ContainsKey(path)) m_data.Add(new GH_Path(path), new List<T>()); return m_data[path]; }
        public List<T> EnsurePath(params int[] path) => EnsurePath(new GH_Path(path));
        public void Add(T data) => Add(data, m_data.Count == 0 ? new GH_Path(0) : m_data.Keys[m_data.Count - 1]);
        public void Add(T data, GH_Path path) { EnsurePath(path); m_data[path].Add(data); }
        public void AddRange(IEnumerable<T> data) => AddRange(data, m_data.Count == 0 ? new GH_Path(0) : m_data.Keys[m_data.Count - 1]);
        public void AddRange(IEnumerable<T> data, GH_Path path) { EnsurePath(path); if (data != null) m_data[path].AddRange(data); }
        public void Insert(T data, GH_Path path, int index) { EnsurePath(path); m_data[path].Insert(index, data); }
        public bool RemovePath(GH_Path path) => m_data.Remove(path);
        public void Clear() => m_data.Clear();
        public void Flatten() => Flatten(new GH_Path(0));
        public void Flatten(GH_Path path) { var all = AllData(); m_data.Clear(); AddRange(all, path ?? new GH_Path(0)); }
        public void Graft(bool ignoreEmptyBranches)
        {
            var old = m_data.ToList(); m_data.Clear();
            foreach (var kv in old)
            {
                if (kv.Value.Count == 0) { if (!ignoreEmptyBranches) EnsurePath(kv.Key); continue; }
                for (int i = 0; i < kv.Value.Count; i++) Add(kv.Value[i], kv.Key.AppendElement(i));
            }
        }
        public IEnumerator<T> GetEnumerator() => AllData().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public override string ToString() => "Tree (Branches = " + BranchCount + ", Data = " + DataCount + ")";
    }
}
