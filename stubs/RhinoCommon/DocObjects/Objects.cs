// Stand-in for Rhino's SDK (RhinoCommon): document objects, object references and enumerator settings.
using System;
using Rhino.Geometry;

namespace Rhino.DocObjects
{
    public class RhinoObject
    {
        internal ObjectAttributes committed;
        ObjectAttributes edited;
        internal GeometryBase geometry;
        GeometryBase handed;

        internal RhinoObject() { }

        internal static RhinoObject Create(GeometryBase geometry)
        {
            RhinoObject o;
            if (geometry is InstanceReferenceGeometry) o = new InstanceObject();
            else if (geometry is TextEntity) o = new TextObject();
            else if (geometry is TextDot) o = new TextDotObject();
            else if (geometry is Hatch) o = new HatchObject();
            else if (geometry is LinearDimension) o = new LinearDimensionObject();
            else if (geometry is AngularDimension) o = new AngularDimensionObject();
            else if (geometry is RadialDimension) o = new RadialDimensionObject();
            else o = new RhinoObject();
            o.geometry = geometry;
            return o;
        }

        public RhinoDoc Document { get; internal set; }
        // As in Rhino, changing the geometry handed out leaves the document's until CommitChanges,
        // which takes the copy handed out last.
        public GeometryBase Geometry
        {
            get { return handed = geometry?.Duplicate(); }
            internal set { geometry = value; handed = null; }
        }
        public Guid Id => committed.ObjectId;
        public ObjectType ObjectType => geometry == null ? ObjectType.None : geometry.ObjectType;
        public bool IsDeleted { get; internal set; }
        /// <summary>
        /// Fixed at false in this stub, whereas in RhinoCommon an object from a reference model,
        /// such as a worksession file, is a reference object.
        /// </summary>
        public bool IsReference => false;
        internal bool Selected;
        public string Name => committed.Name;

        // The attributes handed out can be edited; the document takes them with CommitChanges, and
        // they stay the ones handed out, so later edits to them commit too.
        public ObjectAttributes Attributes
        {
            get { return edited ?? (edited = committed.Duplicate()); }
            set { edited = value?.Duplicate(); }
        }

        public bool CommitChanges()
        {
            if (Document == null || IsDeleted) return false;
            if (handed != null) { geometry = handed; handed = null; }
            if (edited != null) { var a = edited; bool ok = Document.Objects.ModifyAttributes(this, a, false); edited = a; return ok; }
            return true;
        }

        internal void ResetEdits() { edited = null; }
        public GeometryBase DuplicateGeometry() => geometry?.Duplicate();

        public override string ToString() => ObjectType + " " + Id;
    }

    public class InstanceObject : RhinoObject
    {
        InstanceReferenceGeometry Ref => geometry as InstanceReferenceGeometry;
        public InstanceDefinition InstanceDefinition => Document?.InstanceDefinitions.FindIdAny(Ref.ParentIdefId);
        public Transform InstanceXform => Ref.Xform;
    }

    public class TextObject : RhinoObject { }

    public class TextDotObject : RhinoObject { }

    public class HatchObject : RhinoObject
    {
        public Hatch HatchGeometry => Geometry as Hatch;
    }

    public class LinearDimensionObject : RhinoObject { }
    public class AngularDimensionObject : RhinoObject { }
    public class RadialDimensionObject : RhinoObject { }

    public class ObjRef
    {
        readonly RhinoObject obj;
        public ObjRef(Guid id) { ObjectId = id; obj = RhinoDoc.ActiveDoc?.Objects.FindId(id); }
        public ObjRef(RhinoObject rhinoObject) { obj = rhinoObject; ObjectId = rhinoObject == null ? Guid.Empty : rhinoObject.Id; }
        public Guid ObjectId { get; }
        public RhinoObject Object() => obj;
        public GeometryBase Geometry() => obj?.Geometry;
    }

    public class ObjectEnumeratorSettings
    {
        public bool NormalObjects { get; set; } = true;
        public bool LockedObjects { get; set; } = true;
        public bool HiddenObjects { get; set; }
        public bool ActiveObjects { get; set; } = true;
        public bool ReferenceObjects { get; set; } = true;
        public bool VisibleFilter { get; set; }
        public bool IncludeLights { get; set; }
        public ObjectType ObjectTypeFilter { get; set; } = ObjectType.AnyObject;

        internal bool Accepts(RhinoObject o)
        {
            if (o.IsDeleted || !ActiveObjects) return false;
            // Nothing is locked here: an object is hidden (Visible off) or normal.
            var a = o.committed;
            if (!a.Visible ? !HiddenObjects : !NormalObjects) return false;
            if (VisibleFilter && (!a.Visible || o.Document?.Layers.LiveAt(a.LayerIndex)?.IsVisible == false)) return false;
            if ((o.ObjectType & ObjectTypeFilter) == 0 && ObjectTypeFilter != ObjectType.AnyObject) return false;
            return true;
        }
    }
}
