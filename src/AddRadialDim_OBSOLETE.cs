/*
 * Builds a Rhino radial dimension from a center point and a tip point on the circle, and outputs
 * it wrapped in a SelretoRadialDimension for the Selreto bake component. SolveInstance reads the
 * inputs and moves the chosen plane's origin onto the center. It then resolves the dimension style
 * by name, places the text along the center-to-tip direction by the offset, and applies any
 * override text. The result is checked for validity before output, and the component is hidden
 * from the toolbar.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System;
using System.Linq;
using Grasshopper.Kernel.Special;
using System.Drawing;
using Rhino.Collections;
using Rhino.FileIO;
using Rhino.DocObjects;
using Rhino.Geometry.Intersect;

namespace Selreto
{
    public class AddRadialDim_OBSOLETE : EF_Component
    {
        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.hidden;
            }
        }
        Rhino.RhinoDoc doc = Rhino.RhinoDoc.ActiveDoc;
        public AddRadialDim_OBSOLETE()
          : base("Define Radial Dimension", "RadialDim", "Define radial dimension object to send to Selreto bake component", "Selreto", "04 Annotations")
        {

        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Center", "C", "Center", GH_ParamAccess.item);
            pManager.AddPointParameter("Tip", "T", "Point for the tip of dimension on circle", GH_ParamAccess.item);
            // The default is WorldXY, but only its orientation matters, because SolveInstance
            // replaces the origin with the center point.
            pManager.AddPlaneParameter("Dimension plane", "P", "Plane for dimension. If omitted, XY will be used.", GH_ParamAccess.item, Plane.WorldXY);
            pManager.AddNumberParameter("Offset", "O", "Dimension offset from P1", GH_ParamAccess.item, 0);
            // Inputs 2 to 5 are optional, so only Center and Tip must be supplied for a solution
            // to run.
            pManager.AddTextParameter("Dimension style", "[]S", "Dimension style. Connect ValueList for active dimstyles.", GH_ParamAccess.item);
            pManager.AddTextParameter("Overwrite Text", "T", "Overwrite Dimension Text", GH_ParamAccess.item);

            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;

        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Radial Dimension", "D", "Linear dimension to be fed into the Selreto Bake component", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Point3d dimcenter = new Point3d();
            Point3d diameterPoint = new Point3d();
            // Without a center or a tip the solve ends early and sets no output.
            if (!DA.GetData(0, ref dimcenter)) return;
            if (!DA.GetData(1, ref diameterPoint)) return;
            Plane pl = new Plane();
            DA.GetData(2, ref pl);

            // The plane is re-centered so the dimension is measured in a plane through the circle
            // center, whatever origin came in.
            pl.Origin = dimcenter;
            double offset = 0;
            DA.GetData(3, ref offset);
            string styleName = string.Empty;
            DA.GetData(4, ref styleName);
            string overText = string.Empty;
            DA.GetData("Overwrite Text", ref overText);

            // Falls back to the document's current style when no style of the given name is found.
            DimensionStyle style = Rhino.RhinoDoc.ActiveDoc.DimStyles.FindName(styleName);
            if (style == null) style = Rhino.RhinoDoc.ActiveDoc.DimStyles.Current;


            Vector3d xAxis = new Vector3d(diameterPoint - dimcenter);
            xAxis.Unitize();

            // The text sits on the line from the center toward the tip, at the offset distance.
            // For example, center (0,0,0), tip (10,0,0) and offset 5 give the text point (5,0,0);
            // the default offset of 0 puts it on the center.
            Point3d textPoint = dimcenter + xAxis * offset;

            RadialDimension EFrdd = RadialDimension.Create(style, AnnotationType.Radius, pl, dimcenter, diameterPoint, textPoint);

            // Overwrite text if it exists.
            if (overText != string.Empty)
            {
                EFrdd.PlainText = overText;
            }

            // The tip point is passed along with the dimension.
            SelretoRadialDimension efLD = new SelretoRadialDimension(EFrdd, diameterPoint);

            // An invalid dimension is replaced by null, so the output carries nothing and a
            // warning is raised instead.
            if (!EFrdd.IsValid)
            {
                efLD = null;
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Radial Dimension is not valid. Might be zero length.");
            }

            DA.SetData(0, efLD);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.RadialDim;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{bcb5bafd-6c79-4199-aa96-efd81d7f51ab}"); }
        }
    }
}
