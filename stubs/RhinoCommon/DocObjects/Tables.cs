// Stand-in for Rhino's SDK (RhinoCommon): the document's tables, kept in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Geometry;

namespace Rhino.DocObjects.Tables
{
    public abstract class CommonComponentTable<T> : IEnumerable<T> where T : ModelComponent
    {
        internal readonly RhinoDoc doc;
        internal readonly List<T> items = new List<T>();
        internal CommonComponentTable(RhinoDoc doc) { this.doc = doc; }

        public int Count => items.Count;
        public virtual T this[int index]
        {
            get
            {
                if (index < 0 || index >= items.Count) throw new IndexOutOfRangeException();
                return Out(items[index]);
            }
        }
        // Layers and materials hand out copies; their changes reach the table through Modify.
        internal virtual T Out(T item) => item;
        internal IEnumerable<T> Live => items.Where(i => !i.IsDeleted);
        internal T LiveAt(int index) => index >= 0 && index < items.Count && !items[index].IsDeleted ? items[index] : null;
        internal T LiveByName(string name, int start = 0) =>
            items.Skip(Math.Max(0, start)).FirstOrDefault(i => !i.IsDeleted && string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase));
        internal int Append(T item)
        {
            item.Doc = doc;
            item.Index = items.Count;
            if (item.Id == Guid.Empty) item.Id = Guid.NewGuid();
            items.Add(item);
            return item.Index;
        }
        public IEnumerator<T> GetEnumerator() => Live.Select(Out).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class LayerTable : CommonComponentTable<Layer>
    {
        internal LayerTable(RhinoDoc doc) : base(doc) { }
        internal override Layer Out(Layer item) => item.Copy();
        internal Layer FindIdLive(Guid id) => items.FirstOrDefault(l => l.Id == id);

        int current;
        public int CurrentLayerIndex { get => current; set { if (LiveAt(value) != null) current = value; } }

        public int Add(Layer layer)
        {
            if (layer == null) return -1;
            var l = layer.Copy();
            if (string.IsNullOrEmpty(l.Name))
            {
                int n = 1;
                while (Live.Any(x => x.ParentLayerId == l.ParentLayerId && x.Name == "Layer " + n.ToString("00"))) n++;
                l.Name = "Layer " + n.ToString("00");
            }
            if (!Layer.IsValidName(l.Name) || l.Name.Contains(Layer.PathSeparator)) return -1;
            if (l.ParentLayerId != Guid.Empty && FindIdLive(l.ParentLayerId) == null) return -1;
            if (Live.Any(x => x.ParentLayerId == l.ParentLayerId && string.Equals(x.Name, l.Name, StringComparison.OrdinalIgnoreCase))) return -1;
            if (items.Any(x => x.Id == l.Id)) l.Id = Guid.NewGuid();
            l.IsDeleted = false;
            return Append(l);
        }

        public bool Modify(Layer newSettings, int layerIndex, bool quiet)
        {
            var old = LiveAt(layerIndex);
            if (old == null || newSettings == null) return false;
            var l = newSettings.Copy();
            l.Doc = doc; l.Index = layerIndex; l.Id = old.Id;
            items[layerIndex] = l;
            return true;
        }

        // Deletes the layer and its sub-layers; fails for the current layer or when any of them holds objects.
        public bool Delete(int layerIndex, bool quiet)
        {
            var l = LiveAt(layerIndex);
            if (l == null) return false;
            var family = new List<Layer> { l };
            for (int i = 0; i < family.Count; i++) family.AddRange(Live.Where(c => c.ParentLayerId == family[i].Id));
            if (family.Any(f => f.Index == CurrentLayerIndex || doc.Objects.Live.Any(o => o.committed.LayerIndex == f.Index))) return false;
            foreach (var f in family) f.IsDeleted = true;
            return true;
        }

        public int FindByFullPath(string layerPath, int notFoundReturnValue)
        {
            var l = Live.FirstOrDefault(x => string.Equals(x.FullPath, layerPath, StringComparison.OrdinalIgnoreCase));
            return l == null ? notFoundReturnValue : l.Index;
        }

        public Layer FindName(string layerName)
        {
            var l = LiveByName(layerName);
            return l == null ? null : Out(l);
        }
        // Searches from startIndex on; when nothing is found the layer returned has Index -1.
        public Layer FindName(string layerName, int startIndex)
        {
            var l = LiveByName(layerName, startIndex);
            return l == null ? new Layer() : Out(l);
        }
    }

    public class MaterialTable : CommonComponentTable<Material>
    {
        internal MaterialTable(RhinoDoc doc) : base(doc) { }
        internal override Material Out(Material item) => item.Copy();
        // An index off the table (such as -1, "no material") gives the default material.
        public override Material this[int index] => index < 0 || index >= items.Count ? new Material { Doc = doc } : Out(items[index]);
        public int Add(Material material)
        {
            if (material == null) return -1;
            var m = material.Copy();
            m.Id = Guid.NewGuid();
            m.IsDeleted = false;
            return Append(m);
        }
        public int Find(string materialName, bool ignoreDeletedMaterials)
        {
            var m = items.FirstOrDefault(x => (!ignoreDeletedMaterials || !x.IsDeleted) && string.Equals(x.Name, materialName, StringComparison.OrdinalIgnoreCase));
            return m == null ? -1 : m.Index;
        }
    }

