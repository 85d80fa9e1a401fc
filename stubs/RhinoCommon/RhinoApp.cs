// Stand-in for Rhino's SDK (RhinoCommon): the application; RunScript carries out only the command lines
// the plug-in sends (-Insert, SelNone, SelLast, Delete, -BlockManager, -Export, -ExportWithOrigin).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;

namespace Rhino
{
    public static class RhinoApp
    {
        /// <summary>
        /// Goes to the console here; Rhino prints the message in its command-line window.
        /// </summary>
        public static void WriteLine(string message) => Console.WriteLine(message);
        public static bool Visible => false;

        public static bool RunScript(string script, bool echo)
        {
            var doc = RhinoDoc.ActiveDoc;
            var t = Tokens(script);
            if (t.Count == 0) return false;
            string cmd = t[0].TrimStart('_', '-').ToLowerInvariant();
            var args = t.Skip(1).Where(a => !a.Equals("enter", StringComparison.OrdinalIgnoreCase)).ToList();
            Commands.Command.running = true;
            doc.Objects.InCommand = true;
            try
            {
                switch (cmd)
                {
                    case "selnone": doc.Objects.UnselectAll(); return true;
                    case "sellast": doc.Objects.UnselectAll(); doc.Objects.Select(doc.Objects.LastCreated); return true;
                    case "delete": doc.Objects.Delete(doc.Objects.Selected.Select(o => o.Id), true); return true;
                    case "insert": doc.Objects.LastCreated.Clear(); return Insert(doc, args);
                    case "blockmanager": return BlockManager(doc, args);
                    case "export": return args.Count > 0 && Export(doc, doc.Objects.Selected, args[0], Transform.Identity);
                    case "exportwithorigin":
                        if (args.Count < 2 || !TryPoint(args[0], out Point3d origin)) return false;
                        return Export(doc, doc.Objects.Selected, args.Last(), Transform.Translation(Point3d.Origin - origin));
                    default: return false;
                }
            }
            finally
            {
                Commands.Command.running = false;
                doc.Objects.InCommand = false;
            }
        }

        static List<string> Tokens(string s)
        {
            var list = new List<string>();
            var sb = new StringBuilder();
            bool quoted = false, any = false;
            foreach (char c in s ?? "")
            {
                if (c == '"') { quoted = !quoted; any = true; }
                else if (char.IsWhiteSpace(c) && !quoted) { if (any) list.Add(sb.ToString()); sb.Clear(); any = false; }
                else { sb.Append(c); any = true; }
            }
            if (any) list.Add(sb.ToString());
            return list;
        }

        static bool TryPoint(string s, out Point3d p)
        {
            p = Point3d.Origin;
            var c = s.Split(',');
            if (c.Length != 3) return false;
            var v = new double[3];
            for (int i = 0; i < 3; i++)
                if (!double.TryParse(c[i], NumberStyles.Float, CultureInfo.InvariantCulture, out v[i]) &&
                    !double.TryParse(c[i], NumberStyles.Float, CultureInfo.CurrentCulture, out v[i])) return false;
            p = new Point3d(v[0], v[1], v[2]);
            return true;
        }

        static bool IsPath(string a) => a.EndsWith(".3dm", StringComparison.OrdinalIgnoreCase) || a.Contains("/") || a.Contains("\\");

