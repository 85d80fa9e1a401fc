using System;

using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;

namespace Selreto
{
    /// <summary>
    /// Hidden exposure keeps the component out of the tabs, while files that already contain it can
    /// still load it.
    /// </summary>
    public class AddLinDim3_OBSOLETE : GH_Component
    {
        public override Grasshopper.Kernel.GH_Exposure Exposure
        {
            get { return GH_Exposure.hidden; }
        }
        RhinoDoc doc = RhinoDoc.ActiveDoc;//the current active rhino document


        /// <summary>
        /// Initializes a new instance of the AddLinDim class.
        /// </summary>
        public AddLinDim3_OBSOLETE()
            : base("Create Linear Dimension [OBSOLETE]", "LinearDim",
                "Create linear dimension object to send to Selreto bake component",
                "Selreto", "Annotations")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Point 1", "P1", "First dimension point", GH_ParamAccess.item);
            pManager.AddPointParameter("Point 2", "P2", "Second dimension point", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Dimension plane", "P", "Plane for dimension. If omitted, dimension will be aligned", GH_ParamAccess.item);
            pManager.AddNumberParameter("Offset", "O", "Dimension offset from P1", GH_ParamAccess.item, 0);
            pManager.AddTextParameter("Dimension style", "S", "Dimension style. If the provided style is not found, the active style will be used", GH_ParamAccess.item);

            // Plane, offset and style may be left unconnected; only the two points are required.
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;

        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Linear Dimension", "G", "Linear dimension to be fed into the Selreto Bake component", GH_ParamAccess.item);

        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            #region variables declaration
            Point3d p1 = new Point3d();
            Point3d p2 = new Point3d();
            Plane dimPlane = new Plane();
            double offset;
            string dimstyle;
            #endregion

            #region data input collection
            if (!DA.GetData(0, ref p1)) { return; }

            if (!DA.GetData(1, ref p2)) { return; }

            // An unconnected plane leaves the default Plane, which is invalid and triggers the
            // aligned fallback below.
            DA.GetData(2, ref dimPlane);

            offset = 0;
            DA.GetData(3, ref offset);

            dimstyle = string.Empty;
            DA.GetData(4, ref dimstyle);
            #endregion
            if (!dimPlane.IsValid)
            {

                //How do we figure out a location on a plane for the dimension
                Vector3d vec1 = new Vector3d(p2.X - p1.X, p2.Y - p1.Y, p2.Z - p1.Z);

                Vector3d upV = new Vector3d(0, 0, -1);
                Vector3d vec2 = Vector3d.CrossProduct(vec1, upV);


                dimPlane = new Plane(p1, vec1, vec2);



            }

            // The origin moves to P1, so P1 maps to (0,0) in plane space. A supplied plane keeps
            // its axes.
            dimPlane.Origin = p1;




            Point3d pointA;
            Point3d pointB;

            // Only X and Y of the plane-space points are used, so points off the plane are
            // projected onto it.
            dimPlane.RemapToPlaneSpace(p1, out pointA);
            dimPlane.RemapToPlaneSpace(p2, out pointB);
      



            // The dimension line point is (500, offset) in plane space, so the offset is measured
            // along the plane's Y axis from P1.
            LinearDimension newLinDim = new LinearDimension(dimPlane, new Point2d(pointA.X, pointA.Y), new Point2d(pointB.X, pointB.Y), new Point2d(500, offset));
            Rhino.DocObjects.DimensionStyle dimStyle = Rhino.RhinoDoc.ActiveDoc.DimStyles.FindName(dimstyle);
            newLinDim.ParentDimensionStyle = dimStyle;
            // A missing style leaves ParentDimensionStyle null and only raises a warning; the
            // dimension is still output.
            bool hasDimStyle = dimStyle != null;
            if (!hasDimStyle)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Dimension Style: " + dimstyle + " is not found in the Rhino Document.");
            }


            SelretoLinearDimension dimObj = new SelretoLinearDimension(newLinDim);
            DA.SetData(0, dimObj);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                //You can add image files to your project resources and access them like this:
                return Selreto.Properties.Resources.addLinDim;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{3f133db6-0bce-4eff-8844-adac516396e7}"); }
        }
    }
}
