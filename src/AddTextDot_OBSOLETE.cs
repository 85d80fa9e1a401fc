using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino;
using System;
using System.Drawing;
using Microsoft.VisualBasic.FileIO;
using Grasshopper;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Collections;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Collections;
using Rhino.Runtime;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using System.Linq;
using Grasshopper.Kernel.Types;
using Grasshopper.Special;
using System.Runtime.CompilerServices;
using Grasshopper.Kernel.Geometry;
using Rhino.Display;
using Rhino.Render.ChangeQueue;

namespace Selreto
{
    /// <summary>
    /// Hidden component that wraps a TextDot in a SelretoTextDot for the Selreto bake component.
    /// </summary>
    public class AddTextDot_OBSOLETE : GH_Component
    {
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.hidden; }
        }

        /// <summary>
        /// Initializes a new instance of the AddTextDot_OBSOLETE class.
        /// </summary>
        public AddTextDot_OBSOLETE()
          : base("Create Text Dot", "TextDot",
              "Create text or text dot object to send to Selreto bake component",
              "Selreto", "Annotations")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Text", "T", "Text", GH_ParamAccess.item);
            pManager.AddPointParameter("Location", "P", "TextDot Location", GH_ParamAccess.item);
            pManager.AddTextParameter("Font", "F", "Text font", GH_ParamAccess.item, "Arial");
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Text", "G", "Text object  to be fed into the Selreto Bake component", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            RhinoDoc rhinoDoc = RhinoDoc.ActiveDoc;


            string Txt = null;
            // Without text the component stops here and its output stays empty.
            if (!DA.GetData(0, ref Txt)) return;

            Point3d Loc = new Point3d();
            // If no point arrives, Loc keeps its default of the world origin (0,0,0).
            DA.GetData(1, ref Loc);

            string Font = string.Empty;
            DA.GetData(2, ref Font);

            TextDot Tdot = new TextDot(Txt, Loc);

            // An invalid dot is dropped without any message, so the output stays empty instead of
            // carrying a broken object.
            if (!Tdot.IsValid) return;
            SelretoTextDot Etdot = new SelretoTextDot(Tdot);

            DA.SetData(0, Etdot);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.Selreto_TextDot;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            // Saved definitions locate this component by this Guid; changing it breaks them.
            get { return new Guid("{a0c4ad05-e903-4417-ae7b-d1cf2168e9e6}"); }
        }
    }
}