        // -Insert [File Linked ...] "path" Block x,y,z scale rotation: defines the file as a block
        // named after it (linked when "L" comes before the path) and places one instance.
        static bool Insert(RhinoDoc doc, List<string> args)
        {
            int pi = args.FindIndex(IsPath);
            if (pi < 0) return false;
            string path = args[pi];
            bool linked = args.Take(pi).Any(a => a.Equals("L", StringComparison.OrdinalIgnoreCase));
            var rest = args.Skip(pi + 1).Where(a => !a.Equals("B", StringComparison.OrdinalIgnoreCase)).ToList();
            Point3d at = Point3d.Origin;
            double scale = 1, angle = 0;
            if (rest.Count > 0 && !TryPoint(rest[0], out at)) return false;
            if (rest.Count > 1) double.TryParse(rest[1], NumberStyles.Float, CultureInfo.InvariantCulture, out scale);
            if (rest.Count > 2) double.TryParse(rest[2], NumberStyles.Float, CultureInfo.InvariantCulture, out angle);
            string name = Path.GetFileNameWithoutExtension(path);
            var def = doc.InstanceDefinitions.Find(name);
            if (def == null)
            {
                var file = File3dm.Read(path);
                if (file == null) return false;
                def = DefineFromFile(doc, file, name, null);
                if (def == null) return false;
            }
            if (linked) { def.UpdateType = InstanceDefinitionUpdateType.Linked; def.SourceArchive = path; }
            var xf = Transform.Translation(at - Point3d.Origin) * Transform.Rotation(angle * Math.PI / 180, Vector3d.ZAxis, Point3d.Origin) * Transform.Scale(Point3d.Origin, scale);
            return doc.Objects.AddInstanceObject(def.Index, xf, doc.CreateDefaultAttributes()) != Guid.Empty;
        }

        // Builds (or, given target, rewrites) a block from a file's top-level objects; blocks nested in
        // the file become blocks of the document too, and the file's layers are added by full path.
        static InstanceDefinition DefineFromFile(RhinoDoc doc, File3dm file, string name, InstanceDefinition target)
        {
            var idefMap = new Dictionary<Guid, Guid>();
            foreach (var fd in file.AllInstanceDefinitions)
            {
                var existing = doc.InstanceDefinitions.Find(fd.Name);
                if (existing == null)
                {
                    var members = fd.GetObjectIds().Select(id => file.Objects.FirstOrDefault(o => o.Id == id)).Where(o => o != null).ToList();
                    int i = doc.InstanceDefinitions.Add(fd.Name, fd.Description, Point3d.Origin,
                        members.Select(o => o.Geometry), members.Select(o => MapAttributes(doc, file, o.Attributes)));
                    if (i < 0) continue;
                    existing = doc.InstanceDefinitions[i];
                }
                idefMap[fd.Id] = existing.Id;
            }
            var top = file.Objects.Where(o => !o.Attributes.IsInstanceDefinitionObject).ToList();
            var geos = top.Select(o => Remap(o.Geometry, idefMap)).ToList();
            var atts = top.Select(o => MapAttributes(doc, file, o.Attributes)).ToList();
            if (target != null)
                return doc.InstanceDefinitions.ModifyGeometry(target.Index, geos, atts) ? target : null;
            int index = doc.InstanceDefinitions.Add(name, name, Point3d.Origin, geos, atts);
            return index < 0 ? null : doc.InstanceDefinitions[index];
        }

        static GeometryBase Remap(GeometryBase g, Dictionary<Guid, Guid> idefMap) =>
            g is InstanceReferenceGeometry r && idefMap.TryGetValue(r.ParentIdefId, out Guid id) ? new InstanceReferenceGeometry(id, r.Xform) : g;

        static ObjectAttributes MapAttributes(RhinoDoc doc, File3dm file, ObjectAttributes a)
        {
            var b = a.Duplicate();
            var fl = file.AllLayers.FindIndex(a.LayerIndex);
            b.LayerIndex = fl == null ? doc.Layers.CurrentLayerIndex : EnsureLayer(doc, file, fl);
            return b;
        }

        static int EnsureLayer(RhinoDoc doc, File3dm file, Layer fl)
        {
            string path = file.AllLayers.FullPath(fl);
            int index = doc.Layers.FindByFullPath(path, -1);
            if (index >= 0) return index;
            var parent = file.AllLayers.FirstOrDefault(p => p.Id == fl.ParentLayerId && fl.ParentLayerId != Guid.Empty);
            var l = fl.Copy();
            l.ParentLayerId = parent == null ? Guid.Empty : doc.Layers[EnsureLayer(doc, file, parent)].Id;
            index = doc.Layers.Add(l);
            return index < 0 ? doc.Layers.CurrentLayerIndex : index;
        }

