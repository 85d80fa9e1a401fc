/*
 * Grasshopper component, hidden from the toolbar, that turns two points, an optional plane, an
 * offset and a style name into a SelretoLinearDimension for a separate bake component, and draws a
 * wire preview of where the dimension line would sit. SolveInstance takes or builds the dimension
 * plane, expresses both points in that plane's 2D coordinates and appends one preview polyline per
 * call to prevPolyLines. DrawViewportWires draws those polylines, and ClippingBox reports
 * prevBoundingBox to the viewport. ClearData empties the polyline list before a new solution run.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino;
using System.Data;
using Grasshopper.Kernel;


namespace Selreto.Obsolete
{
    public class AddLinDim2_OBSOLETE : GH_Component
    {
        /// <summary>
        /// Preview polylines, one per SolveInstance call; filled in SolveInstance, drawn in
        /// DrawViewportWires and emptied in ClearData.
        /// </summary>
        List<Polyline> prevPolyLines = new List<Polyline>();
        /// <summary>
        /// Preview extent returned through ClippingBox; each SolveInstance call unions its own box
        /// into this field.
        /// </summary>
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
            // Nothing is drawn while the component is locked or before any solution has added a
            // polyline.
            if (Locked) { return; }
            if (prevPolyLines == null) { return; }
            if (prevPolyLines.Count.Equals(0)) { return; }

            System.Drawing.Color col = args.WireColour;               // standard color
            if (Attributes.Selected) { col = args.WireColour_Selected; } // selection color

            for (int i = 0; i <= prevPolyLines.Count - 1; i++)
            {
                Point3d[] pointArray = prevPolyLines[i].ToArray();
                args.Display.DrawPolyline(pointArray, col);
            }
        }

        public AddLinDim2_OBSOLETE()
          : base("Create Linear Dimension", "LinearDim",
              "Create linear dimension object to send to Selreto bake component",
              "Selreto", "Z_Obsolete")
        {
        }
        #region INPUT

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Point 1", "P1", "First dimension point", GH_ParamAccess.item);
            pManager.AddPointParameter("Point 2", "P2", "Second dimension point", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Dimension plane", "P", "Plane for dimension. If omitted, dimension will be aligned", GH_ParamAccess.item);
            pManager.AddNumberParameter("Offset", "O", "Dimension offset from P1", GH_ParamAccess.item, 0);
            pManager.AddTextParameter("Dimension style", "S", "Dimension style. If the provided style is not found, the active style will be used", GH_ParamAccess.item);

            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
        }
        #endregion

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Linear Dimension", "G", "Linear dimension to be fed into the Selreto Bake component");

        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Point3d sP = new Point3d();
            Point3d eP = new Point3d();
            if (!DA.GetData<Point3d>(0, ref sP)) { return; }
            if (!DA.GetData<Point3d>(1, ref eP)) { return; }
            Plane pl = new Plane();
            // The plane input is optional; when nothing arrives, pl stays the parameterless Plane,
            // which is not valid, so the default plane below is built.
            DA.GetData<Plane>(2, ref pl);
            double offset = 0;
            DA.GetData<double>(3, ref offset);
            string style = string.Empty;
            DA.GetData<string>(4, ref style);
            if (!pl.IsValid)
            {
                //Create a default plane for the dimension
                Vector3d vec1 = new Vector3d(eP.X - sP.X, eP.Y - sP.Y, eP.Z - sP.Z);
                var vec2 = new Vector3d(0, 0, -1);
                Vector3d vec3 = new Vector3d();
                // For P1=(0,0,0) and P2=(10,0,0), (10,0,0)×(0,0,-1)=(0,10,0), so the plane's X
                // runs toward P2 and its Y runs along world +Y.
                vec3 = Vector3d.CrossProduct(vec1, vec2);
                // When P1 and P2 differ only in Z, the cross product with -Z is zero, so the world
                // X axis is used instead; e.g. P2-P1=(0,0,3) gives (0,3,0).
                if (vec3.IsZero) { vec3 = Vector3d.CrossProduct(vec1, Vector3d.XAxis); }
                pl = new Plane(sP, vec1, vec3);
            }
            // The origin is moved to P1 even for a supplied plane, so P1 always remaps to (0,0)
            // and P2 is measured from it.
            pl.Origin = sP;

            Point3d p1 = new Point3d(); Point3d p2 = new Point3d();

            // Only X and Y of the remapped points are kept, so any height above the plane is
            // dropped; in the example above p2 becomes (10,0).
            pl.RemapToPlaneSpace(sP, out p1);
            pl.RemapToPlaneSpace(eP, out p2);

            // The third point carries the offset as its Y coordinate, with a fixed X of 500.
            SelretoLinearDimension elDim = new SelretoLinearDimension(pl, new Point2d(p1.X, p1.Y), new Point2d(p2.X, p2.Y)
                , new Point2d(500, offset));
            // The style is looked up by name in the active document, and whatever FindName returns
            // is assigned as the parent style.
            DimensionStyle ds = RhinoDoc.ActiveDoc.DimStyles.FindName(style);
            elDim.ParentDimensionStyle = ds;

            //create a vector 3d with magnitude equal to the offset
            Vector3d normalVec = pl.YAxis;
            normalVec.Unitize();
            // Scaling the unit Y axis by the offset gives the preview's shift; with an offset of 5
            // in the example, the vector is (0,5,0).
            normalVec *= offset;
            var paraVec = pl.XAxis;

            //create a transform based on that vector
            Transform normalTr = new Transform();
            normalTr = Transform.Translation(normalVec);
            Point3d sPTrans = new Point3d(sP);
            Point3d eTrans;

            sPTrans.Transform(normalTr);

            //make the point cloacest to the line by closestpoint()
            Line ln = new Line(sPTrans, paraVec);
            // Passing false makes the line infinite, so eTrans is P2 projected onto the offset
            // line; in the example sPTrans=(0,5,0) and eTrans=(10,5,0).
            eTrans = ln.ClosestPoint(eP, false);

            //bonus - preview the new line
            List<Point3d> pointList = new List<Point3d>();
            // The preview runs from P1 up to the offset line, along it, and back down to P2, e.g.
            // (0,0,0),(0,5,0),(10,5,0),(10,0,0).
            pointList.Add(sP); pointList.Add(sPTrans); pointList.Add(eTrans); pointList.Add(eP);
            prevPolyLines.Add(new Polyline(pointList));
            var bounds = new BoundingBox(p1,eTrans);
            prevBoundingBox.Union(bounds);

            DA.SetData(0, elDim);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.addLinDim;
            }
        }
        public override Guid ComponentGuid
        {
            // Fixed identifier Grasshopper uses to match saved definitions to this component;
            // changing it stops existing files from finding it.
            get { return new System.Guid("{fe16f6c8-a23c-4bb9-83c0-d9e3b7f98231}"); }
        }
    }
}
