using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Selreto.Component.Annotation
{
    /// <summary>
    /// Splits a hatch into exploded geometry, outer boundary curves, pattern name, scale and
    /// rotation in degrees. Each output is a list, and the last three hold one value each.
    /// </summary>
    public class Component_DeconstructHatch : GH_Component
    {
        /// <summary>
        /// Each implementation of GH_Component must provide a public 
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear, 
        /// Subcategory the panel. If you use non-existing tab or panel names, 
        /// new tabs/panels will automatically be created.
        /// </summary>
        public Component_DeconstructHatch()
          : base("Deconstruct Hatch (R6)", "DeHatch (R6)",
              "Deconstruct Hatch Object",
              "Selreto (R6)", "04 Annotations")
        {
        }

        /// <summary>
        /// The Exposure property controls where in the panel a component icon 
        /// will appear. There are seven possible locations (primary to septenary), 
        /// each of which can be combined with the GH_Exposure.obscure flag, which 
        /// ensures the component will only be visible on panel dropdowns.
        /// </summary>
        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.secondary;
            }
        }

        public override Guid ComponentGuid
        {
            // Saved definitions find this component by this GUID, so it must never change.
            get { return new Guid("{53205784-4a76-451f-a9e8-7449ecdff694}"); }
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Hatch", "H", "Hatch object to explode", GH_ParamAccess.item);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GeometryParam("Hatch Geometry", "C", "Exploded hatch geometry", GH_ParamAccess.list);
            pManager.Register_CurveParam("Boundary", "B", "Hatch boundary", GH_ParamAccess.list);
            pManager.Register_StringParam("Name", "N", "Hatch pattern name",GH_ParamAccess.list);
            pManager.Register_DoubleParam("Scale", "S", "Hatch scale", GH_ParamAccess.list);
            pManager.Register_DoubleParam("Rotation", "R", "Pattern rotation", GH_ParamAccess.list);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            IGH_Goo hatchObj = null;

            DA.GetData(0, ref hatchObj);

            SelretoHatch EF_Hatch = new SelretoHatch(hatchObj);
            
            List<GeometryBase> EF_Explode = new List<GeometryBase>();
            List<Curve> Boundary = new List<Curve>();            
            List<string> PatternName = new List<string>();
            List<double> PatternScale = new List<double>();
            List<double> PatternRotationDeg = new List<double>();

            EF_Explode.AddRange(EF_Hatch.Value.Explode());
            // Passing true asks RhinoCommon for the outer boundary curves only.
            Boundary.AddRange(EF_Hatch.Value.Get3dCurves(true));

            // The pattern index is looked up in the active document's pattern table. The name
            // therefore depends on which document is active, and the index must exist there.
            string PattName = Rhino.RhinoDoc.ActiveDoc.HatchPatterns[EF_Hatch.Value.PatternIndex].Name;
            PatternName.Add(PattName);

            double PattScale = EF_Hatch.Value.PatternScale;
            PatternScale.Add(PattScale);

            double PattRotation = EF_Hatch.Value.PatternRotation;
            // RhinoCommon stores the rotation in radians, and the output is in degrees.
            double PattRotationDegrees = RadianToDegree(PattRotation);
            PatternRotationDeg.Add(PattRotationDegrees);
            
            DA.SetDataList(0, EF_Explode);
            DA.SetDataList(1, Boundary);
            DA.SetDataList(2, PatternName);
            DA.SetDataList(3, PatternScale);
            DA.SetDataList(4, PatternRotationDeg);
        }

        /// <summary>
        /// Converts radians to degrees. For example, π/2 gives 90 and π/4 gives 45.
        /// </summary>
        private double RadianToDegree (double angle)
        {
            return angle * (180.0 / Math.PI);
        }


        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// You can add image files to your project resources and access them like this:
        /// return Resources.IconForThisComponent;
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.Component_DeHatch;
            }
        }
    }
}
