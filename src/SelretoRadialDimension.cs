/*
 * Wraps a Rhino radial dimension as Grasshopper geometry, with an optional tip point that defines
 * its preview line from the dimension plane's origin. Transform collects each applied transform in
 * xform. Baking an imported wrapper therefore duplicates the source object with the combined
 * transform. Referenced wrappers are duplicated without a transform, and all others add the held
 * dimension. The copy constructor carries the reference, imported id, transform and tip.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Selreto
{
    public class SelretoRadialDimension : EF_GeometricGoo<RadialDimension>
    {
        /// <summary>
        /// End of the preview line that starts at the dimension plane's origin.
        /// </summary>
        private Point3d tip;
        private List<IGH_PreviewData> previewText = new List<IGH_PreviewData>();
        /// <summary>
        /// Product of transforms passed to Transform, newest on the left, applied when baking an
        /// imported wrapper.
        /// </summary>
        private Transform xform = Rhino.Geometry.Transform.Identity;
        /// <summary>
        /// Id of the source document object; when set on a non-referenced wrapper, isImported
        /// reports true.
        /// </summary>
        private Guid importedId;

        public SelretoRadialDimension(RadialDimension radialDimension, Point3d tip)
        { 
            m_ref_guid = Guid.Empty;
            importedId = Guid.Empty;
            m_value = radialDimension;
            this.tip = tip;
        }

        /// <summary>
        /// Both ids name the same document object; no geometry is held until LoadGeometry runs.
        /// </summary>
        public SelretoRadialDimension(Guid id)
        { 
            m_ref_guid = id;
            importedId = id;

        }

        public SelretoRadialDimension(RadialDimension rd)
        {
            m_value = rd;
        }

        private SelretoRadialDimension()
        { }

        /// <summary>
        /// Rebuilds the preview line from the duplicated dimension and the copied tip.
        /// </summary>
        public SelretoRadialDimension(SelretoRadialDimension other)
        {

            if(other == null)
            {
                throw new ArgumentNullException("other linear dimension");
            }

            this.ReferenceID = other.ReferenceID;
            this.importedId = other.importedId;
            this.xform = other.xform;
            this.tip = other.tip;
            if(other.m_value != null)
            {
                this.m_value = other.m_value.Duplicate() as RadialDimension;
                SetPreviewData();
            }
        }


        /// <summary>
        /// Returns false when the id is not found or names a non-radial-dimension object; on
        /// success it keeps a duplicate.
        /// </summary>
        public override bool LoadGeometry(RhinoDoc doc)
        {
            RhinoObject rhino_obj = doc.Objects.Find(this.ReferenceID);

            if (rhino_obj == null)
            {
                return false;
            }

            RadialDimensionObject radialDimObj = rhino_obj as RadialDimensionObject;

            if (radialDimObj == null)
            {
                return false;
            }

            this.m_value = radialDimObj.Geometry.Duplicate() as RadialDimension;
            return true;
        }

        /// <summary>
        /// Appends one line from the plane origin to tip onto the existing previewData list rather
        /// than replacing it.
        /// </summary>
        public override void SetPreviewData()
        {
            Point3d origin = this.m_value.Plane.Origin;

            this.previewData.Add(new GH_Line(new Line(origin, tip)) );
        }

        public override BoundingBox Boundingbox
        {
            get
            {
                BoundingBox bbox = BoundingBox.Empty;

                foreach(var p in previewData)
                {
                    bbox.Union(p.ClippingBox);
                }
                return bbox;
            }
        }

        public override void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
            base.DrawViewportMeshes(args);

            args.Pipeline.DrawAnnotation(m_value, args.Material.Diffuse);

        }

        public override void DrawViewportWires(GH_PreviewWireArgs args)
        {
            base.DrawViewportWires(args);

            args.Pipeline.DrawAnnotation(m_value, args.Color);
        }

        public override string ToString()
        {
            if (this.IsReferencedGeometry)
                return "Referenced Radial Dimension";

            // A valid dimension is reported with its value before the import check is reached.
            if (m_value.IsValid)
                return string.Format("Radial Dimension: {0:0.00}", this.m_value.NumericValue );

            if (isImported())
                return string.Format("Radial Dimension: {0:0.00}", this.m_value.NumericValue);

            return "Invalid Radial Dimension";
        }

        public override string TypeName
        {
            get
            {
                return "Radial Dimension";
            }
        }

        #region IO

        /// <summary>
        /// True only for a non-referenced wrapper whose importedId is set.
        /// </summary>
        private bool isImported()
        {
            if (IsReferencedGeometry) return false;

            if (importedId != Guid.Empty) return true;

            return false;
        }

        /// <summary>
        /// Returns true in every case; obj_guid is whatever id the chosen branch produced.
        /// </summary>
        public override bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid)
        {
            Guid id = Guid.Empty;

            if (this.IsReferencedGeometry)
            {
                id = FrontUTFunctions.DuplicateObjAttRhino(doc, this.m_ref_guid, att, Rhino.Geometry.Transform.Identity);
            }
            else
            {
                if (isImported())
                {
                    id = FrontUTFunctions.DuplicateObjAttRhino( doc, importedId, att, xform);
                }
                else
                {
                    id = doc.Objects.AddRadialDimension(m_value, att);
                }
            }

            obj_guid = id;

            return true;
        }
        #endregion

        public override IGH_GeometricGoo Transform(Transform xform)
        {
            // Composing on the left makes the new transform apply after earlier ones: Transform(A)
            // then Transform(B) leaves B*A.
            this.xform = xform * this.xform;
            return base.Transform(xform);
        }

        public override IGH_GeometricGoo DuplicateGeometry()
        {
            return new SelretoRadialDimension(this);
        }
    }
}
