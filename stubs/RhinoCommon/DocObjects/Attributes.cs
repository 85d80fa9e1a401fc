// Stand-in for Rhino's SDK (RhinoCommon): object attributes and their enums, kept in memory.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;

namespace Rhino.DocObjects
{
    [Flags]
    public enum ObjectType : uint
    {
        None = 0, Point = 1, PointSet = 2, Curve = 4, Surface = 8, Brep = 0x10, Mesh = 0x20,
        Light = 0x100, Annotation = 0x200, InstanceDefinition = 0x800, InstanceReference = 0x1000,
        TextDot = 0x2000, Grip = 0x4000, Detail = 0x8000, Hatch = 0x10000, MorphControl = 0x20000,
        BrepLoop = 0x80000, MeshVertex = 0x1000000, MeshEdge = 0x2000000,
        MeshFace = 0x4000000, Cage = 0x8000000, Phantom = 0x10000000, ClipPlane = 0x20000000,
        Extrusion = 0x40000000, AnyObject = 0xFFFFFFFF
    }

    public enum ObjectColorSource { ColorFromLayer = 0, ColorFromObject = 1, ColorFromMaterial = 2, ColorFromParent = 3 }
    public enum ObjectMaterialSource { MaterialFromLayer = 0, MaterialFromObject = 1 }
    public enum ObjectPlotColorSource { PlotColorFromLayer = 0, PlotColorFromObject = 1, PlotColorFromParent = 3 }
    public enum ObjectPlotWeightSource { PlotWeightFromLayer = 0, PlotWeightFromObject = 1 }

    public class ObjectAttributes
    {
        // Keys ignore case, as Rhino's user strings do.
        Dictionary<string, string> userStrings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        List<int> groups = new List<int>();

        public Guid ObjectId { get; set; } = Guid.Empty;
        public string Name { get; set; } = "";
        public int LayerIndex { get; set; } = 0;
        public ObjectColorSource ColorSource { get; set; } = ObjectColorSource.ColorFromLayer;
        public Color ObjectColor { get; set; } = Color.Black;
        public ObjectMaterialSource MaterialSource { get; set; } = ObjectMaterialSource.MaterialFromLayer;
        public int MaterialIndex { get; set; } = -1;
        public int LinetypeIndex { get; set; } = -1;
        public ObjectPlotColorSource PlotColorSource { get; set; } = ObjectPlotColorSource.PlotColorFromLayer;
        public Color PlotColor { get; set; } = Color.Black;
        public ObjectPlotWeightSource PlotWeightSource { get; set; } = ObjectPlotWeightSource.PlotWeightFromLayer;
        public double PlotWeight { get; set; } = 0;
        public int WireDensity { get; set; } = 1;
        public bool Visible { get; set; } = true;
        public bool IsInstanceDefinitionObject { get; internal set; }

        /// <summary>
        /// Fixed at true in this stub, whereas RhinoCommon's IsValid runs a validity check on the
        /// attributes.
        /// </summary>
        public bool IsValid => true;
        /// <summary>
        /// Does nothing in this stub, which holds no unmanaged memory, whereas RhinoCommon's
        /// Dispose frees the native attributes the object wraps.
        /// </summary>
        public void Dispose() { }

        // The colour the object shows in: its own, its layer's or its material's.
        public Color DrawColor(RhinoDoc document)
        {
            if (ColorSource == ObjectColorSource.ColorFromObject || document == null) return ObjectColor;
            if (ColorSource == ObjectColorSource.ColorFromMaterial)
            {
                int mi = MaterialSource == ObjectMaterialSource.MaterialFromObject ? MaterialIndex : document.Layers.LiveAt(LayerIndex)?.RenderMaterialIndex ?? -1;
                var m = document.Materials.LiveAt(mi);
                if (m != null) return m.DiffuseColor;
            }
            return document.Layers.LiveAt(LayerIndex)?.Color ?? ObjectColor;
        }

        // The copy is a plain ObjectAttributes, whatever kind this is.
        public ObjectAttributes Duplicate()
        {
            return new ObjectAttributes
            {
                ObjectId = ObjectId, Name = Name, LayerIndex = LayerIndex, ColorSource = ColorSource, ObjectColor = ObjectColor,
                MaterialSource = MaterialSource, MaterialIndex = MaterialIndex, LinetypeIndex = LinetypeIndex,
                PlotColorSource = PlotColorSource, PlotColor = PlotColor, PlotWeightSource = PlotWeightSource, PlotWeight = PlotWeight,
                WireDensity = WireDensity, Visible = Visible, IsInstanceDefinitionObject = IsInstanceDefinitionObject,
                userStrings = new Dictionary<string, string>(userStrings, StringComparer.OrdinalIgnoreCase), groups = new List<int>(groups)
            };
        }

        public int UserStringCount => userStrings.Count;
        public bool SetUserString(string key, string value)
        {
            if (string.IsNullOrEmpty(key)) return false;
            if (string.IsNullOrEmpty(value)) userStrings.Remove(key); else userStrings[key] = value;
            return true;
        }
        public string GetUserString(string key) => key != null && userStrings.TryGetValue(key, out var v) ? v : null;
        public bool DeleteUserString(string key) => key != null && userStrings.Remove(key);
        public NameValueCollection GetUserStrings()
        {
            var c = new NameValueCollection();
            foreach (var kv in userStrings) c.Add(kv.Key, kv.Value);
            return c;
        }

        public void AddToGroup(int groupIndex) { if (groupIndex >= 0 && !groups.Contains(groupIndex)) groups.Add(groupIndex); }
        public int[] GetGroupList() => groups.Count == 0 ? null : groups.ToArray();
    }
}
