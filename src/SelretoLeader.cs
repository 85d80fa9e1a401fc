/*
 * Wraps a Rhino Leader as Grasshopper geometry that can be built from text, plane, style and
 * points, refer to a document object by id, or be taken from an existing Leader. ToString and
 * BakeGeometry choose between cases from the object's state: IsReferencedGeometry first, then
 * whether PolyCrv is set, with isImported covering objects that are not referenced and have no
 * PolyCrv. Referenced and imported leaders are baked by duplicating a document object through
 * FrontUTFunctions, the imported case with the transforms accumulated in xform. Constructed
 * leaders are added as new leaders under the stored dimension style. Transform composes every
 * applied transform into xform before delegating to the base class.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace Selreto
{
    /// <summary>
    /// A new goo class. For fast object export!
    /// </summary>
    public class SelretoLeader : EF_GeometricGoo<Leader>
    {
        /// <summary>
        /// Text preview curves chosen by OrientTxtCrv; the copy constructor shares these lists with
        /// the source object.
        /// </summary>
        private List<GH_Curve> previewText = new List<GH_Curve>();
        private List<GH_Curve> previewTextFlip = new List<GH_Curve>();
        public string Text;
        public Plane Plane;
        public PolylineCurve PolyCrv;
        /// <summary>
        /// Builds a fresh array of the polyline's vertices on each read, so PolyCrv must be set
        /// before it is used.
        /// </summary>
        public Rhino.Geometry.Point3d[] pts
        {
            get
            {
                Rhino.Geometry.Point3d[] pts = new Rhino.Geometry.Point3d[PolyCrv.PointCount];
                for (int i = 0; i < PolyCrv.PointCount; i++)
                {
                    pts[i] = PolyCrv.Point(i);
                }
                return pts;
            }
        }

        /// <summary>
        /// Id of the document object duplicated when an imported leader is baked.
        /// </summary>
        private Guid importedId;
        /// <summary>
        /// Starts as identity and collects every transform applied through Transform, so an
        /// imported leader bakes at its moved position.
        /// </summary>
        private Transform xform = Rhino.Geometry.Transform.Identity;
        public DimensionStyle DimStyle;

        public SelretoLeader(string text, Plane plane, DimensionStyle style, IEnumerable<Point3d> pts)
        {
            this.m_ref_guid = Guid.Empty;
            this.importedId = Guid.Empty;
            Text = text;
            Plane = plane;
            DimStyle = style;
            PolyCrv = new PolylineCurve(pts);
            // PolyCrv is assigned first because the pts property reads its vertices to build the
            // leader.
            this.m_value = Leader.Create(text, plane, style, this.pts);
            this.SetPreviewData();
        }
        public SelretoLeader(Guid id)
        {
            this.m_ref_guid = id;
            this.importedId = id;
        }
        public SelretoLeader(Leader ld)
        {
            this.m_value = ld;
            // Setting PolyCrv makes this leader count as constructed, so it is baked through
            // AddLeader rather than by duplicating an id.
            this.PolyCrv = new PolylineCurve(ld.Points3D);
            this.Plane = ld.Plane;
            this.DimStyle = ld.DimensionStyle;
            this.Text = ld.PlainText;
        }

        public SelretoLeader() { /* nothing here */ }

        public SelretoLeader(SelretoLeader other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other leader");
            }

            this.ReferenceID = other.ReferenceID;
            this.importedId = other.importedId;
            this.xform = other.xform;

            // Only the Leader geometry is duplicated; PolyCrv, the style and the preview lists are
            // assigned by reference and shared with the source.
            if (other.m_value != null)
            {
                this.m_value = (other.m_value.Duplicate() as Leader);
            }
            if (other.PolyCrv != null)
            {
                this.Text = other.Text;
                this.PolyCrv = other.PolyCrv;
                this.Plane = other.Plane;
                this.DimStyle = other.DimStyle;

                this.previewData = other.previewData;
                this.previewText = other.previewText;
                this.previewTextFlip = other.previewTextFlip;

                this.importedId = other.importedId;
                this.xform = other.xform;
            }
        }

        public override bool LoadGeometry(RhinoDoc doc)
        {
            // Fails when no object with the reference id exists or its geometry is not a Leader;
            // otherwise the stored value is replaced with a duplicate.
            RhinoObject rhobj = doc.Objects.Find(this.ReferenceID);
            if (rhobj == null) { return false; }
            Leader l = rhobj.DuplicateGeometry() as Leader;
            if (l == null) { return false; }

            this.m_value = l;
            this.SetPreviewData();
            return true;
        }

        public override string ToString()
        {
            // The checks run in the same order as BakeGeometry's branches, so the label names the
            // case that baking will use.
            if (this.IsReferencedGeometry) { return "Referenced Leader"; }
            if (this.PolyCrv != null) { return "Leader: " + this.Text; }
            if (this.isImported()) { return "Leader: " + this.m_value.PlainText; }
            return "Invalid Leader";

        }

        private bool isImported()
        {
            return !this.IsReferencedGeometry && this.PolyCrv == null;
        }

        /// <summary>
        /// The text plane's origin sits at the polyline end, moved along the end tangent by the
        /// style's text gap. Its X axis is the tangent and its Y axis is the plane normal crossed
        /// with it; a tangent of (1,0,0) with normal (0,0,1) gives a Y axis of (0,1,0).
        /// </summary>
        private Plane GetTextPlane()
        {
            Vector3d endTangent = this.PolyCrv.TangentAtEnd;

            Point3d endPoint = this.PolyCrv.PointAtEnd;

            Plane.ClosestPoint(endPoint);

            Vector3d TextAxis = Vector3d.CrossProduct(this.Plane.ZAxis, endTangent);
            Plane TextPlane = new Rhino.Geometry.Plane(endPoint + endTangent * this.DimStyle.TextGap, endTangent, TextAxis);

            return TextPlane;
        }

        public override void SetPreviewData()
        {
        }

        public override void DrawViewportWires(GH_PreviewWireArgs args)
        {
            base.DrawViewportWires(args);
            //Native Preview for leader dimension
            args.Pipeline.DrawAnnotation(this.m_value, args.Color);
        }

        public override void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
            base.DrawViewportMeshes(args);
            args.Pipeline.DrawAnnotation(this.m_value, args.Material.Diffuse);
        }

        private List<IGH_PreviewData> OrientTxtCrv()
        {
            List<IGH_PreviewData> fixedList = new List<IGH_PreviewData>();
            Plane textPlane = GetTextPlane();
            // This plane holds the text's X axis and normal, so mirroring across it reverses the
            // text's Y direction.
            Plane mirrorPlane = new Plane(textPlane.Origin, textPlane.XAxis, textPlane.ZAxis);

            // The curves are duplicated so that mirroring leaves the stored previews unchanged.
            List<GH_Curve> textCopies = new List<GH_Curve>();
            foreach(var x in this.previewText)
            {
                textCopies.Add(x.DuplicateCurve());
            }

            List<GH_Curve> flippedTextCopies = new List<GH_Curve>();
            foreach(var x in this.previewTextFlip)
            {
                flippedTextCopies.Add(x.DuplicateCurve());
            }

            //Mirror the text curve
            if (FrontUTFunctions.ScreenFlipY(textPlane) && FrontUTFunctions.ScreenFlipX(textPlane))
            {
                foreach (GH_Curve crv in textCopies)
                {
                    crv.Transform(Rhino.Geometry.Transform.Mirror(mirrorPlane));
                    fixedList.Add(crv);
                }
            }
            else if (FrontUTFunctions.ScreenFlipY(textPlane) && !FrontUTFunctions.ScreenFlipX(textPlane))
            {
                foreach (GH_Curve crv in flippedTextCopies)
                {
                    crv.Transform(Rhino.Geometry.Transform.Mirror(mirrorPlane));
                    fixedList.Add(crv);
                }
            }
            else if (!FrontUTFunctions.ScreenFlipY(textPlane) && FrontUTFunctions.ScreenFlipX(textPlane))
            {
                foreach (GH_Curve crv in flippedTextCopies)
                    fixedList.Add(crv);
            }
            else
            {
                foreach (GH_Curve crv in textCopies)
                {
                    fixedList.Add(crv);
                }
            }
            return fixedList;
        }

        /// <summary>
        /// Always returns true; obj_guid is whatever the duplicate or add call returned.
        /// </summary>
        public override bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid)
        {
            Guid rc = Guid.Empty;

            if (this.IsReferencedGeometry)
            {
                rc = FrontUTFunctions.DuplicateObjAttRhino(doc, this.m_ref_guid, att, Rhino.Geometry.Transform.Identity);
            }
            else if (this.isImported())
            {
                rc = FrontUTFunctions.DuplicateObjAttRhino(doc, this.importedId, att, this.xform);
            }
            else
            {
                // The leader's style is made current only for the AddLeader call, and the previous
                // index is restored afterwards.
                int tempIndex = doc.DimStyles.CurrentIndex;
                doc.DimStyles.SetCurrent(this.DimStyle.Index, true);

                Point3d tempPt;
                Point2d[] pts = new Point2d[PolyCrv.PointCount];
                for(int i = 0; i< PolyCrv.PointCount; i++)
                {
                    // Each vertex is expressed in the leader plane's coordinates and its Z value
                    // is dropped, because AddLeader takes 2D points in that plane.
                    this.Plane.RemapToPlaneSpace(PolyCrv.Point(i), out tempPt);
                    pts[i] = new Point2d(tempPt.X, tempPt.Y);
                }
                rc = doc.Objects.AddLeader(this.Text, this.Plane, pts, att);
                doc.DimStyles.SetCurrent(tempIndex, true);
            }

            obj_guid = rc;
            return true;
        }

        public override IGH_GeometricGoo DuplicateGeometry()
        {
            return new SelretoLeader(this);
        }
        public override IGH_GeometricGoo Transform(Transform xform)
        {
            // New transforms multiply on the left, so they apply after earlier ones; a translation
            // T followed by a rotation R is stored as R·T.
            this.xform = xform * this.xform;
            return base.Transform(xform);
        }
    }
}
