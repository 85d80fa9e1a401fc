/*
 * Builds a Rhino TextDot from a string and a location, sets its font face and height, and outputs
 * it wrapped in a SelretoTextDot for the Selreto bake component.
 */
using System;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;

namespace Selreto
{
    public class AddTextDot2_OBSOLETE : GH_Component
    {

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        public AddTextDot2_OBSOLETE() : base("Create Text Dot [Obsolete]", "TextDot",
                   "Create text or text dot object to send to Selreto bake component", "Selreto", "Annotations")
        { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Text", "T", "Text", GH_ParamAccess.item);
            pManager.AddPointParameter("Location", "P", "TextDot Location", GH_ParamAccess.item);
            pManager.AddTextParameter("Font", "F", "Text font", GH_ParamAccess.item, "Arial");
            pManager.AddIntegerParameter("Size", "S", "Text size", GH_ParamAccess.item, 14);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            // Added GenericParam to output to avoid loose differenciation of annotations input
            pManager.Register_GenericParam("Text", "G", "Text object  to be fed into the Selreto Bake component", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            //1. Inputs
            string text_dot = null;
            // Text is the only input whose absence stops the component; location, font and size
            // keep their defaults.
            if (!DA.GetData(0, ref text_dot) ) return;
            Point3d point;
            // If no point arrives, the dot stays at the origin, since a default Point3d has all
            // coordinates zero.
            point = new Point3d { };
            DA.GetData(1, ref point);
            string font = string.Empty;
            DA.GetData(2, ref font); // Font is optional
            int size = 14;
            DA.GetData(3, ref size);
            //2. Main algorithm
            TextDot textDot01 = new TextDot(text_dot, point);

            // An invalid dot ends the iteration before the font settings are applied, leaving the
            // output empty.
            if (!textDot01.IsValid)
                return;

            // Size is an integer font height, 14 when the input is left at its default; the font
            // face defaults to Arial through the parameter.
            textDot01.FontHeight = size;
                textDot01.FontFace = font;

            SelretoTextDot rhTextDot = new SelretoTextDot(textDot01) { };

            DA.SetData(0, rhTextDot);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.Selreto_TextDot;

        public override Guid ComponentGuid => new Guid("{b492990c-6e50-4c75-93ab-4cbb8ae446ae}");
    }
}
