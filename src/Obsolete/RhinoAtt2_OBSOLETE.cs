using System.Windows.Forms;
using System.Drawing;

using System;

using Grasshopper;
using Grasshopper.Kernel;

using Rhino.Geometry;
using Rhino.DocObjects;

using GH_IO.Serialization;



namespace Selreto.Obsolete
{
    /// <summary>
    /// Reads the name, layer and colour of a referenced Rhino object.
    /// </summary>
    public class RhinoAtt2_OBSOLETE : GH_Component
    {
        /// <summary>
        /// Hidden exposure keeps the component off the toolbar, while saved files that still hold
        /// it go on loading and solving.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;

        public override void ExpireSolution(bool recompute)
        {
            base.ExpireSolution(recompute);
        }

        #region menu override
        /// <summary>
        /// Handles the Click event of the readFullPath control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void readFullPath(object sender, EventArgs e)
        {
            // Flips the stored flag. ValuesChanged then updates the message, and the expire
            // re-solves so the Layer output switches between short name and full path.
            SetValue("readFullPath", !GetValue("readFullPath", false));
            ExpireSolution(true);
        }

        /// <summary>
        /// Appends the additional menu items.
        /// </summary>
        /// <param name="menu">The menu.</param>
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            // This item is never shown checked. It only forces a re-solve, so changes made in
            // Rhino since the last solve are read again.
            Menu_AppendItem(menu, "Update Component", ComponentUpdate, true, false).ToolTipText = "Update component when the Rhino context has changed and you wish to re-read the appropriate attributes";
            Menu_AppendItem(menu, "Read full layer path", readFullPath, true, GetValue("readFullPath", false)).ToolTipText = "When checked, the full layer path will be returned";
        }
        #endregion

        #region value management
        /// <summary>
        /// Sets the component message depending on the stored values.
        /// </summary>
        protected override void ValuesChanged()
        {
            // The message under the component tells the user that full-path mode is on.
            if (GetValue("readFullPath", false)) Message = "Full Path"; else Message = "";
        }

        /// <summary>
        /// Menu item called when the user chooses to update the component
        /// </summary>
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        private void ComponentUpdate(object sender, EventArgs e)
        {
            // The expire recomputes the outputs, and RedrawAll repaints so the new values show at
            // once.
            ExpireSolution(true);
            Instances.RedrawAll();
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="RhinoAtt2_OBSOLETE" /> class.
        /// </summary>
        public RhinoAtt2_OBSOLETE()
          : base("Get Rhino Attributes", "RHAtt",
              "Read native Rhino attributes from referenced object",
              "Selreto", "Z_Obsolete")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Geometry", "G", "Geometry to evaluate", GH_ParamAccess.item);//IDs are not geometry. Unneccessary restrictions should not be added
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Name", "N", "Object Name");
            pManager.Register_StringParam("Layer", "L", "Object Layer");
            pManager.Register_ColourParam("Colour", "C", "Object Color");
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="da">The da object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // DATA COLLECTION
            //1. INPUT GOO
            object input = null; if (!DA.GetData(0, ref input)) return;

            //GOO TO VALUE
            Guid myObjID = Guid.Empty;
            // An empty Guid means no object id could be got from the input, so the component stops
            // without setting any output.
            myObjID = FrontUTFunctions.get_id(input);
            if (myObjID.Equals(Guid.Empty)) return;
            ObjRef myObjRef = FrontUTFunctions.get_objRef(myObjID);

            ObjectAttributes objAtt = myObjRef.Object().Attributes;
            // The layer is looked up in the object's own document, not the active one.
            Layer myLayer = myObjRef.Object().Document.Layers[objAtt.LayerIndex];
            string myLayerName = myLayer.Name;

            if (GetValue("readFullPath", false)) myLayerName = myLayer.FullPath;

            System.Drawing.Color myColor = System.Drawing.Color.Empty;
            // The layer colour is used only when the colour source is ColorFromLayer. Every other
            // source returns the object's own colour attribute.
            if (objAtt.ColorSource.ToString().Equals("ColorFromLayer")) myColor = myLayer.Color;
            else myColor = objAtt.ObjectColor;

            // Output indices follow RegisterOutputParams: 0 name, 1 layer, 2 colour.
            DA.SetData(0, objAtt.Name);
            DA.SetData(1, myLayerName);
            DA.SetData(2, myColor);
        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.RhinoAtt;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            // Saved files refer to this component by this ID.
            get { return new Guid("{5397c058-c81f-488a-9238-50dca9335ac7}"); }
        }
    }
}
