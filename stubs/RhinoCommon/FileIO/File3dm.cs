// Stand-in for Rhino's SDK (RhinoCommon): a model file in memory, written and read in the stand-in's own
// binary format (not real .3dm): layers, instance definitions, and objects with attributes. Geometry
// kinds are [Serializable] and are written by the .NET serializer, one blob per object.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.FileIO
{
    public class File3dm
    {
        const string Magic = "SELRETO-STANDIN-3DM";
        public File3dm()
        {
            Objects = new File3dmObjectTable();
            AllLayers = new File3dmLayerTable();
            AllInstanceDefinitions = new File3dmInstanceDefinitionTable();
        }
        public File3dmObjectTable Objects { get; }
        public File3dmLayerTable AllLayers { get; }
        public File3dmInstanceDefinitionTable AllInstanceDefinitions { get; }

        public bool Write(string path, int version)
        {
            try
            {
                using (var w = new BinaryWriter(File.Create(path)))
                {
                    w.Write(Magic); w.Write(version);
                    w.Write(AllLayers.Count);
                    foreach (var l in AllLayers)
                    {
                        w.Write(l.Id.ToString()); w.Write(l.Name ?? ""); w.Write(l.ParentLayerId.ToString());
                        w.Write(l.Color.ToArgb()); w.Write(l.PlotColor.ToArgb()); w.Write(l.PlotWeight);
                        w.Write(l.LinetypeIndex); w.Write(l.RenderMaterialIndex); w.Write(l.IsVisible);
                    }
                    w.Write(AllInstanceDefinitions.Count);
                    foreach (var d in AllInstanceDefinitions)
                    {
                        w.Write(d.Id.ToString()); w.Write(d.Name ?? ""); w.Write(d.Description ?? "");
                        var ids = d.GetObjectIds();
                        w.Write(ids.Length);
                        foreach (var id in ids) w.Write(id.ToString());
                    }
                    var bf = new BinaryFormatter();
                    w.Write(Objects.Count);
                    foreach (var o in Objects)
                    {
                        WriteAttributes(w, o.Attributes);
                        using (var ms = new MemoryStream())
                        {
                            bf.Serialize(ms, o.Geometry);
                            w.Write((int)ms.Length); w.Write(ms.ToArray());
                        }
                    }
                }
                return true;
            }
            catch (Exception ex) { LastError = ex.Message; return false; }
        }
        internal string LastError;

        public bool WriteWithLog(string path, int version, out string errorLog)
        {
            bool ok = Write(path, version);
            errorLog = ok ? "" : "Could not write " + path + ": " + LastError;
            return ok;
        }

        public static File3dm Read(string path)
        {
            try
            {
                using (var r = new BinaryReader(File.OpenRead(path)))
                {
                    // A file that does not begin with this stub's own header string gives null, so
                    // a genuine .3dm file written by Rhino cannot be opened here, unlike
                    // RhinoCommon, whose Read loads real .3dm files.
                    if (r.ReadString() != Magic) return null;
                    r.ReadInt32();
                    var f = new File3dm();
                    int n = r.ReadInt32();
                    for (int i = 0; i < n; i++)
                    {
                        var l = new Layer
                        {
                            Id = Guid.Parse(r.ReadString()), Name = r.ReadString(), ParentLayerId = Guid.Parse(r.ReadString()),
                            Color = Color.FromArgb(r.ReadInt32()), PlotColor = Color.FromArgb(r.ReadInt32()), PlotWeight = r.ReadDouble(),
                            LinetypeIndex = r.ReadInt32(), RenderMaterialIndex = r.ReadInt32(), IsVisible = r.ReadBoolean()
                        };
                        f.AllLayers.Add(l);
                    }
                    n = r.ReadInt32();
                    for (int i = 0; i < n; i++)
                    {
                        var d = new InstanceDefinitionGeometry { Id = Guid.Parse(r.ReadString()), Name = r.ReadString(), Description = r.ReadString() };
                        int m = r.ReadInt32();
                        for (int k = 0; k < m; k++) d.ObjectIds.Add(Guid.Parse(r.ReadString()));
                        f.AllInstanceDefinitions.Add(d);
                    }
                    var bf = new BinaryFormatter();
                    n = r.ReadInt32();
                    for (int i = 0; i < n; i++)
                    {
                        var a = ReadAttributes(r);
                        var bytes = r.ReadBytes(r.ReadInt32());
                        using (var ms = new MemoryStream(bytes))
                            f.Objects.Items.Add(new File3dmObject(a, (GeometryBase)bf.Deserialize(ms)));
                    }
                    return f;
                }
            }
            catch (Exception) { return null; }
        }

        static void WriteAttributes(BinaryWriter w, ObjectAttributes a)
        {
            w.Write(a.ObjectId.ToString()); w.Write(a.Name ?? ""); w.Write(a.LayerIndex);
            w.Write((int)a.ColorSource); w.Write(a.ObjectColor.ToArgb());
            w.Write((int)a.MaterialSource); w.Write(a.MaterialIndex);
            w.Write(a.LinetypeIndex);
            w.Write((int)a.PlotColorSource); w.Write(a.PlotColor.ToArgb());
            w.Write((int)a.PlotWeightSource); w.Write(a.PlotWeight);
            w.Write(a.WireDensity); w.Write(a.Visible); w.Write(a.IsInstanceDefinitionObject);
            var g = a.GetGroupList() ?? new int[0];
            w.Write(g.Length); foreach (var i in g) w.Write(i);
            var us = a.GetUserStrings();
            w.Write(us.Count); foreach (string k in us.AllKeys) { w.Write(k); w.Write(us[k] ?? ""); }
        }

        static ObjectAttributes ReadAttributes(BinaryReader r)
        {
            var a = new ObjectAttributes
            {
                ObjectId = Guid.Parse(r.ReadString()), Name = r.ReadString(), LayerIndex = r.ReadInt32(),
                ColorSource = (ObjectColorSource)r.ReadInt32(), ObjectColor = Color.FromArgb(r.ReadInt32()),
                MaterialSource = (ObjectMaterialSource)r.ReadInt32(), MaterialIndex = r.ReadInt32(),
                LinetypeIndex = r.ReadInt32(),
                PlotColorSource = (ObjectPlotColorSource)r.ReadInt32(), PlotColor = Color.FromArgb(r.ReadInt32()),
                PlotWeightSource = (ObjectPlotWeightSource)r.ReadInt32(), PlotWeight = r.ReadDouble(),
                WireDensity = r.ReadInt32(), Visible = r.ReadBoolean(),
                IsInstanceDefinitionObject = r.ReadBoolean()
            };
            int n = r.ReadInt32();
            for (int i = 0; i < n; i++) a.AddToGroup(r.ReadInt32());
            n = r.ReadInt32();
            for (int i = 0; i < n; i++) a.SetUserString(r.ReadString(), r.ReadString());
            return a;
        }
    }

    public class File3dmObject
    {
        internal File3dmObject(ObjectAttributes attributes, GeometryBase geometry) { Attributes = attributes; Geometry = geometry; }
        public ObjectAttributes Attributes { get; }
        public GeometryBase Geometry { get; }
        public Guid Id => Attributes.ObjectId;
    }

    public class File3dmObjectTable : IEnumerable<File3dmObject>
    {
        internal readonly List<File3dmObject> Items = new List<File3dmObject>();
        public int Count => Items.Count;

        internal Guid AddObject(GeometryBase geometry, ObjectAttributes attributes, bool idefObject = false)
        {
            if (geometry == null || !geometry.IsValid) return Guid.Empty;
            var a = attributes?.Duplicate() ?? new ObjectAttributes();
            if (a.ObjectId == Guid.Empty || Items.Any(o => o.Id == a.ObjectId)) a.ObjectId = Guid.NewGuid();
            a.IsInstanceDefinitionObject = idefObject;
            Items.Add(new File3dmObject(a, geometry.Duplicate()));
            return a.ObjectId;
        }

        internal static TextEntity MakeText(string text, Plane plane, double height, string fontName, TextJustification justification) =>
            new TextEntity { PlainText = text, Plane = plane, TextHeight = height, Font = new Rhino.DocObjects.Font(fontName), Justification = justification };
        // Rhino's AddLeader takes the current dimension style, which the leader then keeps.
        internal static Leader MakeLeader(string text, Plane plane, IEnumerable<Point2d> points, DimensionStyle style = null) =>
            new Leader { PlainText = text, Plane = plane, Points2D = points?.ToArray(), ParentDimensionStyle = style };

        public Guid AddPoint(Point3d point, ObjectAttributes attributes) => AddObject(new Rhino.Geometry.Point(point), attributes);
        public Guid AddPointCloud(PointCloud cloud, ObjectAttributes attributes) => AddObject(cloud, attributes);
        public Guid AddCurve(Curve curve, ObjectAttributes attributes) => AddObject(curve, attributes);
        public Guid AddSurface(Surface surface, ObjectAttributes attributes) => AddObject(surface, attributes);
        public Guid AddExtrusion(Extrusion extrusion, ObjectAttributes attributes) => AddObject(extrusion, attributes);
        public Guid AddBrep(Brep brep, ObjectAttributes attributes) => AddObject(brep, attributes);
        public Guid AddMesh(Mesh mesh, ObjectAttributes attributes) => AddObject(mesh, attributes);
        public Guid AddHatch(Hatch hatch, ObjectAttributes attributes) => AddObject(hatch, attributes);
        public Guid AddTextDot(TextDot dot, ObjectAttributes attributes) => AddObject(dot, attributes);
        public Guid AddLinearDimension(LinearDimension dimension, ObjectAttributes attributes) => AddObject(dimension, attributes);
        /// <summary>
        /// The bold and italic arguments are ignored in this stub, so the text's font keeps only
        /// its face name; RhinoCommon applies them to the font of the text it adds.
        /// </summary>
        public Guid AddText(string text, Plane plane, double height, string fontName, bool bold, bool italic, TextJustification justification, ObjectAttributes attributes) =>
            AddObject(MakeText(text, plane, height, fontName, justification), attributes);
        public Guid AddLeader(string text, Plane plane, IEnumerable<Point2d> points, ObjectAttributes attributes) =>
            AddObject(MakeLeader(text, plane, points), attributes);

        public IEnumerator<File3dmObject> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class File3dmLayerTable : IEnumerable<Layer>
    {
        readonly List<Layer> items = new List<Layer>();
        public int Count => items.Count;
        public void Add(Layer layer) { var l = layer.Copy(); l.Doc = null; l.File = this; l.Index = items.Count; items.Add(l); }
        public Layer FindIndex(int index) => index >= 0 && index < items.Count ? items[index] : null;
        internal string FullPath(Layer l)
        {
            var parent = items.FirstOrDefault(p => p.Id == l.ParentLayerId && l.ParentLayerId != Guid.Empty);
            return parent == null ? l.Name : FullPath(parent) + Layer.PathSeparator + l.Name;
        }
        public IEnumerator<Layer> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class File3dmInstanceDefinitionTable : IEnumerable<InstanceDefinitionGeometry>
    {
        readonly List<InstanceDefinitionGeometry> items = new List<InstanceDefinitionGeometry>();
        public int Count => items.Count;
        internal void Add(InstanceDefinitionGeometry d) => items.Add(d);
        public IEnumerator<InstanceDefinitionGeometry> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Rhino.Geometry
{
    // A block definition as a file holds it: a name and the ids of its member objects.
    public class InstanceDefinitionGeometry
    {
        internal readonly List<Guid> ObjectIds = new List<Guid>();
        public Guid Id { get; internal set; } = Guid.NewGuid();
        public string Name { get; internal set; } = "";
        public string Description { get; internal set; } = "";
        public Guid[] GetObjectIds() => ObjectIds.ToArray();
    }
}
