using System;
using System.Linq;

using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino;
using Grasshopper.Kernel.Types;

namespace Selreto.Component.Annotation
{
    /// <summary>
    /// Reads text, plane, height and justification from a text entity or a text dot.
    /// </summary>
    public class Component_DeconstructText : GH_Component
    {
        /// <summary>
        /// Each implementation of GH_Component must provide a public 
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear, 
        /// Subcategory the panel. If you use non-existing tab or panel names, 
        /// new tabs/panels will automatically be created.
        /// </summary>
        public Component_DeconstructText()
          : base("Deconstruct Text (R6)", "DeText (R6)",
              "Deconstruct text object",
              "Selreto (R6)", "04 Annotations")
        {
        }

        public override Guid ComponentGuid
        {
            // Saved definitions find this component by this GUID, so it must never change.
            get { return new Guid("{5dfb0649-0e12-429f-8b37-0f466d6e3d03}"); }
        }
        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.secondary;
            }
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Text Object", "T", "Text object to deconstruct", GH_ParamAccess.item);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Text", "T", "Text");
            pManager.Register_PlaneParam("Plane", "P", "Base plane of text object");
            pManager.Register_DoubleParam("Height", "H", "Text Height");
            pManager.Register_GenericParam("Justification", "J", "Text justification");
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            IGH_GeometricGoo textIn = null ;
            if (!DA.GetData(0, ref textIn))
                return;
            
            // These defaults are output unchanged when the input is neither text nor a text dot:
            // empty text, default plane, height 0 and justification None.
            string str = string.Empty;
            Plane pln = default(Plane);
            double height = 0.0;
            TextJustification just = TextJustification.None;

            //test type
            if (textIn is SelretoText)
            {
                SelretoText textEnt = (SelretoText)textIn;

                str = textEnt.Value.PlainText;
                pln = textEnt.Value.Plane;
                height = textEnt.Value.TextHeight;
                just = textEnt.Value.Justification;

            } else if(textIn is SelretoTextDot)
            {
                SelretoTextDot dotEnt = (SelretoTextDot)textIn;

                str = dotEnt.Value.Text;
                // A dot has only a location, so its plane is built at that point with world Z as
                // the normal. The Plane constructor picks the X axis.
                pln = new Plane(dotEnt.Value.Point, Vector3d.ZAxis);
                height = dotEnt.Value.FontHeight;
                // Dots carry no justification of their own, so MiddleCenter is always reported for
                // them.
                just = TextJustification.MiddleCenter;

            }

            DA.SetData(0, str);
            DA.SetData(1, pln);
            DA.SetData(2, height);
            DA.SetData(3, just);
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
                return Properties.Resources.Component_DeText;
            }
        }
    }
}
