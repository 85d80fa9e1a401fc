using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Selreto
{
    /// <summary>
    /// Defines a Leader from text, points, a plane and a dimension style, and outputs it wrapped in
    /// an SelretoLeader for the Selreto Bake component.
    /// </summary>
    public class AddLeader : EF_Component
    {
        /// <summary>
        /// Each implementation of GH_Component must provide a public
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear,
        /// Subcategory the panel. If you use non-existing tab or panel names,
        /// new tabs/panels will automatically be created.
        /// </summary>
        public AddLeader()
          : base("Define Leader(R6)", "Leader (R6)",
              "Define Leader object to Rhino document",
              "Selreto (R6)", "04 Annotations")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Text", "T", "Text to add to leader", GH_ParamAccess.item);
            pManager.AddPointParameter("Points", "P", "Points that define leader, starting with the arrow point", GH_ParamAccess.list);
            pManager.AddPlaneParameter("Plane", "P", "Plane for leader placement. If omitted World XY will be used", GH_ParamAccess.item, Plane.WorldXY);
            pManager.AddTextParameter("Dimension style", "[]S", "Dimension style. Connect ValueList for active dimstyles.", GH_ParamAccess.item, "Default");

            // Index 3 is the style input, the same index the value-list handler below is wired to.
            pManager[3].Optional = true;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Leader", "D", "Leader object to be fed into the Selreto Bake component");
        }


        protected override void BeforeSolveInstance()
        {
            // Removing before adding keeps exactly one subscription although this runs before
            // every solution. Removing a handler that is not attached does nothing, and a new
            // delegate for the same method and target matches the old one.
            Params.Input[3].ObjectChanged -= new IGH_DocumentObject.ObjectChangedEventHandler(this.StyleParamChanged);
            Params.Input[3].ObjectChanged += new IGH_DocumentObject.ObjectChangedEventHandler(this.StyleParamChanged);
        }

        protected void StyleParamChanged(object sender, EventArgs e)
        {
            // Only a change of wires into the style input refills the list, so connecting a value
            // list fills it with the document's styles.
            if (((GH_ObjectChangedEventArgs)e).Type != GH_ObjectEventType.Sources) { return; }
            FillStyleList(3);
        }

        /// <summary>
        /// Builds one value-list item per dimension style in the active document. The expression
        /// wraps the name in double quotes so the list yields a text value, e.g. Default becomes
        /// "Default".
        /// </summary>
        protected void FillStyleList(int listInput)
        {
            List<Grasshopper.Kernel.Special.GH_ValueListItem> styleList = new List<Grasshopper.Kernel.Special.GH_ValueListItem>();
            foreach (Rhino.DocObjects.DimensionStyle style in Rhino.RhinoDoc.ActiveDoc.DimStyles)
            {
                string dimStyle = style.Name;
                string dimStyleExpr = "\"" + dimStyle + "\"";
                Grasshopper.Kernel.Special.GH_ValueListItem li = new Grasshopper.Kernel.Special.GH_ValueListItem(dimStyle, dimStyleExpr);
                styleList.Add(li);
            }
            UpdateValList(listInput, styleList);
        }

        /// <summary>
        /// Detaches the handler so a component removed from the canvas no longer refills the list.
        /// </summary>
        public override void RemovedFromDocument(GH_Document document)
        {
            Params.Input[3].ObjectChanged -= new IGH_DocumentObject.ObjectChangedEventHandler(this.StyleParamChanged);
        }


        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var doc = Rhino.RhinoDoc.ActiveDoc;

            // declare variables
            List<Point3d> leaderPts = new List<Point3d>();

            string leaderText = string.Empty;
            // get leader text
            if (!DA.GetData(0, ref leaderText))
            { return; }

            List<GH_Point> gPts = new List<GH_Point>();
            // get leader pts
            if (!DA.GetDataList(1, gPts))
            { return; }

            // Starts unset so that a plane that cannot be read, or an invalid one, falls through
            // to fitting a plane through the points.
            Plane refPlane = Plane.Unset;
            // get ref plane
            DA.GetData(2, ref refPlane);
            if (!refPlane.IsValid)
            {
                refPlane = fitPlaneThroughPts(gPts);
            }
            // An empty point list gives default(Plane), whose axes are zero vectors; this check
            // stops the solution there.
            if (!refPlane.IsValid)
            { return; }                      

            string dimstyle = string.Empty;
            DA.GetData(3, ref dimstyle);          

            // Empty text or no points give no output. The plane is resolved first because fitting
            // handles an empty list on its own.
            if (gPts.Count < 1 || string.IsNullOrEmpty(leaderText))
            { return; }

            // put points to plane
            for (int i = 0; i < gPts.Count; i++)
            {
                // Projecting every point onto the plane keeps the leader flat even when the input
                // points are not coplanar.
                leaderPts.Add(refPlane.ClosestPoint(gPts[i].Value));
            }
            
            // Moves the plane origin to the arrow point, which is the first projected point.
            refPlane.Origin = leaderPts[0];

            // Create leader
            bool dimstyleNotFound;
            Leader _leader = Leader.Create(leaderText, refPlane, FrontUTFunctions.FindStyleByName(dimstyle, doc, out dimstyleNotFound), leaderPts.ToArray());
            SelretoLeader leader = new SelretoLeader(_leader);
            // An unknown style only raises a warning; the leader is still output with whatever
            // style the lookup returned.
            if (dimstyleNotFound) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Dimension Style: " + dimstyle + " is not found in the Rhino Document."); }

            DA.SetData(0, leader);
        }

        /// <summary>
        /// Null and invalid points are skipped. A single valid point gives a plane parallel to
        /// World XY through it; more points give a best-fit plane.
        /// </summary>
        private Plane fitPlaneThroughPts(List<GH_Point> ptList)
        {
            List<Point3d> points;
            // check if any points in list
            int ptCount = ptList.Count;           

            if (ptCount.Equals(0))
            {
                return default(Plane);
            }
            else
            {
                points = new List<Point3d>();
                for (int i = 0; i <= ptList.Count - 1; i++)
                {
                    if (ptList[i] != null && ptList[i].IsValid)
                    { points.Add(ptList[i].Value); }
                }

                // deal with one point
                if (points.Count == 1)
                {
                    return new Plane(points[0], Vector3d.XAxis, Vector3d.YAxis);
                }

                Plane p;
                Plane.FitPlaneToPoints(points, out p);
                // Resets the origin to the first valid point rather than keeping whatever origin
                // the fit chose.
                p.Origin = points[0];
                return p;

            }
        }

        /// <summary>
        /// The Exposure property controls where in the panel a component icon 
        /// will appear. There are seven possible locations (primary to septenary), 
        /// each of which can be combined with the GH_Exposure.obscure flag, which 
        /// ensures the component will only be visible on panel dropdowns.
        /// </summary>
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.primary; }
        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Selreto.Properties.Resources.addLeader;
            }
        }

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{97e44e9e-d181-4285-8922-8fd4ba6aff90}"); }
        }
    }
}