        // -BlockManager Export name path | Properties name ... Embed | Properties name ... path (link to the file).
        static bool BlockManager(RhinoDoc doc, List<string> args)
        {
            if (args.Count < 2) return false;
            var def = doc.InstanceDefinitions.Find(args[1]);
            if (def == null) return false;
            string path = args.Skip(2).FirstOrDefault(IsPath);
            if (args[0].Equals("E", StringComparison.OrdinalIgnoreCase))
            {
                if (path == null) return false;
                var file = new File3dm();
                var layers = new Dictionary<int, int>();
                foreach (var o in def.GetObjects()) AddToFile(doc, file, o.geometry, o.committed, layers, false);
                return file.Write(path, 5);
            }
            if (!args[0].Equals("P", StringComparison.OrdinalIgnoreCase)) return false;
            if (path != null)
            {
                var file = File3dm.Read(path);
                if (file == null) return false;
                if (DefineFromFile(doc, file, def.Name, def) == null) return false;
                def.UpdateType = InstanceDefinitionUpdateType.Linked;
                def.SourceArchive = path;
                return true;
            }
            if (args.Skip(2).Any(a => a.Equals("E", StringComparison.OrdinalIgnoreCase)))
            {
                def.UpdateType = InstanceDefinitionUpdateType.Static;
                def.SourceArchive = "";
                return true;
            }
            return false;
        }

        // Writes the objects (moved by xform) with their layers and the blocks they use.
        static bool Export(RhinoDoc doc, List<RhinoObject> objects, string path, Transform xform)
        {
            if (objects.Count == 0 || string.IsNullOrEmpty(path)) return false;
            var file = new File3dm();
            var layers = new Dictionary<int, int>();
            foreach (var o in objects)
            {
                var g = o.geometry.Duplicate();
                g.Transform(xform);
                AddToFile(doc, file, g, o.committed, layers, false);
            }
            return file.Write(path, 5);
        }

        static void AddToFile(RhinoDoc doc, File3dm file, GeometryBase g, ObjectAttributes a, Dictionary<int, int> layers, bool idefObject)
        {
            var b = a.Duplicate();
            b.LayerIndex = FileLayer(doc, file, a.LayerIndex, layers);
            if (g is InstanceReferenceGeometry r && !file.AllInstanceDefinitions.Any(d => d.Id == r.ParentIdefId))
            {
                var def = doc.InstanceDefinitions.Find(r.ParentIdefId, false);
                if (def != null)
                {
                    var fd = new InstanceDefinitionGeometry { Id = def.Id, Name = def.Name, Description = def.Description };
                    file.AllInstanceDefinitions.Add(fd);
                    foreach (var m in def.GetObjects())
                    {
                        var before = file.Objects.Count;
                        AddToFile(doc, file, m.geometry, m.committed, layers, true);
                        if (file.Objects.Count > before) fd.ObjectIds.Add(file.Objects.Items.Last().Id);
                    }
                }
            }
            file.Objects.AddObject(g, b, idefObject);
        }

        static int FileLayer(RhinoDoc doc, File3dm file, int docIndex, Dictionary<int, int> layers)
        {
            if (layers.TryGetValue(docIndex, out int fi)) return fi;
            var l = doc.Layers.LiveAt(docIndex);
            if (l == null) return -1;
            if (l.ParentLayerId != Guid.Empty)
            {
                var p = doc.Layers.FindIdLive(l.ParentLayerId);
                if (p != null) FileLayer(doc, file, p.Index, layers);
            }
            file.AllLayers.Add(l);
            return layers[docIndex] = file.AllLayers.Count - 1;
        }
    }
}
