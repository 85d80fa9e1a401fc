using System;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Drawing;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.UI;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Attributes;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
namespace Selreto.Obsolete
{
    /// <summary>
    /// Obsolete, hidden component that only builds an SelretoHatch description for a separate bake
    /// component. It never adds objects to the document.
    /// </summary>
    public class AddHatch2_OBSOLETE : GH_Component
    {
        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.hidden;
            }
        }

        Rhino.RhinoDoc doc = Rhino.RhinoDoc.ActiveDoc;

        /// <summary>
        /// Initializes a new instance of the AddHatch2_OBSOLETE class.
        /// </summary>
        public AddHatch2_OBSOLETE()
          : base("Create Hatch", "Hatch",
              "Create hatch object to send to Selreto bake component",
              "Selreto", "Z_Obsolete")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve", "C", "Planar curve that represents hatch boundary", GH_ParamAccess.item);
            pManager.AddTextParameter("Pattern", "P", "Hatch pattern name", GH_ParamAccess.item, "Solid");
            pManager.AddNumberParameter("Rotation", "R", "Pattern rotation degrees", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Scale", "S", "Pattern scale", GH_ParamAccess.item, 1);
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Hatch", "G", "Hatch to be fed into Selreto bake component");
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Curve curve = null;

            if (!DA.GetData(0, ref curve)) { return; }
            Plane plane;

            // Open or non-planar curves produce no output for this item, and no message is raised.
            if (!curve.TryGetPlane(out plane, DocumentTolerance()) || !curve.IsClosed) { return; }

            //---text parameter---

            string pattName = String.Empty;

            DA.GetData(1, ref pattName);

            // An empty name falls back to "Solid", the same value as the input default.
            if (string.IsNullOrEmpty(pattName))
            {
                pattName = "Solid";
            }

            //rotation
            double rot = 0;
            DA.GetData(2, ref rot);
            // Rotation is entered in degrees but stored in radians.
            rot = FrontUTFunctions.DegreeToRadian(rot);

            //scale
            double sc = 1;
            DA.GetData(3, ref sc);
            
            //---pattern check---

            HatchPatternTable patternTable = doc.HatchPatterns;
            string hatchName = string.Empty;
            // The name is only trimmed here. No pattern lookup takes place in this component.
            hatchName = pattName.Trim();

            //---------------------

            SelretoHatch e_hatch = new SelretoHatch();
            e_hatch.Curve = curve;
            e_hatch.PatternName = hatchName;
            e_hatch.Rotation = rot;
            e_hatch.Scale = sc;
            DA.SetData(0, e_hatch);

        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Selreto.Properties.Resources.addHatch;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{70dadf5c-739f-4055-85e0-7bbf69f3f579}"); }
        }
    }
}
