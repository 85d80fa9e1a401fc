// Stand-in for Rhino's SDK (RhinoCommon): the document's object table, kept in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace Rhino.DocObjects.Tables
{
    public class ObjectTable : IEnumerable<RhinoObject>
    {
        readonly RhinoDoc doc;
        readonly List<RhinoObject> all = new List<RhinoObject>();
        internal List<Guid> LastCreated = new List<Guid>();
        internal bool InCommand;
        internal ObjectTable(RhinoDoc doc) { this.doc = doc; }
        internal IEnumerable<RhinoObject> Live => all.Where(o => !o.IsDeleted);

        public Guid Add(GeometryBase geometry, ObjectAttributes attributes)
        {
            if (geometry == null || !geometry.IsValid) return Guid.Empty;
            var o = RhinoObject.Create(geometry.Duplicate());
            var a = attributes?.Duplicate() ?? doc.CreateDefaultAttributes();
            if (a.ObjectId == Guid.Empty || all.Any(x => x.Id == a.ObjectId)) a.ObjectId = Guid.NewGuid();
            a.IsInstanceDefinitionObject = false;
            if (doc.Layers.LiveAt(a.LayerIndex) == null) a.LayerIndex = doc.Layers.CurrentLayerIndex;
            o.committed = a;
            o.Document = doc;
            all.Add(o);
            if (!InCommand) LastCreated.Clear();
            LastCreated.Add(o.Id);
            RhinoDoc.OnAdd(doc, o);
            return o.Id;
        }

        public Guid AddPoint(Point3d point, ObjectAttributes attributes) => Add(new Rhino.Geometry.Point(point), attributes);
        public Guid AddPointCloud(PointCloud cloud, ObjectAttributes attributes) => Add(cloud, attributes);
        public Guid AddCurve(Curve curve, ObjectAttributes attributes) => Add(curve, attributes);
        public Guid AddLine(Line line, ObjectAttributes attributes) => Add(new LineCurve(line), attributes);
        public Guid AddArc(Arc arc, ObjectAttributes attributes) => Add(new ArcCurve(arc), attributes);
        public Guid AddSurface(Surface surface, ObjectAttributes attributes) => Add(surface, attributes);
        public Guid AddExtrusion(Extrusion extrusion, ObjectAttributes attributes) => Add(extrusion, attributes);
        public Guid AddBrep(Brep brep, ObjectAttributes attributes) => Add(brep, attributes);
        public Guid AddMesh(Mesh mesh, ObjectAttributes attributes) => Add(mesh, attributes);
        public Guid AddHatch(Hatch hatch, ObjectAttributes attributes) => Add(hatch, attributes);
        public Guid AddTextDot(TextDot dot, ObjectAttributes attributes) => Add(dot, attributes);
        public Guid AddTextDot(string text, Point3d location, ObjectAttributes attributes) => Add(new TextDot(text, location), attributes);
        public Guid AddText(TextEntity text, ObjectAttributes attributes) => Add(text, attributes);
        /// <summary>
        /// The bold and italic arguments are ignored here, so the text takes only the named font,
        /// whereas RhinoCommon applies them to the text's font.
        /// </summary>
        public Guid AddText(string text, Plane plane, double height, string fontName, bool bold, bool italic, TextJustification justification, ObjectAttributes attributes) =>
            Add(FileIO.File3dmObjectTable.MakeText(text, plane, height, fontName, justification), attributes);
        public Guid AddLeader(string text, Plane plane, IEnumerable<Point2d> points, ObjectAttributes attributes) =>
            Add(FileIO.File3dmObjectTable.MakeLeader(text, plane, points, doc.DimStyles.Current), attributes);
        public Guid AddLinearDimension(LinearDimension dimension, ObjectAttributes attributes) => Add(dimension, attributes);
        public Guid AddAngularDimension(AngularDimension dimension, ObjectAttributes attributes) => Add(dimension, attributes);
        public Guid AddRadialDimension(RadialDimension dimension, ObjectAttributes attributes) => Add(dimension, attributes);

        public Guid AddInstanceObject(int instanceDefinitionIndex, Transform instanceXform, ObjectAttributes attributes)
        {
            if (instanceDefinitionIndex < 0 || instanceDefinitionIndex >= doc.InstanceDefinitions.Count) return Guid.Empty;
            var d = doc.InstanceDefinitions[instanceDefinitionIndex];
            if (d.IsDeleted) return Guid.Empty;
            return Add(new InstanceReferenceGeometry(d.Id, instanceXform), attributes);
        }

        public RhinoObject Find(Guid objectId) => FindId(objectId);
        // As in Rhino, the objects of live block definitions are found by id too.
        public RhinoObject FindId(Guid id) => id == Guid.Empty ? null :
            Live.FirstOrDefault(o => o.Id == id) ?? doc.InstanceDefinitions.Live.SelectMany(d => d.Objects).FirstOrDefault(o => o.Id == id);

        public RhinoObject[] FindByFilter(ObjectEnumeratorSettings filter) => GetObjectList(filter).ToArray();
        public IEnumerable<RhinoObject> GetObjectList(ObjectEnumeratorSettings settings) =>
            all.Where(o => (settings ?? new ObjectEnumeratorSettings()).Accepts(o)).ToList();
        public RhinoObject[] FindByLayer(Layer layer) =>
            layer == null ? new RhinoObject[0] : Live.Where(o => o.committed.LayerIndex == layer.Index).ToArray();

        // key and value may hold * and ? wildcards.
        public RhinoObject[] FindByUserString(string key, string value, bool caseSensitive, bool searchGeometry, bool searchAttributes, ObjectEnumeratorSettings filter)
        {
            bool Match(System.Collections.Specialized.NameValueCollection c)
            {
                foreach (string k in c.AllKeys)
                    if (RhinoDoc.Like(k, key, caseSensitive) && RhinoDoc.Like(c[k], value, caseSensitive)) return true;
                return false;
            }
            return GetObjectList(filter).Where(o =>
                (searchAttributes && Match(o.committed.GetUserStrings())) ||
                (searchGeometry && o.geometry != null && Match(o.geometry.GetUserStrings()))).ToArray();
        }

        public bool ModifyAttributes(RhinoObject obj, ObjectAttributes newAttributes, bool quiet)
        {
            if (obj == null || newAttributes == null || obj.IsDeleted || obj.Document != doc) return false;
            var old = obj.committed;
            var a = newAttributes.Duplicate();
            a.ObjectId = old.ObjectId;
            a.IsInstanceDefinitionObject = old.IsInstanceDefinitionObject;
            obj.committed = a;
            obj.ResetEdits();
            RhinoDoc.OnModify(doc, obj, old, a);
            return true;
        }
        public bool ModifyAttributes(Guid objectId, ObjectAttributes newAttributes, bool quiet) => ModifyAttributes(FindId(objectId), newAttributes, quiet);

        public bool Delete(RhinoObject obj, bool quiet)
        {
            if (obj == null || obj.IsDeleted || obj.Document != doc || obj.committed.IsInstanceDefinitionObject) return false;
            obj.IsDeleted = true;
            obj.Selected = false;
            RhinoDoc.OnDelete(doc, obj);
            return true;
        }
        // Nothing here is locked or hidden from deletion, so ignoreModes changes nothing.
        public bool Delete(RhinoObject obj, bool quiet, bool ignoreModes) => Delete(obj, quiet);
        public bool Delete(Guid objectId, bool quiet) => Delete(FindId(objectId), quiet);
        public bool Delete(ObjRef objref, bool quiet) => Delete(objref?.Object(), quiet);
        public int Delete(IEnumerable<Guid> objectIds, bool quiet) => objectIds == null ? 0 : objectIds.ToList().Count(id => Delete(id, quiet));

        public bool Undelete(RhinoObject obj)
        {
            if (obj == null || !obj.IsDeleted || obj.Document != doc) return false;
            obj.IsDeleted = false;
            RhinoDoc.OnUndelete(doc, obj);
            return true;
        }

        public Guid Duplicate(Guid objectId)
        {
            var o = FindId(objectId);
            if (o == null) return Guid.Empty;
            var a = o.committed.Duplicate();
            a.ObjectId = Guid.Empty;
            return Add(o.geometry, a);
        }

        // With deleteOriginal the object keeps its id and takes the transformed geometry.
        public Guid Transform(Guid objectId, Transform xform, bool deleteOriginal)
        {
            var o = FindId(objectId);
            if (o == null || o.geometry == null) return Guid.Empty;
            var g = o.geometry.Duplicate();
            if (!g.Transform(xform)) return Guid.Empty;
            if (deleteOriginal)
            {
                // Replacing in place reads to listeners as a delete followed by an add.
                RhinoDoc.OnDelete(doc, o);
                o.Geometry = g;
                RhinoDoc.OnAdd(doc, o);
                return o.Id;
            }
            var a = o.committed.Duplicate();
            a.ObjectId = Guid.Empty;
            return Add(g, a);
        }

        // Hidden means attributes with Visible off; nothing here locks objects.
        public bool Show(RhinoObject obj, bool ignoreLayerMode)
        {
            if (obj == null || obj.IsDeleted) return false;
            if (obj.committed.Visible) return true;
            var a = obj.committed.Duplicate();
            a.Visible = true;
            return ModifyAttributes(obj, a, true);
        }
        public bool Show(Guid objectId, bool ignoreLayerMode) => Show(FindId(objectId), ignoreLayerMode);
        /// <summary>
        /// Unlock changes nothing in this stub and only reports whether the object exists and is
        /// not deleted, whereas RhinoCommon's Unlock takes the object out of the locked mode.
        /// </summary>
        public bool Unlock(RhinoObject obj, bool ignoreLayerMode) => obj != null && !obj.IsDeleted;
        public bool Unlock(Guid objectId, bool ignoreLayerMode) => Unlock(FindId(objectId), ignoreLayerMode);

        public bool Select(Guid objectId, bool select)
        {
            var o = FindId(objectId);
            if (o == null || (select && !o.committed.Visible)) return false;
            o.Selected = select;
            return true;
        }
        public bool Select(Guid objectId) => Select(objectId, true);
        public int Select(IEnumerable<Guid> objectIds, bool select) => objectIds == null ? 0 : objectIds.Count(id => Select(id, select));
        public int Select(IEnumerable<Guid> objectIds) => Select(objectIds, true);
        public int UnselectAll()
        {
            int n = 0;
            foreach (var o in all.Where(o => o.Selected)) { o.Selected = false; n++; }
            return n;
        }
        internal List<RhinoObject> Selected => Live.Where(o => o.Selected).ToList();

        public IEnumerator<RhinoObject> GetEnumerator() => Live.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
