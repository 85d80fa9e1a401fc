// Stand-in for Grasshopper's SDK: goo interfaces and the generic goo bases holding a value.
using System;
using System.Drawing;
using GH_IO;
using GH_IO.Serialization;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    public interface IGH_BakeAwareData
    {
        bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid);
    }

    public interface IGH_PreviewData
    {
        BoundingBox ClippingBox { get; }
        void DrawViewportWires(GH_PreviewWireArgs args);
        void DrawViewportMeshes(GH_PreviewMeshArgs args);
    }

    public class GH_PreviewWireArgs
    {
        public GH_PreviewWireArgs(Rhino.Display.DisplayPipeline pipeline, Color color, int thickness)
        {
            Pipeline = pipeline; Color = color; Thickness = thickness;
        }
        public Rhino.Display.DisplayPipeline Pipeline { get; private set; }
        public Color Color { get; private set; }
        public int Thickness { get; private set; }
    }

    public class GH_PreviewMeshArgs
    {
        public GH_PreviewMeshArgs(Rhino.Display.DisplayPipeline pipeline, Rhino.Display.DisplayMaterial material)
        {
            Pipeline = pipeline; Material = material;
        }
        public Rhino.Display.DisplayPipeline Pipeline { get; private set; }
        public Rhino.Display.DisplayMaterial Material { get; private set; }
    }
}

namespace Grasshopper.Kernel.Types
{
    public interface IGH_GooProxy { }

    public interface IGH_Goo : GH_ISerializable
    {
        bool IsValid { get; }
        string IsValidWhyNot { get; }
        string TypeName { get; }
        string TypeDescription { get; }
        IGH_Goo Duplicate();
        IGH_GooProxy EmitProxy();
        bool CastFrom(object source);
        bool CastTo<T>(out T target);
        object ScriptVariable();
        string ToString();
    }

    public interface IGH_GeometricGoo : IGH_Goo
    {
        BoundingBox Boundingbox { get; }
        Guid ReferenceID { get; set; }
        bool IsReferencedGeometry { get; }
        bool IsGeometryLoaded { get; }
        void ClearCaches();
        IGH_GeometricGoo DuplicateGeometry();
        BoundingBox GetBoundingBox(Transform xform);
        IGH_GeometricGoo Transform(Transform xform);
        IGH_GeometricGoo Morph(SpaceMorph xmorph);
        bool LoadGeometry();
        bool LoadGeometry(RhinoDoc doc);
    }

    public abstract class GH_Goo<T> : IGH_Goo
    {
        protected T m_value;
        protected GH_Goo() { }
        protected GH_Goo(T internal_data) { m_value = internal_data; }
        protected GH_Goo(GH_Goo<T> other) { if (other != null) m_value = other.m_value; }

        public virtual T Value { get { return m_value; } set { m_value = value; } }
        public virtual bool IsValid { get { return m_value != null; } }
        public virtual string IsValidWhyNot { get { return IsValid ? string.Empty : "Invalid " + TypeName; } }
        public virtual string TypeName { get { return typeof(T).Name; } }
        public virtual string TypeDescription { get { return TypeName; } }
        public abstract IGH_Goo Duplicate();
        public override string ToString() { return m_value == null ? "Null" : m_value.ToString(); }
        public virtual IGH_GooProxy EmitProxy() { return null; }
        public virtual object ScriptVariable() { return m_value; }

        // Takes a value of T itself, or the value of goo holding a T.
        public virtual bool CastFrom(object source)
        {
            if (source is T t) { m_value = t; return true; }
            if (source is GH_Goo<T> g) { m_value = g.m_value; return true; }
            return false;
        }

        // Gives the value when Q can hold it, or this goo itself.
        public virtual bool CastTo<Q>(ref Q target)
        {
            if (m_value is Q q) { target = q; return true; }
            if (this is Q self) { target = self; return true; }
            return false;
        }

        bool IGH_Goo.CastTo<Q>(out Q target)
        {
            target = default(Q);
            return CastTo(ref target);
        }

