/*
 * Builds angular dimensions from a centre point and two points and previews each one as an arc
 * with two radius lines. SolveInstance places the arc ends at radius Offset along the rays, or
 * along the opposite rays when mirroring is on, and picks a middle point on the bisector. It then
 * retries with the other side, swapped ends and small nudges until the measured value lies on the
 * side of 180 degrees that Flip asks for. Each iteration appends its arc, lines and bounds to
 * preview lists that are reset on the first iteration, drawn in DrawViewportWires and emptied in
 * ClearData.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;

using Rhino.Geometry;
using Rhino;
using Rhino.DocObjects;
using Rhino.Collections;
using Rhino.Display;

using Selreto.Properties;

namespace Selreto.Obsolete
{
    public class addAngDim2_OBSOLETE : GH_Component
    {
        public override GH_Exposure Exposure => GH_Exposure.hidden;

        /// <summary>
        /// Emptying the preview lists along with the solution data stops stale arcs from being
        /// drawn.
        /// </summary>
        public override void ClearData()
        {
            base.ClearData();
            if (this.prevArcs != null)
            {
                this.prevArcs.Clear();
            }
            if (this.prevLines != null)
            {
                this.prevLines.Clear();
            }
        }

        public override bool IsPreviewCapable
        {
            get { return true; }
        }

        /// <summary>
        /// The union of all previewed arcs and origins, so the viewport does not clip them.
        /// </summary>
        public override BoundingBox ClippingBox
        {
            get { return this.prevBoundingBox; }
        }

        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            // Nothing is drawn when the component is locked or before any arc and its lines exist.
            if (Locked)
                return;
            if (this.prevArcs == null)
                return;
            if (this.prevArcs.Count.Equals(0))
                return;
            if (this.prevLines == null)
                return;
            if (this.prevLines.Count.Equals(0))
                return;
            var col = args.WireColour;
            // A selected component draws in the selection colour.
            if (Attributes.Selected)
                col = args.WireColour_Selected;
            for (int i = 0; i <= this.prevArcs.Count - 1; i++)
            {
                var arc = this.prevArcs[i];
                args.Display.DrawArc(arc, col);
            }
            for (int i = 0; i <= this.prevLines.Count - 1; i++)
            {
                var line = this.prevLines[i];
                args.Display.DrawLine(line, col);
            }
        }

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
            get { return new Guid("{622837f2-1b87-4f2d-a0af-41c4d7bf8cde}"); }
        }

        /// <summary>
        /// Initializes a new instance of the addAngDim2_OBSOLETE class.
        /// </summary>
        public addAngDim2_OBSOLETE() :
          base("Create angular dimension", "AngularDim", "Create angular dimension object to send to Selreto bake component", "Selreto", "Z_Obsolete")
        { }

        /// <summary>
        /// Preview geometry accumulated across iterations: one arc and two lines per solved item.
        /// </summary>
        private List<Arc> prevArcs;
        private List<Line> prevLines;
        private BoundingBox prevBoundingBox;
        protected override void AppendAdditionalComponentMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            Menu_AppendItem(menu, "Mirror dimension line", this.onMirrorDimension, true, this.mirrorDim).ToolTipText = "When checked, the dimension line will be mirrored to the other side";
        }
        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Origin", "PO", "Center of angular dimension", GH_ParamAccess.item);
            pManager.AddPointParameter("Point 1", "P1", "First dimension point", GH_ParamAccess.item);
            pManager.AddPointParameter("Point 2", "P2", "Second dimension point", GH_ParamAccess.item);
            pManager.AddNumberParameter("Offset", "O", "Dimension offset from plane origin", GH_ParamAccess.item, 100);
            pManager.AddBooleanParameter("Flip", "F", "Flip dimension to return largest angle", GH_ParamAccess.item);
            pManager.AddTextParameter("Dimension style", "S", "Dimension style. If the provided style is not found, the active style will be used", GH_ParamAccess.item);
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Angular Dimension", "G", "Angular dimension to be fed into the Selreto Bake component", GH_ParamAccess.item);
        }
        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Preview state is reset only on the first iteration so later iterations add to it
            // rather than replace it.
            if (DA.Iteration == 0)
            {
                this.prevBoundingBox = BoundingBox.Empty;
                this.prevArcs = new List<Arc>();
                this.prevLines = new List<Line>();
            }

            //Get Object
            Point3d OR = default(Point3d);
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
            var P3 = new Point3d();
            var vec1 = P1 - OR;
            var vec2 = P2 - OR;
            vec1.Unitize();
            vec2.Unitize();
            vec1 *= offset;
            vec2 *= offset;
            // Mirroring points both arc ends along the opposite rays, putting the dimension on the
            // other side of the origin.
            if (this.mirrorDim)
            {
                P1 = OR - vec1;
                P2 = OR - vec2;
            }
            else
            {
                P1 = OR + vec1;
                P2 = OR + vec2;
            }

            var vec3 = (P1 + P2) / 2 - OR;
            // When the two ends are opposite, the midpoint is OR and cannot be unitized, so a
            // direction perpendicular to the first ray is used.
            if (!vec3.Unitize()) { vec3.PerpendicularTo(vec1); vec3.Unitize(); }
            vec3 *= offset;
            P3 = OR + vec3;
            SelretoAngularDimension dim;
            Arc prevArc = new Arc();
            dim = angDim3Pt(P1, P3, P2, 0, out prevArc);
            var rawVal = dim.NumericValue;
            var delta = 0d;
            // Without Flip a value above 180 is rejected; with Flip a value below 180 is. Example:
            // a 90 degree arc with Flip set fails this test, so the middle point moves to the
            // opposite side.
            if (flip ? rawVal < 180 : rawVal > 180)
            {
                P3 = OR - vec3;
                dim = angDim3Pt(P1, P3, P2, 0, out prevArc);
                rawVal = dim.NumericValue;
                if (flip ? rawVal < 180 : rawVal > 180)
                {
                    // The third attempt keeps the original middle point but swaps start and end.
                    P3 = OR + vec3;
                    dim = angDim3Pt(P2, P3, P1, 0, out prevArc);
                    rawVal = dim.NumericValue;
                    var sign = 1;
                    while (flip ? rawVal < 180 : rawVal > 180)
                    {
                        // Scaling the vectors in place compounds the steps: with offset 100, P1
                        // moves by 1, then 0.02, then 0.0006. The loop ends when the value passes
                        // or after 150 steps.
                        delta = sign * 0.01;
                        vec1 *= delta; vec2 *= delta; vec3 *= delta;
                        P1 += vec1; P2 += vec2; P3 += vec3;
                        dim = angDim3Pt(P2, P3, P1, 0, out  prevArc);
                        rawVal = dim.NumericValue;
                        sign++;
                        if (sign > 150)
                        {
                            break;
                        }
                    }
                }
            }

            // The arc from the last attempt is the one previewed, with lines from OR to each end.
            prevArcs.Add(prevArc);
            prevLines.Add(new Line(OR, prevArc.StartPoint));
            prevLines.Add(new Line(OR, prevArc.EndPoint));
            prevBoundingBox.Union(prevArc.BoundingBox());
            prevBoundingBox.Union(OR);

            // delta stays 0 unless the nudging loop ran, when it is positive, so the warning only
            // follows a nudge; it reports the last step factor, not the total movement.
            if (delta > 0) AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "A dimension had to be offset by " + delta.ToString() + " in order to align it correctly");

            // An empty or unknown style name falls back to the document's current style.
            var style = string.IsNullOrEmpty(_DimStyle) ? null : RhinoDoc.ActiveDoc.DimStyles.FindName(_DimStyle);
            if (style == null) style = RhinoDoc.ActiveDoc.DimStyles.Current;
            dim.ParentDimensionStyle = style;

            DA.SetData(0, dim);

        }


        private bool mirrorDim = false;
        private void onMirrorDimension(object sender, EventArgs e)
        {
            base.RecordUndoEvent("Check Mirror Dimension");
            this.mirrorDim = !this.mirrorDim;
            this.ExpireSolution(true);
        }

        /// <summary>
        /// The arc passes through the middle argument between the two ends; it is also returned
        /// through prevArc for the preview.
        /// </summary>
        private SelretoAngularDimension angDim3Pt(Point3d P1, Point3d P2, Point3d P3, double offset, out Arc prevArc)
        {
            var arc = new Arc(P1, P2, P3);

            var AD = new SelretoAngularDimension(arc, offset);

            prevArc = arc;
            return AD;
        }
    }
}
