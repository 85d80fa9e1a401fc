/*
 * Base class for geometry values that wrap a RhinoCommon GeometryBase in m_value and track an
 * optional Rhino object reference in m_ref_guid. Each value draws itself through a list of child
 * preview objects. Subclasses implement SetPreviewData to fill previewData; the draw methods call
 * it lazily when the list is empty, and Transform rebuilds it after moving the geometry. Any
 * transform clears the reference, and the reference GUID round-trips through Write and Read under
 * the "RefID" key.
 */
using System;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino;
using GH_IO.Serialization;
using System.Collections.Generic;

namespace Selreto
{
    public abstract class EF_GeometricGoo<T> : GH_GeometricGoo<T>, IEF_GeometricGoo, IGH_BakeAwareData, IGH_PreviewData where T : GeometryBase
    {

        protected Guid m_ref_guid;
        /// <summary>
        /// Filled by SetPreviewData and drawn in list order; null entries are skipped when drawing.
        /// </summary>
        public List<IGH_PreviewData> previewData { get; set; }

        public EF_GeometricGoo()
        {
            this.ReferenceID = Guid.Empty;// Default to inactive
            this.previewData = new List<IGH_PreviewData>();

        }

        /// <summary>
        /// The geometry in m_value is duplicated, so each instance owns its own geometry object.
        /// Preview data is not copied and is rebuilt on the first draw.
        /// </summary>
        public EF_GeometricGoo(EF_GeometricGoo<T> other) : this()
        {// Set ReferenceID to Guid.Empty by default when declaring a GooObject
            this.ReferenceID = Guid.Empty;
            // A null source value stays null, so the copy reports IsGeometryLoaded as false.
            this.m_value = other.m_value == null ? null : (T)other.m_value.Duplicate();
        }

        public override Guid ReferenceID
        {
            get { return m_ref_guid; }
            set { m_ref_guid = value; }
        }

        public virtual bool IsPreviewLoaded
        {
            get
            {
                // Null and empty count the same, so an emptied list triggers a rebuild on the next
                // draw.
                return !(previewData == null || previewData.Count == 0);
            }
        }

        public override bool IsReferencedGeometry
        {
            // Guid.Empty is the marker for "not referenced"; the constructors and Transform both
            // set it.
            get { return m_ref_guid != Guid.Empty; }
        }

        public override bool IsGeometryLoaded
        {
            get
            {
                if (m_value != null)
                    return true;
                else
                    return false;
            }
        }

        public BoundingBox ClippingBox
        {
            get { return Boundingbox; }
        }

        public virtual void TransformPreviewData(Transform xform)
        {
            // The default ignores xform and rebuilds from m_value, which Transform has already
            // moved by the time this runs.
            SetPreviewData();
        }

        public abstract void SetPreviewData();

        public virtual void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
            if (!IsPreviewLoaded)
            {
                SetPreviewData();
            }

            foreach (var item in previewData)
            {
                if (item != null)
                    item.DrawViewportMeshes(args);
            }
        }

        public virtual void DrawViewportWires(GH_PreviewWireArgs args)
        {
            if (!IsPreviewLoaded)
            {
                SetPreviewData();
            }

            foreach (var item in previewData)
            {
                if (item != null)
                    item.DrawViewportWires(args);
            }
        }

        public virtual bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid)
        {
            // Baking is off by default: nothing is added to the document and obj_guid is
            // Guid.Empty.
            obj_guid = Guid.Empty;
            return false;
        }

        public override BoundingBox Boundingbox
        {
            get
            {
                return m_value.GetBoundingBox(false);
            }
        }

        public override BoundingBox GetBoundingBox(Transform xform)
        {
            var bbox = Boundingbox;
            // BoundingBox is a struct, so this transforms a local copy and leaves the geometry
            // untouched.
            bbox.Transform(xform);
            return bbox;
        }

        #region Transform (Morph)
        public override IGH_GeometricGoo Morph(SpaceMorph xmorph)
        {
            throw new Exception(TypeName + " does not support morph.");
        }

        public override IGH_GeometricGoo Transform(Transform xform)
        {
            if (m_value != null)
            {
                // The geometry is changed in place, and this same instance is returned rather than
                // a copy.
                m_value.Transform(xform);
            }

            TransformPreviewData(xform);

            // Moved geometry no longer matches the Rhino object it came from, so the reference is
            // dropped.
            ReferenceID = Guid.Empty;

            return this;
        }
        #endregion

        #region I/O
        public override bool Write(GH_IWriter writer)
        {
            base.Write(writer);
            // Stored alongside the base data so that Read can restore whether this value was
            // referenced.
            writer.SetGuid("RefID", ReferenceID);
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            base.Read(reader);
            m_ref_guid = Guid.Empty;
            m_ref_guid = reader.GetGuid("RefID");
            return true;
        }
        #endregion

        #region Typenames & Descriptions
        public override string TypeDescription
        {
            // Gives the Rhino ObjectType name of the wrapped geometry, such as "Curve", while
            // TypeName gives the CLR name of T.
            get { return m_value.ObjectType.ToString(); }
        }

        public override string TypeName
        {
            get { return typeof(T).Name; }
        }

        public override string ToString()
        {
            return TypeName;
        }

        public virtual GeometryBase Geometry
        {
            get { return m_value; }
        }
        #endregion

    }
}
