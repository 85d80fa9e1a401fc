/*
 * Wraps a geometric goo together with a SelretoAttributes instance so the attributes travel with
 * the geometry through the canvas. Geometry queries, preview drawing and transforms are delegated
 * to the wrapped value. Baking passes the stored attributes instead of the ones supplied by the
 * caller. CreateFromAttributes pairs a copy of the geometry with new attributes, and CastTo lets
 * downstream inputs receive the plain geometry.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;

namespace Selreto
{
    /// <summary>
    /// Wraps a geometric goo with SelretoAttributes. Geometry and preview calls go to the wrapped
    /// value.
    /// </summary>
    public class SelretoAttributedGeometry : GH_Goo<IGH_GeometricGoo>, IGH_BakeAwareData, IGH_PreviewData, IGH_GeometricGoo, IEF_AttributeGoo
    {
        /// <summary>
        /// The two constructors that take geometry set this field; the parameterless one leaves
        /// both it and m_value null.
        /// </summary>
        private SelretoAttributes m_attribute;

        public SelretoAttributedGeometry()
        {
        }

        public SelretoAttributedGeometry(IGH_GeometricGoo obj, ObjectAttributes att)
        {
            m_value = obj;
            // The incoming ObjectAttributes are wrapped in a new SelretoAttributes rather than
            // stored as given.
            m_attribute = new SelretoAttributes(att);
        }
        public SelretoAttributedGeometry(IGH_GeometricGoo obj)
        {
            m_value = obj;
            m_attribute = new SelretoAttributes();
        }

        public override IGH_Goo Duplicate()
        {
            return m_value?.Duplicate();
        }

        public override bool IsValid
        {
            // Validity depends only on the wrapped value; the attributes are not checked.
            get {return m_value != null && m_value.IsValid; }
        }

        public override string ToString()
        {
            return !(m_value is null)? "Attributed " + m_value.ToString() : "";
        }

        public override string TypeDescription
        {
            get { return m_value != null ? m_value.TypeDescription : ""; }
        }

        public override string TypeName
        {
            get { return m_value != null ? m_value.TypeName : ""; }
        }
        public bool BakeGeometry(Rhino.RhinoDoc doc, Rhino.DocObjects.ObjectAttributes att, out Guid obj_guid)
        {
            // It is assumed att is null. We will use the internal attributes instead
            var bakeable = m_value as IGH_BakeAwareData;
            obj_guid = Guid.Empty;
            if (bakeable != null)
            {
                // Bakes through the wrapped value using this wrapper's attributes. Returns false
                // with Guid.Empty when the value cannot bake.
                bakeable.BakeGeometry(doc, this.Attribute, out obj_guid);
                return true;
            }
            return false;
        }

        public BoundingBox ClippingBox
        {
            get
            {
                var preview = m_value as IGH_PreviewData;
                if (preview != null)
                    return preview.ClippingBox;
                else
                    return BoundingBox.Empty;
            }
        }

        public void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
            var preview = m_value as IGH_PreviewData;
            if (preview != null)
                preview.DrawViewportMeshes(args);
        }

        public void DrawViewportWires(GH_PreviewWireArgs args)
        {
            var preview = m_value as IGH_PreviewData;
            if (preview != null)
                preview.DrawViewportWires(args);
        }

        public BoundingBox Boundingbox
        {
            get { return m_value.Boundingbox; }
        }

        public void ClearCaches()
        {
            m_value.ClearCaches();
        }

        public IGH_GeometricGoo DuplicateGeometry()
        {
            return m_value.DuplicateGeometry();
        }

        public BoundingBox GetBoundingBox(Transform xform)
        {
            return m_value.GetBoundingBox(xform);
        }

        public bool IsGeometryLoaded
        {
            get { return m_value.IsGeometryLoaded; }
        }

        public bool IsReferencedGeometry
        {
            get { return m_value.IsReferencedGeometry; }
        }

        public bool LoadGeometry(Rhino.RhinoDoc doc)
        {
            
            return  m_value.LoadGeometry(doc);
        }

        public bool LoadGeometry()
        {
            return m_value.LoadGeometry();
        }

        public IGH_GeometricGoo Morph(Rhino.Geometry.SpaceMorph xmorph)
        {
            // Morph and Transform replace the wrapped value and return this same wrapper. The
            // attributes are kept, and the original instance is changed rather than copied.
            m_value = m_value.Morph(xmorph);
            return this;
        }

        public Guid ReferenceID
        {
            get { return m_value.ReferenceID; }
            set { m_value.ReferenceID = value; }
        }

        public IGH_GeometricGoo Transform(Rhino.Geometry.Transform xform)
        {
            m_value = m_value.Transform(xform);
            return this;
        }

        public SelretoAttributes Attribute
        {
            get { return m_attribute; }
        }

        public IEF_AttributeGoo CreateFromAttributes(SelretoAttributes att)
        {
            // The geometry is duplicated so the new wrapper does not share it with this one. att
            // goes through the ObjectAttributes constructor, which wraps it in a new
            // SelretoAttributes.
            var clone = m_value.DuplicateGeometry();
            var geo = new SelretoAttributedGeometry(clone, att);
            return geo;
        }

        public override bool CastTo<T>(ref T target)
        {
            // Succeeds only when T is a geometric goo type that the wrapped value already is, and
            // returns that value without its attributes. For example, with a wrapped GH_Curve,
            // CastTo<GH_Curve> yields that curve, while CastTo<GH_Brep> returns false. A null
            // value also passes and yields null.
            if (typeof(IGH_GeometricGoo).IsAssignableFrom(typeof(T)) && (m_value == null || m_value is T))
            {
                var to = (T)(object)m_value;
                target = to;
                return true;
            }
            target = default(T);
            return false; // don't know how to perform this cast      
        }
    }
}
