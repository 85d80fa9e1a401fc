/*
 * Builds a Rhino radial dimension from a circle center and a tip point on the circle, with an
 * optional placement point, plane, style name and replacement text. It outputs the dimension
 * wrapped with the tip point in a SelretoRadialDimension, or null with a warning when the result
 * is invalid. When the wiring into the style input changes, it rebuilds a value list from the
 * active document's dimension styles. The handler for that is attached before each solve and
 * detached when the component leaves the document.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino.DocObjects;
using System.Windows.Forms;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Special;
using System.Windows.Forms.VisualStyles;
using Grasshopper.Kernel.Parameters;

namespace Selreto
{
    public class AddRadialDim : EF_Component
    {
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.primary; }
        }
        public AddRadialDim()
            : base("Define Radial Dimension (R6)","RadialDim (R6)","Define radial dimension object to send to Selreto bake component","Selreto (R6)","04 Annotations")
        {
        }
        private Rhino.RhinoDoc doc = Rhino.RhinoDoc.ActiveDoc;
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Center", "C", "Center", GH_ParamAccess.item);
            pManager.AddPointParameter("Tip", "T", "Point for the tip of dimension on circle", GH_ParamAccess.item);
            pManager.AddPointParameter("Dimension point", "D", "Location of the dimension", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Dimension plane", "P", "Plane of the dimension. If omitted, XY will be used.", GH_ParamAccess.item, Rhino.Geometry.Plane.WorldXY);
            // Defaults to the text Default; SolveInstance falls back to the document's current
            // style when no style has the given name.
            pManager.AddTextParameter("Dimension style", "[]S", "Dimension style. Connect ValueList for active dimstyles.", GH_ParamAccess.item, "Default");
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
        protected override void BeforeSolveInstance()
        {
            // Removing the handler before adding it keeps exactly one subscription however often
            // solving runs.
            Params.Input[4].ObjectChanged -= StyleParamChanged;
            Params.Input[4].ObjectChanged += StyleParamChanged;
        }
        protected void StyleParamChanged(object sender, EventArgs e)
        {
            // Only a change in the input's wired sources, such as connecting a value list,
            // triggers a rebuild.
            if (((GH_ObjectChangedEventArgs)e).Type != GH_ObjectEventType.Sources) return;
            FillStyleList(4);
        }
        protected void FillStyleList(int listInput)
        {
            var valueList = new List<GH_ValueListItem>();
            foreach (var style in Rhino.RhinoDoc.ActiveDoc.DimStyles)
            {
                string scriptString = style.Name;
                // The item shows the plain style name and carries the quoted name as its
                // expression, so evaluating the expression yields the name as text.
                string displayName = "\"" + scriptString + "\"";
                GH_ValueListItem item = new GH_ValueListItem( scriptString, displayName);
                valueList.Add(item);
            }
            UpdateValList(listInput, valueList);     
        }

        public override void RemovedFromDocument(GH_Document document)
        {
            Params.Input[4].ObjectChanged -= StyleParamChanged;
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Point3d Center = new Point3d();
            Point3d Tip = new Point3d();
            // Unset marks an absent dimension point; an empty optional input leaves it untouched
            // for the check below.
            Point3d DimPoint = Point3d.Unset;
            if (!DA.GetData(0, ref Center)) return;
            if (!DA.GetData(1, ref Tip)) return;
            // Default placement is 90% of the radius from the center: center (0,0,0) and tip
            // (10,0,0) give 9 units, so a point at (9,0,0).
            double defaultDimPointDistance = new Vector3d(Tip-Center).Length*0.9;
            DA.GetData(2, ref DimPoint);
            Plane DimPlane = new Plane();
            DA.GetData(3, ref DimPlane);
            // The plane keeps its axes but is moved to pass through the center, whatever origin
            // was supplied.
            DimPlane.Origin = Center;
            string DimStyle = string.Empty;
            DA.GetData(4, ref DimStyle);
            string OverwriteText = string.Empty;
            DA.GetData("Overwrite Text", ref OverwriteText);
            var dimensionStyle = Rhino.RhinoDoc.ActiveDoc.DimStyles.FindName(DimStyle) ?? Rhino.RhinoDoc.ActiveDoc.DimStyles.Current;
            var xaxis = new Vector3d(Tip-Center);
            xaxis.Unitize();
            if (DimPoint == Point3d.Unset)
            {
                // If Center and Tip coincide the distance is zero, so the point lands on the
                // center whatever the direction vector holds.
                DimPoint = Center + xaxis * defaultDimPointDistance;
            }
            var DimObj = RadialDimension.Create(dimensionStyle, AnnotationType.Radius, DimPlane, Center, Tip, DimPoint);
            if (OverwriteText != string.Empty)
            {
                DimObj.PlainText = OverwriteText;
            }
            SelretoRadialDimension foRadDim = new SelretoRadialDimension(DimObj, Tip);
            if (!DimObj.IsValid)
            {
                foRadDim = null;
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Radial Dimension is not valid. Might be zero length.");
            }
            DA.SetData(0, foRadDim);
        }
        protected override Bitmap Icon
        {
            get
            {
                return Selreto.Properties.Resources.RadialDim;
            }
        }
        public override Guid ComponentGuid
        {
            get { return new Guid("{124a0ce6-bb78-44d7-bb72-9483a8c792f3}"); }
        }
    }
}
