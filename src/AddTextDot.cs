using System;
using System.Drawing;

using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Selreto
{
    /// <summary>
    /// Derives from GH_Component rather than EF_Component and has no style input, so no value list
    /// is filled here.
    /// </summary>
    public class AddTextDot : GH_Component
    {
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
        /// Each implementation of GH_Component must provide a public 
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear, 
        /// Subcategory the panel. If you use non-existing tab or panel names, 
        /// new tabs/panels will automatically be created.
        /// </summary>
        public AddTextDot()
          : base("Define Text Dot", "TextDot (R6)",
              "Define text dot object",
              "Selreto (R6)", "04 Annotations")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Text", "T", "Text", GH_ParamAccess.item);
            // The default location is the world origin, so an unconnected Location input still
            // supplies a point.
            pManager.AddPointParameter("Location", "P", "TextDot Location", GH_ParamAccess.item, new Point3d(0,0,0));
            pManager.AddTextParameter("Font", "F", "Text font", GH_ParamAccess.item, "Arial");
            pManager.AddIntegerParameter("Size", "S", "Text size", GH_ParamAccess.item, 14);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("TextDot", "T", "Text dot object");
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // declare input variables
            string text = null;
            

            // Text is required; without it nothing is output.
            if (!DA.GetData(0, ref text)) { return; }

            Point3d location = new Point3d();
            string font = string.Empty;
            int size = 14;

            // If the location cannot be read, nothing is output.
            if (!DA.GetData(1, ref location)) { return; }            
            DA.GetData(2, ref font);
            DA.GetData(3, ref size);

            TextDot textDot = new TextDot(text, location);

            // An invalid dot is dropped before any font settings are applied, leaving the output
            // empty.
            if (!textDot.IsValid){ return; }

            // The integer size input is used directly as the font height; the default is 14.
            textDot.FontHeight = size;
            textDot.FontFace = font;

            SelretoTextDot selretoTextDot = new SelretoTextDot(textDot);          

            DA.SetData(0, selretoTextDot);
            
        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Selreto.Properties.Resources.Selreto_TextDot;
            }
        }

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{06bfa260-f2c2-4b7c-a99b-0b754e76b67b}"); }
        }
    }
}
