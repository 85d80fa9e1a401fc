/*
 * Builds an angular dimension from a centre point and two points, for the Selreto bake component
 * to consume. GetArc makes a three-point arc of radius Offset around the centre. SolveInstance
 * wraps that arc in an AngularDimension and checks that the dimension's rounded value matches the
 * arc's angle. On a mismatch it tries the reversed arc, then TryRandomMove, and packs the result
 * with the arc into a SelretoAngularDimension.
 */
using System;

using Grasshopper.Kernel;

using Rhino.Geometry;
using Rhino;
using Rhino.DocObjects;
using Rhino.Collections;
using Rhino.Display;

using Selreto.Properties;


namespace Selreto.Obsolete
{
    public class AddAngDim3_OBSOLETE : GH_Component
    {
        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resources.addAngDim;
            }
        }
        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{152ed95c-ad46-4627-b4e7-719f5a0c73c9}"); }
        }


        /// <summary>
        /// Toggled from the context menu by onMirrorDimension, which records an undo step and
        /// recomputes.
        /// </summary>
        private bool mirrorDim = false;

        protected override void AppendAdditionalComponentMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            Menu_AppendItem(menu, "Mirror dimension line", onMirrorDimension, true, mirrorDim).ToolTipText = "When checked, the dimension line will be mirrored to the other side";
        }

        public AddAngDim3_OBSOLETE() :
            base("Create angular dimension [OBSOLETE]", "AngularDim", "Create angular dimension object to send to Selreto bake component", "Selreto", "Annotations") { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Origin", "PO", "Center of angular dimension", GH_ParamAccess.item);
            pManager.AddPointParameter("Point 1", "P1", "First dimension point", GH_ParamAccess.item);
            pManager.AddPointParameter("Point 2", "P2", "Second dimension point", GH_ParamAccess.item);
            pManager.AddNumberParameter("Offset", "O", "Dimension offset from plane origin", GH_ParamAccess.item, 100);
            pManager.AddBooleanParameter("Flip", "F", "Flip dimension to return largest angle", GH_ParamAccess.item);
            pManager.AddTextParameter("Dimension style", "S", "Dimension style. If the provided style is not found, the active style will be used", GH_ParamAccess.item);
            // When unconnected, Offset takes its registered default of 100, Flip stays false and
            // the style name stays empty.
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Angular Dimension", "G", "Angular dimension to be fed into the Selreto Bake component", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            //Various valuables
            var doc = RhinoDoc.ActiveDoc;

            //Get Object
            Point3d OR = default(Point3d);
            // The three points are required; a missing one leaves the output empty.
            if (!DA.GetData(0, ref OR)) return;
            Point3d P1 = default(Point3d);
            if (!DA.GetData(1, ref P1)) return;
            Point3d P2 = default(Point3d);
            if (!DA.GetData(2, ref P2)) return;
            double offset = 0;
            DA.GetData(3, ref offset);
            bool flip = false;
            DA.GetData(4, ref flip);
            string _DimStyle = string.Empty;
            DA.GetData(5, ref _DimStyle);



            var arc = GetArc(OR,P1,P2,offset,flip);

            //Check Dimension
            var style = Selreto.FrontUTFunctions.FindStyleByName(_DimStyle);
            var angleDim = new AngularDimension(arc, 0);
            var orgAngle = arc.AngleDegrees;
            // Values are compared after rounding to whole degrees; e.g. an arc of 90.3 degrees
            // passes with a dimension reading 89.6.
            if (Math.Round(orgAngle) != Math.Round(angleDim.NumericValue))
            {
                // The arc is reversed through its NURBS form and rebuilt, so the dimension is
                // tried with start and end swapped.
                var nc = arc.ToNurbsCurve();
                nc.Reverse();
                nc.TryGetArc(out Arc reversedArc);
                angleDim = new AngularDimension(reversedArc, 0);
            }
            if (Math.Round(orgAngle) != Math.Round(angleDim.NumericValue))
                angleDim = TryRandomMove(OR, P1, P2, offset, flip, orgAngle);
            angleDim.ParentDimensionStyle = style;


            var dim = new Selreto.SelretoAngularDimension(angleDim, arc);
            DA.SetData(0, dim);
        }

        /// <summary>
        /// Tries up to 2000 random translations of all three inputs, in ten rounds of 200,
        /// rebuilding the arc and dimension each time until its rounded value equals angle.
        /// </summary>
        private AngularDimension TryRandomMove(Point3d OR, Point3d P1, Point3d P2, double offset, bool large, double angle)
        {
            // If no attempt matches, the last random attempt, moved back, is what gets returned.
            Arc arc = GetArc(OR, P1, P2, offset, large);
            AngularDimension dim = new AngularDimension(arc, 0);
            var rnd = new Random();
            var v = new Vector3d();
            for (int i = 0; i < 10; i++)
            {
                for (int j = 0; j < 200; j++)
                {
                    // Each outer round widens the random range tenfold: round 0 uses up to
                    // arc.Length per axis, round 2 up to 100 times arc.Length.
                    double x = rnd.NextDouble() * arc.Length * Math.Pow(10, i);
                    double y = rnd.NextDouble() * arc.Length * Math.Pow(10, i);
                    double z = rnd.NextDouble() * arc.Length * Math.Pow(10, i);
                    v = new Vector3d(x, y, z);
                    arc = GetArc(OR + v, P1 + v, P2 + v, offset, large);
                    dim = new AngularDimension(arc, 0);
                    if (Math.Round(dim.NumericValue) == Math.Round(angle)) break;
                }
                // The inner break only leaves the 200-try loop; this check stops the outer rounds
                // too.
                if (Math.Round(dim.NumericValue) == Math.Round(angle)) break;
            }

            // Moving back by the same vector returns the dimension to the position of the
            // untranslated inputs.
            dim.Transform(Transform.Translation(-v));
            return dim;
        }

        private Arc GetArc(Point3d OR, Point3d P1, Point3d P2, double offset, bool large)
        {
            var P3 = new Point3d();
            // Both rays are scaled to length offset so the arc ends lie on a circle of that radius
            // around OR. Example: OR at the origin, P1 (1,0,0), P2 (0,1,0) and offset 100 give
            // ends (100,0,0) and (0,100,0).
            var vec1 = P1 - OR;
            var vec2 = P2 - OR;
            vec1.Unitize();
            vec2.Unitize();
            vec1 *= offset;
            vec2 *= offset;
            P1 = OR + vec1;
            P2 = OR + vec2;

            // The middle point lies on the bisector at the same radius, (70.7,70.7,0) in the
            // example, giving a 90 degree arc; when the rays are opposite the midpoint is OR, so a
            // perpendicular is used instead.
            var vec3 = (P1 + P2) / 2 - OR;
            if (!vec3.Unitize()) { vec3.PerpendicularTo(vec1); vec3.Unitize(); }
            vec3 *= offset;
            // Negating puts the middle point on the far side, turning the example into a 270
            // degree arc.
            if (large) vec3 = -vec3;
            P3 = OR + vec3;
            return new Arc(P1, P3, P2);
        }

        private void onMirrorDimension(object sender, EventArgs e)
        {
            base.RecordUndoEvent("Check Mirror Dimension");
            this.mirrorDim = !this.mirrorDim;
            this.ExpireSolution(true);
        }
    }
}
