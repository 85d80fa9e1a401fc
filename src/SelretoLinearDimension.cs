/*
 * Wraps a Rhino linear dimension as Grasshopper geometry, held directly or loaded by document id.
 * SetPreviewData rebuilds the preview from the dimension. It makes two extension lines and a
 * dimension line through the text position, plus the measured value as text curves offset by the
 * style's text gap. Only the lines go into previewData and so into Boundingbox. The text curves
 * stay in previewText, which OrientTxtCrv mirrors to face the screen. Drawing adds the real
 * annotation on top of the base preview, and baking adds the held dimension to the document.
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
    public class SelretoLinearDimension : EF_GeometricGoo<LinearDimension>
    {
        /// <summary>
        /// Text curves for the measured value, rebuilt in each SetPreviewData call and kept out of
        /// previewData.
        /// </summary>
        private List<GH_Curve> previewText = new List<GH_Curve>();

        /// <summary>
        /// Builds the preview right away, so the dimension must be non-null.
        /// </summary>
        public SelretoLinearDimension(LinearDimension linearDimension)
        {
            this.m_ref_guid = Guid.Empty;
            this.m_value = linearDimension;
            SetPreviewData();
        }

        public SelretoLinearDimension()
        {
            this.m_ref_guid = Guid.Empty;
        }

        public SelretoLinearDimension(Guid id)
        {
            this.m_ref_guid = id;
        }

        /// <summary>
        /// The preview is rebuilt from the duplicate only when the source holds geometry.
        /// </summary>
        public SelretoLinearDimension(SelretoLinearDimension other)
        {

            if (other == null)
            {
                throw new ArgumentNullException("other linear dimension");
            }

            this.ReferenceID = other.ReferenceID;
            if (other.m_value != null)
            {
                this.m_value = other.m_value.Duplicate() as LinearDimension;
                SetPreviewData();
            }
        }

        public override void SetPreviewData()
        {
            // Both lists are replaced, so repeated calls do not pile up curves.
            previewData = new List<IGH_PreviewData>();
            previewText = new List<GH_Curve>();

            DimensionStyle ds = this.m_value.DimensionStyle;
            Plane pln = this.m_value.Plane;

            // Extension-line ends and the text position are 2D coordinates in the dimension plane,
            // turned into world points by PointAt.
            Point3d p1 = pln.PointAt(this.m_value.ExtensionLine1End.X, this.m_value.ExtensionLine1End.Y);
            Point3d p2 = pln.PointAt(this.m_value.ExtensionLine2End.X, this.m_value.ExtensionLine2End.Y);
             
            Point3d pCenter = pln.PointAt(this.m_value.TextPosition.X, this.m_value.TextPosition.Y);
            pln.Origin = pCenter;
            // Moving the plane origin to the text point and running a line along X gives the
            // dimension line through the text. With false, ClosestPoint projects onto the
            // unbounded line. Example: XY plane, ends (0,0) and (10,0), text at (5,3) give e1 =
            // (0,3,0) and e2 = (10,3,0).
            Line ln = new Line(pCenter, pCenter + pln.XAxis);

            //project points
            Point3d e1 = ln.ClosestPoint(p1, false);
            Point3d e2 = ln.ClosestPoint(p2, false);

            // PointAt(0, gap) is relative to the new origin, so the text is lifted by TextGap
            // along the plane's Y axis: (5, 3+gap) in the example.
            pln.Origin = pln.PointAt(0, ds.TextGap);

            foreach (Curve c in CreateTextCurve(pln))
            {
                previewText.Add(new GH_Curve(c));
            }

            previewData.Add(new GH_Line(new Line(p1, e1)));
            previewData.Add(new GH_Line(new Line(p2, e2)));
            previewData.Add(new GH_Line(new Line(e1, e2)));

        }

        /// <summary>
        /// Returns mirrored copies of the text curves, leaving previewText unchanged. The mirror
        /// planes pass through the text position. Two mirrors turn the text 180 degrees about the
        /// plane normal when ScreenFlipY reports, and a further mirror follows when ScreenFlipX
        /// reports.
        /// </summary>
        private List<IGH_PreviewData> OrientTxtCrv()
        {
            List<IGH_PreviewData> ls = new List<IGH_PreviewData>();


            //base plane
            Point3d ptm = this.m_value.Plane.PointAt(this.m_value.TextPosition.X, this.m_value.TextPosition.Y);
            Plane pyz = new Plane(ptm, m_value.Plane.YAxis, m_value.Plane.ZAxis);
            Plane pxz = new Plane(ptm,m_value.Plane.XAxis, m_value.Plane.ZAxis);
            Plane pxy = new Plane(ptm, m_value.Plane.XAxis, m_value.Plane.YAxis);

            foreach (GH_Curve c in previewText)
            {
                GH_Curve crv = c.DuplicateCurve();

                if (FrontUTFunctions.ScreenFlipY(pxy))
                {
                    crv.Transform(Rhino.Geometry.Transform.Mirror(pxz));
                    crv.Transform(Rhino.Geometry.Transform.Mirror(pyz));
                }

                if (FrontUTFunctions.ScreenFlipX(pxy))
                {
                    crv.Transform(Rhino.Geometry.Transform.Mirror(pyz));
                }
                
                ls.Add(crv);
            }

            return ls;
        }

        #region IO

        /// <summary>
        /// Returns false when the id is not found or names a non-linear-dimension object. On
        /// success it keeps a duplicate and rebuilds the preview from it.
        /// </summary>
        public override bool LoadGeometry(RhinoDoc doc)
        {
            RhinoObject rhinoObject = doc.Objects.Find(this.ReferenceID);

            if (rhinoObject == null)
            {
                return false;
            }

            LinearDimensionObject linearDimObj = rhinoObject as LinearDimensionObject;

            if (linearDimObj == null)
            {
                return false;
            }

            this.m_value = linearDimObj.Geometry.Duplicate() as LinearDimension;
            
            SetPreviewData();

            return true;
        }

        #endregion

        public void DrawPreviewArrow(DisplayPipeline pipeline, Color color)
        {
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

        /// <summary>
        /// Formats the value with LengthResolution decimals, following the current culture: 12.345
        /// at resolution 2 gives "12.35". The text is set bottom-centred on pln.
        /// </summary>
        private Curve[] CreateTextCurve(Plane pln)
        {
            int ln_resolution = this.m_value.DimensionStyle.LengthResolution;
            Curve[] outc = FrontUTFunctions.CreateTextCurve(this.m_value.NumericValue.ToString("n"+ln_resolution.ToString()), pln, this.m_value.DimensionStyle, TextJustification.BottomCenter);
            return outc;
        }

        public override string ToString()
        {
            if (this.IsReferencedGeometry)
                return "Referenced Linear Dimension";

            if(m_value != null)
                return string.Format("Linear Dimension: {0:0.00}", this.m_value.NumericValue);

             

            return "Invalid Linear Dimension";
        }

        /// <summary>
        /// Adds m_value as a new linear dimension whether or not the wrapper is referenced, and
        /// returns true in every case.
        /// </summary>
        public override bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid)
        {

            Guid id = Guid.Empty;
            id = doc.Objects.AddLinearDimension(m_value, att);

            obj_guid = id;

            return true;
        }

        public override IGH_GeometricGoo DuplicateGeometry()
        {
            return new SelretoLinearDimension(this);
        }

        /// <summary>
        /// Covers only the three preview lines; text curves are not included.
        /// </summary>
        public override BoundingBox Boundingbox
        {
            get
            {
                BoundingBox bbox = BoundingBox.Empty;

                foreach (var p in previewData)
                {
                    bbox.Union(p.ClippingBox);
                }
                return bbox;
            }
        }

        public override string TypeName
        {
            get
            {
                return "Linear Dimension";
            }
        }
    }
}