        // The in-memory archive keeps the value itself (geometry as a copy), so Write/Read round-trip.
        public virtual bool Write(GH_IWriter writer)
        {
            if (writer is GH_Chunk chunk) chunk.SetItem("GooValue", m_value is GeometryBase g ? g.Duplicate() : (object)m_value);
            return true;
        }
        public virtual bool Read(GH_IReader reader)
        {
            object v = (reader as GH_Chunk)?.GetItem("GooValue");
            if (v is GeometryBase g) v = g.Duplicate();
            if (v is T t) m_value = t;
            return true;
        }
    }

    public abstract class GH_GeometricGoo<T> : GH_Goo<T>, IGH_GeometricGoo
    {
        private Guid m_refId;
        protected GH_GeometricGoo() { }
        protected GH_GeometricGoo(T internal_data) : base(internal_data) { }
        protected GH_GeometricGoo(GH_GeometricGoo<T> other) : base(other) { if (other != null) m_refId = other.m_refId; }

        public virtual Guid ReferenceID { get { return m_refId; } set { m_refId = value; } }
        public virtual bool IsReferencedGeometry { get { return ReferenceID != Guid.Empty; } }
        public virtual bool IsGeometryLoaded { get { return m_value != null; } }

        public virtual BoundingBox Boundingbox
        {
            get { return m_value is GeometryBase g ? g.GetBoundingBox(true) : BoundingBox.Empty; }
        }

        public virtual BoundingBox GetBoundingBox(Transform xform)
        {
            BoundingBox box = Boundingbox;
            if (box.IsValid) box.Transform(xform);
            return box;
        }

        // Referenced goo forgets its geometry; LoadGeometry fetches it again.
        public virtual void ClearCaches()
        {
            if (IsReferencedGeometry) m_value = default(T);
        }

        public virtual IGH_GeometricGoo DuplicateGeometry()
        {
            var copy = (GH_GeometricGoo<T>)MemberwiseClone();
            if (m_value is GeometryBase g) copy.m_value = (T)(object)g.Duplicate();
            return copy;
        }

        public override IGH_Goo Duplicate() { return DuplicateGeometry(); }

        // Transforms held Rhino geometry in place and returns this goo, which then no longer counts as referenced.
        public virtual IGH_GeometricGoo Transform(Transform xform)
        {
            if (m_value is GeometryBase g) g.Transform(xform);
            ReferenceID = Guid.Empty;
            return this;
        }

        // Morphing needs a geometry kernel: nothing is morphed and null is returned.
        public virtual IGH_GeometricGoo Morph(SpaceMorph xmorph) { return null; }

        public virtual bool LoadGeometry() { return LoadGeometry(RhinoDoc.ActiveDoc); }

        // Fetches the geometry of the referenced document object when it fits T.
        public virtual bool LoadGeometry(RhinoDoc doc)
        {
            if (!IsReferencedGeometry || doc == null) return false;
            RhinoObject obj = doc.Objects.Find(ReferenceID);
            if (obj == null || obj.Geometry == null) return false;
            return CastFrom(obj.Geometry.Duplicate());
        }

        // Accepts T, goo of T, and a Guid (or GH_Guid) of a document object, which it then references.
        public override bool CastFrom(object source)
        {
            if (source is GH_Guid gg) source = gg.Value;
            if (source is Guid id)
            {
                RhinoObject obj = id == Guid.Empty ? null : RhinoDoc.ActiveDoc?.Objects.Find(id);
                if (obj == null || obj.Geometry == null || !CastFrom(obj.Geometry.Duplicate())) return false;
                ReferenceID = id;
                return true;
            }
            if (source is IGH_GeometricGoo other && !(source is GH_Goo<T>))
            {
                object inner = (other as IGH_Goo).ScriptVariable();
                if (inner != null && inner != source && CastFrom(inner)) { ReferenceID = other.ReferenceID; return true; }
                return false;
            }
            return base.CastFrom(source);
        }

        public override bool Write(GH_IWriter writer)
        {
            base.Write(writer);
            writer.SetGuid("RefID", ReferenceID);
            return true;
        }
        public override bool Read(GH_IReader reader)
        {
            base.Read(reader);
            Guid id = Guid.Empty;
            if (reader.TryGetGuid("RefID", ref id)) ReferenceID = id;
            return true;
        }
    }
}
