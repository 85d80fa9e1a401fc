/*
 * Grasshopper component, hidden from the toolbar, that builds a SelretoLeader from a text, a point
 * list, an optional plane and a style name for a separate bake component, and previews the leader
 * as a wire polyline with an arrowhead. SolveInstance fits a plane when no valid one is given. It
 * then remaps every point into that plane's 2D coordinates and appends the original 3D points as a
 * preview polyline to prevPolyLines. DrawViewportWires draws each polyline with an arrowhead at
 * its first point. The preview extent is reset on the first iteration of each solution and grown
 * by every later one, while ClearData empties the polylines.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino;
using System.Data;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using System.Drawing;


namespace Selreto.Obsolete
{
    public class addLeader2_OBSOLETE : GH_Component
    {
        /// <summary>
        /// Every entry has at least two points, because SolveInstance rejects shorter lists before
        /// adding; DrawViewportWires relies on this when it reads pointArray[1].
        /// </summary>
        List<Polyline> prevPolyLines = new List<Polyline>();
        BoundingBox prevBoundingBox = new BoundingBox();

        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.hidden;
            }
        }

        public override void ClearData()
        {
            base.ClearData();
            prevPolyLines.Clear();
        }

        public override bool IsPreviewCapable { get { return true; } }
        public override BoundingBox ClippingBox { get { return prevBoundingBox; } }

        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            if (Locked) { return; }
            if (prevPolyLines.Count.Equals(0)) { return; }

            System.Drawing.Color col = args.WireColour;               // standard color
            if (Attributes.Selected) { col = args.WireColour_Selected; } // selection color

            for (int i = 0; i <= prevPolyLines.Count - 1; i++)
            {
                Point3d[] pointArray = prevPolyLines[i].ToArray();
                args.Display.DrawPolyline(pointArray, col);
                Point3d pt1 = pointArray[0];
                Point3d pt2 = pointArray[1];
                // The direction points from the second point toward the first, so the head sits on
                // the first point facing away from the leader; e.g. pt1=(0,0,0) and pt2=(5,0,0)
                // give (-5,0,0).
                Vector3d vec= new Vector3d(pt1 - pt2);
                args.Display.DrawArrowHead(pt1, vec, col, 20, 20);
            }
        }

        public addLeader2_OBSOLETE()
          : base("Create Leader", "Leader",
              "Create Leader object to Rhino document",
              "Selreto", "Z_Obsolete")
        {
        }
        #region INPUT

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Text", "T", "Text to add to leader", GH_ParamAccess.item);
            pManager.AddPointParameter("Points", "P", "List of points that define the leader, starting with the arrow point", GH_ParamAccess.list);
            // Plane.Unset is not valid, so an omitted plane falls through to fitPlaneThroughPts in
            // SolveInstance.
            pManager.AddPlaneParameter("Plane", "P", "Plane for leader placement. If omitted, a plane will be fit through the points", GH_ParamAccess.item, Plane.Unset);
            pManager.AddTextParameter("Dimension style", "S", "Dimension style. If the provided style is not found, the active style will be used", GH_ParamAccess.item, "");

            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }
        #endregion

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Leader", "G", "Leader object to be fed into the Selreto Bake component");

        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Point3d> PreviewPts = new List<Point3d>();
            // Iteration 0 is the first call of a solution, so the preview extent starts empty
            // there and later iterations union into it.
            if (DA.Iteration.Equals(0))
            {
                PreviewPts = new List<Point3d>();
                prevBoundingBox = BoundingBox.Empty;
            }

            PreviewPts = new List<Point3d>();

            string text = string.Empty;
            if (!DA.GetData<string>(0, ref text)) { return; }
            List<GH_Point> ptList = new List<GH_Point>();
            

            if (!DA.GetDataList<GH_Point>(1, ptList)) { return; }
            // A leader needs an arrow point plus at least one more point; fewer stops this
            // iteration with an error and no output.
            if (ptList.Count < 2)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Insufficient points are provided. Make sure to provide at least two points per leader");
                return;
            }

            Plane pl = Plane.Unset;
            DA.GetData<Plane>(2, ref pl);
            // A missing or invalid plane is replaced by one fitted through the points; if that
            // also comes back invalid, no leader is output.
            if (!pl.IsValid) { pl = fitPlaneThroughPts(ptList); }
            if (!pl.IsValid) { return; }

            string style = string.Empty;
            DA.GetData<string>(3, ref style);

            RhinoDoc doc = RhinoDoc.ActiveDoc;

            if (ptList.Count < 1) { return; }
            // An empty text ends the iteration without output, even when the points and plane were
            // valid.
            if (string.IsNullOrEmpty(text)) { return; }

            Point3d pt = new Point3d();
            Point2d ptProjected = new Point2d();

            //make leader object to add to rihnodoc
            SelretoLeader elLeader = new SelretoLeader();
            elLeader.Text = text;
            elLeader.Plane = pl;
            // The style index is resolved by name through a helper that receives the document by
            // reference.
            elLeader.Index = FrontUTFunctions.FindOrAddStyleIndexByName(style, ref doc);

            //translating the points in leader to the current plane
            for (int i = 0; i <= ptList.Count - 1; i++)
            {
                //transform the point
                Point3d currPt = ptList[i].Value;
                PreviewPts.Add(currPt);
                // Only X and Y of the remapped point are kept, which flattens each point onto the
                // plane; with a fitted plane, the first point lands at (0,0).
                pl.RemapToPlaneSpace(currPt, out pt);

                //make a point2d with the remapped values and add it to the Leader
                ptProjected.X = pt.X; ptProjected.Y = pt.Y;
                // Point2d is a value type, so each Add stores its own copy even though ptProjected
                // is reused across the loop.
                elLeader.Add(ptProjected);
            }

            // The preview uses the original 3D points, not the flattened 2D ones.
            prevPolyLines.Add(new Polyline(PreviewPts));
            prevBoundingBox.Union((new BoundingBox(PreviewPts)));

            DA.SetData(0, elLeader);
        }
        #region HELPER FUNCTIONS
        /// <summary>
        /// Returns default(Plane), which is not valid, for an empty list, and skips null or invalid
        /// entries. One usable point gives a plane parallel to world XY at that point. More points
        /// give a best-fit plane whose origin is moved onto the first usable point, so that point
        /// remaps to (0,0).
        /// </summary>
        Plane fitPlaneThroughPts(List<GH_Point> ptList)
        {
            int gh_pointsListCount = ptList.Count;
            if ((gh_pointsListCount).Equals(0)) { return default(Plane); }
            List<Point3d> points = new List<Point3d>();
            for (int i = 0; i <= ptList.Count - 1; i++)
            {
                if (ptList[i] != null && ptList[i].IsValid) { points.Add(ptList[i].Value); }
            }
            int ptsCount = points.Count;
            if ((ptsCount).Equals(1))
            {
                return new Plane(points[0], Vector3d.XAxis, Vector3d.YAxis);
            }
            else
            {
                Plane iPlane;
                Plane.FitPlaneToPoints(points, out iPlane);
                iPlane.Origin = points[0];
                return iPlane;
            }
        }
        #endregion

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.addLeader;
            }
        }
        public override Guid ComponentGuid
        {
            // Fixed identifier Grasshopper uses to match saved definitions to this component.
            get { return new System.Guid("{7c89e5e7-b697-43f6-8f5f-548ee04b0504}"); }
        }
    }
}
