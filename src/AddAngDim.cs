/*
 * Builds a Rhino angular dimension from an origin and two points, with its arc at the given offset
 * radius, and outputs it wrapped with that arc in a SelretoAngularDimension. SolveInstance reads
 * the inputs and, when the mirrorDim menu toggle is set, reflects both points through the origin.
 * It then gets the arc from GetArc. A dimension built from an arc can measure a different angle
 * than the arc spans, so SolveInstance retries with the reversed arc and then with TryRandomMove
 * before it applies the style and text. The style input is a value list, rebuilt from the active
 * document's dimension styles when that input's nickname changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using Grasshopper.Kernel.Types;
using Grasshopper.GUI;
using Rhino.Display;
using Grasshopper.GUI.Canvas;
using Rhino.DocObjects;
using Rhino.FileIO;
using System.Windows.Forms;
using System.Drawing;
using Grasshopper.Kernel.Expressions;
using Grasshopper.Kernel.Special;

namespace Selreto
{
    /// <summary>
    /// Builds an angular dimension from a center and two points and outputs it, wrapped with its
    /// arc, for the Selreto bake component.
    /// </summary>
    public class AddAngDim : EF_Component
    {
        /// <summary>
        /// Set only by the context menu item and false after construction; when true, SolveInstance
        /// reflects P1 and P2 through the origin before building the arc.
        /// </summary>
        private bool mirrorDim;

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.primary; }
        }

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            // The item's checked state mirrors mirrorDim, and clicking it runs onMirrorDimension.
            Menu_AppendItem(menu, "Mirror dimension line", onMirrorDimension, true, mirrorDim).ToolTipText =
                   "When checked, the dimension line will be mirrored to the other side";
        }

        public AddAngDim() : base("Define angular dimension (R6)", "AngularDim (R6)", "Define angular dimension object to send to Selreto bake component", "Selreto (R6)", "04 Annotations")
        {
            mirrorDim = false;
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Origin", "PO", "Center of angular dimension", GH_ParamAccess.item);
            pManager.AddPointParameter("Point 1", "P1", "First dimension point", GH_ParamAccess.item);
            pManager.AddPointParameter("Point 2", "P2", "Second dimension point", GH_ParamAccess.item);
            // The offset becomes the arc radius: GetArc scales both point directions to this
            // length.
            pManager.AddNumberParameter("Offset", "O", "Dimension offset from plane origin", GH_ParamAccess.item, 100.0);
            // There is no default here, so an unconnected Flip leaves the local flag at false and
            // GetArc returns the smaller angle.
            pManager.AddBooleanParameter("Flip", "F", "Flip dimension to return largest angle", GH_ParamAccess.item);
            pManager.AddTextParameter("Dimension style", "[]S", "Dimension style. Connect ValueList for active dimstyles.", GH_ParamAccess.item, "Default");
            pManager.AddTextParameter("Overwrite Text", "T", "Overwrite Dimension Text", GH_ParamAccess.item);

            // Inputs 0 to 2 stay required; if any is missing, SolveInstance returns before setting
            // any output.
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
            pManager[6].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Angular Dimension", "D", "Angular dimension to be fed into the Selreto Bake component", GH_ParamAccess.item);
        }

        protected override void BeforeSolveInstance()
        {
            // Removing before adding leaves exactly one subscription, however many times a
            // solution runs.
            base.Params.Input[5].ObjectChanged -= StyleParamChanged;
            base.Params.Input[5].ObjectChanged += StyleParamChanged;
        }

        public override void RemovedFromDocument(GH_Document document)
        {
            base.Params.Input[5].ObjectChanged -= StyleParamChanged;
        }

        protected void StyleParamChanged(object sender, EventArgs e)
        {
            GH_ObjectChangedEventArgs ghEvent = e as GH_ObjectChangedEventArgs;
            // Only nickname changes rebuild the list; other object changes on the style input are
            // ignored.
            if (ghEvent.Type != GH_ObjectEventType.NickName)
                return;

            // Index 5 is the Dimension style input registered above.
            FillStyleList(5);
        }

        protected void FillStyleList(int listInput)
        {
            List<GH_ValueListItem> lines = new List<GH_ValueListItem>();
            foreach (DimensionStyle style in RhinoDoc.ActiveDoc.DimStyles)
            {
                string name = style.Name;
                // The item's expression is the name wrapped in double quotes, so it evaluates as a
                // text literal; a style named Default gets "Default" with quotes.
                string code = "\"" + name + "\"";

                GH_ValueListItem item = new GH_ValueListItem(name, code);
                lines.Add(item);
            }
            UpdateValList(listInput, lines);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var doc = Rhino.RhinoDoc.ActiveDoc;
            Point3d OR = new Point3d();
            if (!DA.GetData(0, ref OR)) return;
            Point3d P1 = new Point3d();
            if (!DA.GetData(1, ref P1)) return;
            Point3d P2 = new Point3d();
            if (!DA.GetData(2, ref P2)) return;
            double offset = 0;
            DA.GetData(3, ref offset);
            bool large = false;
            DA.GetData(4, ref large);
            string style = string.Empty;
            DA.GetData(5, ref style);
            // An empty string here means no text override is applied further down.
            string text = string.Empty;
            DA.GetData(6, ref text);

            if (this.mirrorDim)
            {
                // Each point becomes 2·OR − P; with OR at (0,0,0) and P1 at (10,0,0), P1 becomes
                // (−10,0,0). The angle between the rays is unchanged, but the arc moves to the
                // opposite side of the origin.
                P1 = OR - (P1 - OR);
                P2 = OR - (P2 - OR);
            }

            var arc = GetArc(OR, P1, P2, offset, large);

            // The second argument is zero, so the dimension line sits on the arc itself.
            var ad = new AngularDimension(arc, 0);
            double Ang = arc.AngleDegrees;

            // Values are compared after rounding to whole degrees; if the arc spans 90 but the
            // dimension reports 270, the dimension is rebuilt from the same arc run in the reverse
            // direction.
            if (Math.Round(Ang) != Math.Round(ad.NumericValue))
            {
                var curve = arc.ToNurbsCurve();
                curve.Reverse();
                Arc revarc;
                curve.TryGetArc(out revarc);
                ad = new AngularDimension(revarc, 0);
            }

            // The reversed arc still did not give the arc's angle, so the last attempt searches
            // shifted positions.
            if (Math.Round(Ang) != Math.Round(ad.NumericValue))
            {
                ad = TryRandomMove(OR, P1, P2, offset, large, Ang);
            }

            bool styleNotFound = false;
            ad.ParentDimensionStyle = FrontUTFunctions.FindStyleByName(style, doc, out styleNotFound);
            if (styleNotFound)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, @"Dimension Style: " + style + " is not found in the Rhino Document.");

            //Optional Text Overwrite
            if (text != string.Empty)
                ad.PlainText = text;


            // The wrapper stores the forward arc from GetArc, even when the dimension was built
            // from the reversed or shifted one.
            SelretoAngularDimension d = new SelretoAngularDimension(ad, arc);

            // An invalid dimension produces a null output plus an error, not a partial object.
            if (!ad.IsValid) 
            {
                d = null;
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, @"Angular Dimension is not valid. Might be zero angle.");
            }

            // Output our Dimension object
            DA.SetData(0, d); // The final dimension is returned from this component
        }

        /// <summary>
        /// Rebuilds the arc with all three points moved by one random vector until the dimension's
        /// rounded value equals the target angle, then moves that dimension back by the same
        /// vector. It tries 10 rounds of 200 draws; in round j each vector component lies in [0,
        /// arc length × 10^j), so an arc of length 157 gives components below 157 in round 0 and
        /// below 1570 in round 1. If no draw matches, the last candidate is still moved back and
        /// returned.
        /// </summary>
        private AngularDimension TryRandomMove(Point3d OR, Point3d P1, Point3d P2, double offset, bool large, double angle)
        {
            var arc = GetArc(OR, P1, P2, offset, large);
            AngularDimension ad = new AngularDimension(arc, 0);
            Random rand = new Random();
            Vector3d vec = new Vector3d();
            for (int j = 0; j < 10; j++)
            {
                for (int i = 0; i < 200; i++)
                {
                    double x = rand.NextDouble() * arc.Length * Math.Pow(10, j);
                    double y = rand.NextDouble() * arc.Length * Math.Pow(10, j);
                    double z = rand.NextDouble() * arc.Length * Math.Pow(10, j);
                    vec = new Vector3d(x, y, z);

                    arc = GetArc(OR + vec, P1 + vec, P2 + vec, offset, large);
                    ad = new AngularDimension(arc, 0);
                    if (Math.Round(ad.NumericValue) == Math.Round(angle))
                        break;
                }
                // The inner break only leaves the inner loop, so the match is tested again here to
                // end the outer loop.
                if (Math.Round(ad.NumericValue) == Math.Round(angle))
                    break;
            }

            // vec holds the shift of the last candidate built, so undoing it puts the dimension
            // back at the original points.
            ad.Transform(Transform.Translation(-vec));
            return ad;
        }

        /// <summary>
        /// Returns a three-point arc of radius offset around OR. It starts on the ray toward P1,
        /// ends on the ray toward P2 and passes through the bisector point. Example: OR at the
        /// origin, P1 (10,0,0), P2 (0,5,0), offset 100 give ends (100,0,0) and (0,100,0). The
        /// midpoint (50,50,0) leads to an arc point at about (70.7,70.7,0), a 90° arc. With large
        /// set, the arc point is (−70.7,−70.7,0), which gives the 270° arc.
        /// </summary>
        private Arc GetArc(Point3d OR, Point3d P1, Point3d P2, double offset, bool large)
        {
            Point3d arcPt = new Point3d();

            var vec1 = P1 - OR;
            var vec2 = P2 - OR;
            vec1.Unitize(); vec2.Unitize();
            vec1 = vec1 * offset; vec2 = vec2 * offset;

            P1 = OR + vec1;
            P2 = OR + vec2;

            var vec3 = ((P1 + P2) / 2) - OR;
            // When P1 and P2 lie on opposite rays, their midpoint is OR and the zero vector cannot
            // be unitized, so a vector perpendicular to vec1 stands in as the bisector.
            if (!vec3.Unitize()) { vec3.PerpendicularTo(vec1); vec3.Unitize(); }
            vec3 = vec3 * offset;
            if (large) vec3 = -vec3;
            arcPt = OR + vec3;
            return new Arc(P1, arcPt, P2);
        }

        private void onMirrorDimension(Object sender, EventArgs e)
        {
            // The undo record is taken before the toggle, so undo restores the previous mirror
            // state; ExpireSolution then recomputes with the new value.
            RecordUndoEvent("Check Mirror Dimension");
            this.mirrorDim = !this.mirrorDim;
            this.ExpireSolution(true);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Selreto.Properties.Resources.addAngDim; }
        }
        public override Guid ComponentGuid
        {
            get { return new Guid("ff0714aa-18d8-4d4d-a6a2-3180e2892539"); }
        }
    }
}