    public class LinetypeTable : CommonComponentTable<Linetype>
    {
        internal LinetypeTable(RhinoDoc doc) : base(doc)
        {
            foreach (var n in new[] { "Border", "Center", "DashDot", "Dashed", "Dots", "Hidden" }) Append(new Linetype { Name = n });
        }
        public int Find(string name) => LiveByName(name)?.Index ?? -1;
    }

    public class DimStyleTable : CommonComponentTable<DimensionStyle>
    {
        internal DimStyleTable(RhinoDoc doc) : base(doc) { Append(new DimensionStyle { Name = "Default" }); }
        public int CurrentIndex { get; private set; }
        public DimensionStyle Current => items[CurrentIndex];
        public bool SetCurrent(int index, bool quiet)
        {
            if (LiveAt(index) == null) return false;
            CurrentIndex = index;
            return true;
        }
        public DimensionStyle FindName(string name) => LiveByName(name);
        public int Add(string name) => Append(new DimensionStyle { Name = name });
    }

    public class HatchPatternTable : CommonComponentTable<HatchPattern>
    {
        internal HatchPatternTable(RhinoDoc doc) : base(doc)
        {
            foreach (var n in new[] { "Solid", "Hatch1", "Hatch2", "Hatch3", "Dash", "Grid", "Grid60", "Plus", "Squares" }) Append(new HatchPattern { Name = n });
        }
        public int CurrentHatchPatternIndex { get; set; }
        public HatchPattern FindName(string name) => LiveByName(name);
    }

    public class GroupTable
    {
        readonly RhinoDoc doc;
        int count;
        internal GroupTable(RhinoDoc doc) { this.doc = doc; }
        public int Count => count;
        public int Add() => count++;
        public int Add(IEnumerable<Guid> objectIds)
        {
            int g = Add();
            if (objectIds != null) foreach (var id in objectIds) AddToGroup(g, id);
            return g;
        }
        public bool AddToGroup(int groupIndex, Guid objectId)
        {
            var o = doc.Objects.FindId(objectId);
            if (o == null || groupIndex < 0 || groupIndex >= count) return false;
            var a = o.committed.Duplicate();
            a.AddToGroup(groupIndex);
            return doc.Objects.ModifyAttributes(o, a, true);
        }
    }

    public class InstanceDefinitionTable : IEnumerable<InstanceDefinition>
    {
        readonly RhinoDoc doc;
        readonly List<InstanceDefinition> items = new List<InstanceDefinition>();
        internal InstanceDefinitionTable(RhinoDoc doc) { this.doc = doc; }
        internal IEnumerable<InstanceDefinition> Live => items.Where(d => !d.IsDeleted);
        internal InstanceDefinition FindIdAny(Guid id) => items.FirstOrDefault(d => d.Id == id);

        public int Count => items.Count;
        public InstanceDefinition this[int index]
        {
            get
            {
                if (index < 0 || index >= items.Count) throw new IndexOutOfRangeException();
                return items[index];
            }
        }

        public int Add(string name, string description, Point3d basePoint, IEnumerable<GeometryBase> geometry, IEnumerable<ObjectAttributes> attributes)
        {
            if (string.IsNullOrEmpty(name) || Find(name) != null || geometry == null) return -1;
            var d = new InstanceDefinition { Doc = doc, Name = name, Description = description ?? "", BasePoint = basePoint, Index = items.Count };
            if (!SetGeometry(d, geometry, attributes)) return -1;
            items.Add(d);
            return d.Index;
        }

        public bool ModifyGeometry(int idefIndex, IEnumerable<GeometryBase> newGeometry, IEnumerable<ObjectAttributes> newAttributes)
        {
            if (idefIndex < 0 || idefIndex >= items.Count || items[idefIndex].IsDeleted) return false;
            return SetGeometry(items[idefIndex], newGeometry, newAttributes);
        }

        // Definition geometry is moved so that the base point sits at the origin.
        internal bool SetGeometry(InstanceDefinition d, IEnumerable<GeometryBase> geometry, IEnumerable<ObjectAttributes> attributes)
        {
            var geos = geometry.ToList();
            var atts = attributes?.ToList() ?? new List<ObjectAttributes>();
            if (geos.Count == 0 || geos.Any(g => g == null)) return false;
            var list = new List<RhinoObject>();
            var toOrigin = Geometry.Transform.Translation(Point3d.Origin - d.BasePoint);
            for (int i = 0; i < geos.Count; i++)
            {
                var g = geos[i].Duplicate();
                if (d.BasePoint != Point3d.Origin) g.Transform(toOrigin);
                var a = i < atts.Count && atts[i] != null ? atts[i].Duplicate() : doc.CreateDefaultAttributes();
                a.ObjectId = Guid.NewGuid();
                a.IsInstanceDefinitionObject = true;
                var o = RhinoObject.Create(g);
                o.Document = doc;
                o.committed = a;
                list.Add(o);
            }
            d.Objects = list;
            return true;
        }

        public InstanceDefinition Find(string instanceDefinitionName) =>
            Live.FirstOrDefault(d => string.Equals(d.Name, instanceDefinitionName, StringComparison.OrdinalIgnoreCase));
        public InstanceDefinition Find(Guid instanceId, bool ignoreDeletedInstanceDefinitions) =>
            items.FirstOrDefault(d => d.Id == instanceId && (!ignoreDeletedInstanceDefinitions || !d.IsDeleted));

        public string GetUnusedInstanceDefinitionName()
        {
            int n = 1;
            while (Find("Block " + n.ToString("00")) != null) n++;
            return "Block " + n.ToString("00");
        }

        public IEnumerator<InstanceDefinition> GetEnumerator() => Live.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
