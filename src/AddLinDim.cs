using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Selreto
{
    /// <summary>
    /// Defines a linear dimension between two points, on a supplied plane or on one aligned with
    /// the points, and outputs it for the Selreto Bake component.
    /// </summary>
    public class AddLinDim : EF_Component
    {
        /// <summary>
        /// Each implementation of GH_Component must provide a public
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear,
        /// Subcategory the panel. If you use non-existing tab or panel names,
        /// new tabs/panels will automatically be created.
        /// </summary>
        public AddLinDim()
          : base("Define Linear Dimension (R6)", "LinearDim (R6)",
              "Define linear dimension object to send to Selreto bake component",
              "Selreto (R6)", "04 Annotations")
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
            pManager.AddNumberParameter("Offset", "O", "Dimension offset from P1", GH_ParamAccess.item, 0.0);
            pManager.AddTextParameter("Dimension style", "[]S", "Dimension style. Connect ValueList for active dimstyles.", GH_ParamAccess.item, "Default");
            pManager.AddTextParameter("Overwrite Text", "T", "Overwrite Dimension Text", GH_ParamAccess.item);

            // Only the two points are required. Plane, offset, style and override text may be left
            // unconnected.
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;

        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Linear Dimension", "D", "Linear dimension to be fed into the Selreto Bake component");
        }


        protected override void BeforeSolveInstance()
        {
            // Same single-subscription pattern as the other annotation components, here for the
            // style input at index 4.
            Params.Input[4].ObjectChanged -= new IGH_DocumentObject.ObjectChangedEventHandler(this.StyleParamChanged);
            Params.Input[4].ObjectChanged += new IGH_DocumentObject.ObjectChangedEventHandler(this.StyleParamChanged);
        }

        protected void StyleParamChanged(object sender, EventArgs e)
        {
            if (((GH_ObjectChangedEventArgs)e).Type != GH_ObjectEventType.Sources) { return; }
            FillStyleList(4);
        }

        protected void FillStyleList(int listInput) {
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

        public override void RemovedFromDocument(GH_Document document)
        {
            Params.Input[4].ObjectChanged -= new IGH_DocumentObject.ObjectChangedEventHandler(this.StyleParamChanged);
        }


        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {                
            // declare input variables
            Point3d dimpt1 = new Point3d();
            Point3d dimpt2 = new Point3d();

            // check required inputs and exit if null values
            if (!DA.GetData(0, ref dimpt1)) { return; }
            if (!DA.GetData(1, ref dimpt2)) { return; }

            // A default Plane has zero axes, so when no plane input arrives the aligned plane
            // below is built.
            Plane dimplane = new Plane();
            DA.GetData(2, ref dimplane);

            double offset;
            string style;
            string overwriteText;
            
            // set local values
            if (!dimplane.IsValid)
            {
                // Aligned plane: X runs from P1 to P2 and Y is that vector crossed with -Z. For P1
                // (0,0,0) and P2 (10,0,0), X is (10,0,0) and Y is (0,10,0), so the normal is +Z.
                // If the points coincide or differ only in Z, the cross product is zero and the
                // plane is degenerate.
                Vector3d vec = new Vector3d(dimpt2.X - dimpt1.X, dimpt2.Y - dimpt1.Y,dimpt2.Z - dimpt1.Z);
                Vector3d z = new Vector3d (0,0,-1);
                Vector3d normal = Vector3d.CrossProduct(vec, z);
                dimplane = new Plane(dimpt1, vec, normal);
            }

            // The origin is forced to P1 even for a supplied plane, so P1 maps to (0,0) in plane
            // space and the offset is measured from it.
            dimplane.Origin = dimpt1;
            // These defaults remain when an optional input carries no data, because GetData leaves
            // the variable unchanged on failure.
            offset = 0.0;
            style = String.Empty;
            overwriteText = String.Empty;

            DA.GetData(3, ref offset);
            DA.GetData(4, ref style);
            DA.GetData(5, ref overwriteText);
           


            // translate points to plane space
            Point3d pt1FS;
            Point3d pt2FS;
            // Converts both points to plane coordinates. Only X and Y go into the dimension, so
            // points off the plane are in effect projected along its normal.
            dimplane.RemapToPlaneSpace(dimpt1, out pt1FS);
            dimplane.RemapToPlaneSpace(dimpt2, out pt2FS);

            LinearDimension linearDimension = new LinearDimension(
                        dimplane,
                        new Point2d(pt1FS.X, pt1FS.Y),
                        new Point2d(pt2FS.X, pt2FS.Y),
                        new Point2d(500, offset)
                        );

            // overwrite if not set to ""
            if (overwriteText != String.Empty)
            {
                linearDimension.PlainText = overwriteText;
            }

            bool dimstyleNotFound = false;

            // An unknown style only raises a warning; the dimension is still built.
            linearDimension.ParentDimensionStyle = FrontUTFunctions.FindStyleByName(style, Rhino.RhinoDoc.ActiveDoc, out dimstyleNotFound);
            if (dimstyleNotFound) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Dimension Style: " + style + " is not found in the Rhino Document."); }

            SelretoLinearDimension dim = new SelretoLinearDimension(linearDimension);
            // An invalid dimension is output as null with a warning, so the output still updates
            // instead of keeping an earlier value.
            if (!linearDimension.IsValid)
            {
                dim = null;
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Linear Dimension is not valid. Might be zero length.");
            }
            

            DA.SetData(0, dim);            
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
                return Selreto.Properties.Resources.addLinDim;
            }
        }

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{dd8adea0-2aec-45eb-9709-4c061d055935}"); }
        }
    }
}
