/*
 * Wraps a Rhino angular dimension as Grasshopper geometry. The wrapper holds its own
 * AngularDimension, names a document object by id, or also carries an arc that drives its preview.
 * SetPreviewData builds the preview from that state. With an arc, it stores the arc, angle-text
 * curves placed just outside the arc's midpoint, and a plane at that midpoint. Without an arc, it
 * uses placeholder curves from the dimension's bounding box. Transform collects each applied
 * transform in xform and moves the arc, so baking an imported object duplicates the source with
 * the combined transform.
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
    public class SelretoAngularDimension : EF_GeometricGoo<AngularDimension>
    {
        /// <summary>
        /// Plane at the arc's midpoint, with X along the arc tangent and Y pointing away from the
        /// center. It is set in SetPreviewData's arc branch or copied with the arc, and
        /// OrientTxtCrv builds its mirror planes from it.
        /// </summary>
        private Plane plane;
        /// <summary>
        /// Id of the document object this wrapper was built from. BakeGeometry duplicates that
        /// object with xform instead of adding m_value when the wrapper counts as imported.
        /// </summary>
        private Guid importedId;

        /// <summary>
        /// Arc.Unset marks that no arc was supplied; SetPreviewData, ToString, isImported,
        /// Transform and the copy constructor all branch on it.
        /// </summary>
        public Arc arc = Arc.Unset;

        /// <summary>
        /// Angle-text curves from SetPreviewData, kept apart from previewData so they do not enter
        /// Boundingbox.
        /// </summary>
        private List<IGH_PreviewData> previewText = new List<IGH_PreviewData>();
        /// <summary>
        /// Product of every transform passed to Transform, newest on the left: from identity,
        /// Transform(A) then Transform(B) leaves B*A.
        /// </summary>
        private Transform xform = Rhino.Geometry.Transform.Identity;

        /// <summary>
        /// Builds the preview at once, so the dimension must be non-null here; SetPreviewData reads
        /// its DimensionStyle and NumericValue.
        /// </summary>
        public SelretoAngularDimension(AngularDimension angularDimension, Arc arc)
        {
            m_ref_guid = Guid.Empty;
            this.importedId = Guid.Empty;
            this.m_value = angularDimension;
            this.arc = arc;

            SetPreviewData();
        }

        /// <summary>
        /// The reference id and the imported id name the same document object; no geometry is held
        /// until LoadGeometry runs.
        /// </summary>
        public SelretoAngularDimension(Guid id)
        {
            m_ref_guid = id;
            this.importedId = id;
        }

        public SelretoAngularDimension(AngularDimension ad)
        {
            m_value = ad;
        }

        private SelretoAngularDimension()
        { }

        /// <summary>
        /// The plane is copied only together with a set arc, since it is built from the arc. The
        /// preview is rebuilt from the duplicated dimension rather than shared with the source.
        /// </summary>
        public SelretoAngularDimension(SelretoAngularDimension other)
        {
            if(other == null)
            {
                throw new ArgumentNullException("other linear dimension");
            }

            this.ReferenceID = other.ReferenceID;
            this.importedId = other.importedId;
            this.xform = other.xform;
            if(other.arc != Arc.Unset)
            {
                this.plane = other.plane;
                this.arc = other.arc;
            }
            if (other.m_value != null)
            {
                this.m_value = other.m_value.Duplicate() as AngularDimension;
                SetPreviewData();
            }
        }

        /// <summary>
        /// Returns false when the id is not found or names a non-angular-dimension object. On
        /// success it keeps a duplicate, so later transforms leave the document object untouched.
        /// </summary>
        public override bool LoadGeometry(RhinoDoc doc)
        {
            RhinoObject rhino_obj = doc.Objects.Find(this.ReferenceID);

            if (rhino_obj == null)
            {
                return false;
            }

            AngularDimensionObject angDimObj = rhino_obj as AngularDimensionObject;

            if (angDimObj == null)
            {
                return false;
            }

            this.m_value = angDimObj.Geometry.Duplicate() as AngularDimension;

            SetPreviewData();

            return true;
        }

        /// <summary>
        /// Both branches replace previewData with a fresh list, so repeated calls do not pile up
        /// curves.
        /// </summary>
        public override void SetPreviewData()
        {
            if (this.arc == Arc.Unset)
            {
                previewData = new List<IGH_PreviewData>();

                foreach (Curve c in FrontUTFunctions.BoundingBoxPlaceHolder(m_value.GetBoundingBox(false)))
                {
                    previewData.Add(new GH_Curve(c));
                }
            }
            else
            {
                previewData = new List<IGH_PreviewData>();
                previewText = new List<IGH_PreviewData>();


                previewData.Add(new GH_Arc(this.arc));

                DimensionStyle ds = this.m_value.DimensionStyle;

                Point3d midPt = arc.MidPoint;
                // The tangent at the middle of the angle domain is the direction along the arc at
                // midPt, and vUp is the unit radial direction there. Example: radius 10 about the
                // origin, 0 to 90 degrees, gives midPt ≈ (7.07, 7.07, 0), vUp ≈ (0.707, 0.707, 0)
                // and tangent ≈ (-0.707, 0.707, 0).
                Vector3d vDir = arc.TangentAt(arc.AngleDomain.Mid);
                Vector3d vUp = midPt - arc.Center;
                vUp.Unitize();

                // The text plane sits TextGap beyond the midpoint along the radius, so
                // bottom-centred text stays clear of the arc.
                Plane pln = new Plane(midPt + vUp*(ds.TextGap), vDir, vUp);
                int dimAngleResolution = ds.AngleResolution;
                foreach (Curve c in NumericalToText(pln, this.m_value.NumericValue, dimAngleResolution))
                {
                    previewText.Add(new GH_Curve(c));
                }
             

                // The stored plane keeps the midpoint itself, without the gap.
                this.plane = new Plane(midPt, vDir, vUp);

            }

        }

        private Curve[] NumericalToText(Plane pln, double value, int resolution)
        {



            // "n" plus the resolution sets the number of decimals, and the degree sign follows:
            // 45.25 with resolution 1 gives "45.3°". Group separators follow the current culture.
            string txt = value.ToString("n"+resolution.ToString()) + "°";

            return FrontUTFunctions.CreateTextCurve(txt, pln, this.m_value.DimensionStyle, TextJustification.BottomCenter);
        }

        /// <summary>
        /// Returns mirrored copies of the text curves and leaves previewText unchanged. Mirroring
        /// across pxz and then pyz turns the text 180 degrees about the plane's Z axis when
        /// ScreenFlipY reports. A further mirror across pyz follows when ScreenFlipX reports.
        /// </summary>
        private List<IGH_PreviewData> OrientTxtCrv()
        {
            List<IGH_PreviewData> ls = new List<IGH_PreviewData>();

            Plane pyz = new Plane(this.plane.Origin, this.plane.YAxis, this.plane.ZAxis);
            Plane pxz = new Plane(this.plane.Origin, this.plane.XAxis, this.plane.ZAxis);
            Plane pxy = new Plane(this.plane.Origin, this.plane.XAxis, this.plane.YAxis);

            foreach (IGH_PreviewData c in previewText)
            {
                // The cast holds because SetPreviewData adds only GH_Curve items to previewText.
                GH_Curve crv = (c as GH_Curve).DuplicateCurve();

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

        /// <summary>
        /// Unions only previewData clipping boxes, so text curves are left out; an empty list
        /// yields BoundingBox.Empty.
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

        public void DrawPreviewArrow(DisplayPipeline pipeline, Color color)
        {

            // The style is looked up in the active document by the dimension's style index, not
            // taken from the dimension itself.
            DimensionStyle myStyle = RhinoDoc.ActiveDoc.DimStyles[m_value.DimensionStyle.Index];

            Point3d p1 = this.arc.StartPoint;
            Point3d p2 = this.arc.EndPoint;

            // The start arrow points back along the start tangent and the end arrow forward along
            // the end tangent, so both point away from the arc.
            pipeline.DrawArrowHead(p1, -arc.TangentAt(arc.AngleDomain.Min), color, 0, myStyle.LeaderArrowLength);
            pipeline.DrawArrowHead(p2, arc.TangentAt(arc.AngleDomain.Max), color, 0, myStyle.LeaderArrowLength);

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
            // The reference check comes first, so a referenced wrapper reports as referenced even
            // if it also holds geometry.
            if (this.IsReferencedGeometry)
                return "Referenced Angular Dimension";

            if (this.arc != Arc.Unset)
                return string.Format("Angular Dimension: {0:0.00}", this.m_value.NumericValue);

            if (isImported())
                return string.Format("Angular Dimension: {0:0.00}", this.m_value.NumericValue);

            return "Invalid Angular Dimension";
        }

        public override string TypeName
        {
            get
            {
                return "Angular Dimension";
            }
        }

        #region IO
        /// <summary>
        /// Any wrapper that is neither referenced nor carries an arc counts as imported, whether or
        /// not importedId is set.
        /// </summary>
        private bool isImported()
        {
            if (IsReferencedGeometry) return false;
            if (arc != Arc.Unset) return false;

           
            return true;
        }

        /// <summary>
        /// Referenced wrappers duplicate the document object under att with no transform. Imported
        /// wrappers with an id duplicate the source with the combined xform. Otherwise m_value is
        /// added as a new dimension. The method returns true in every case, and obj_guid stays
        /// Guid.Empty when nothing was added.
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
                    if(this.importedId != Guid.Empty)
                    {
                        id = FrontUTFunctions.DuplicateObjAttRhino(doc,this.importedId, att, this.xform);
                    }
                    else
                    {
                        if(m_value != null)
                            id = doc.Objects.AddAngularDimension(m_value, att);
                    }
                }
                else
                {

                    id = doc.Objects.AddAngularDimension(m_value, att);
                }
            }

            obj_guid = id;

            return true;
        }
        #endregion

        public override IGH_GeometricGoo Transform(Transform xform)
        {
            // The new transform goes on the left so it applies after earlier ones, and the arc
            // moves before the base call.
            this.xform = xform * this.xform;
            if (this.arc != Arc.Unset)
            {
                this.arc.Transform(xform);
            }
            // The base transforms m_value and then rebuilds the preview, now from the moved arc.
            return base.Transform(xform);
        }

        public override IGH_GeometricGoo DuplicateGeometry()
        {
            return new SelretoAngularDimension(this);
        }
    }
}
