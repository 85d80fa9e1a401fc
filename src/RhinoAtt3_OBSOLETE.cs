/*
 * Hidden component that reports the name, layer and display colour of the Rhino object behind one
 * referenced geometry. A context-menu toggle, stored under the "readFullPath" value, switches the
 * layer output between the layer's own name and its full path. The component message shows "Full
 * Path" while the toggle is on. A second menu item re-runs the solution so the outputs follow
 * changes made in Rhino. Layers and draw colours are resolved against the active Rhino document.
 */
using System;

using System.Drawing;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.DocObjects;

namespace Selreto
{
    public class RhinoAtt3_OBSOLETE : EF_Component
    {
        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }
        public override void  ExpireSolution(bool recompute)
        {
            base.ExpireSolution(recompute);
        }
        
        private void readFullPath(object sender, EventArgs e)
        {
            // The flag lives in the component's value store and defaults to false; SetValue also
            // triggers ValuesChanged, which updates the message, and expiring then re-solves in
            // the new layer-name mode.
            SetValue("readFullPath", !GetValue("readFullPath", false));
            ExpireSolution(true);
        }
        public override void AppendAdditionalMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            GH_DocumentObject.Menu_AppendItem(menu, "Update Component", ComponentUpdate).ToolTipText = "Update component when the Rhino context has changed and you wish to re-read the appropriate attributes";
            // The checked state mirrors the stored flag each time the menu is built.
            GH_DocumentObject.Menu_AppendItem(menu, "Read full layer path", readFullPath, true, GetValue("readFullPath", false)).ToolTipText = "When checked, the full layer path will be returned";
        }

        protected override void ValuesChanged()
        {
            if (GetValue("readFullPath", false))
            {
                Message = "Full Path";
            }
            else
            {
                Message = "";
            }
        }

        private void ComponentUpdate(object sender, EventArgs e)
        {
            ExpireSolution(true);
            // Redrawing refreshes all canvases after the expiry so the new outputs show at once.
            Grasshopper.Instances.RedrawAll();
        }

        public RhinoAtt3_OBSOLETE()
            : base("Get Rhino Attributes", "RHAtt", "Read native Rhino attributes from referenced object", "Selreto", "Attributes")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            AddParameter<Param_ExtendedGeometry>(pManager, "Geometry", "G", "Geometry to evaluate", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Name", "N", "Object Name");
            pManager.Register_StringParam("Layer", "L", "Object Layer");
            pManager.Register_ColourParam("Colour", "C", "Object Color");
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            object geoGettable = null;
            if (!DA.GetData<object>(0, ref geoGettable))
                return;

            IGH_GeometricGoo geoGoo = geoGettable as IGH_GeometricGoo;
            if (geoGoo == null)
                return;

            ObjectAttributes att = FrontUTFunctions.GetObjAttFromGoo(geoGoo);
            if (att == null)
                return;

            string layerName = "";
            // Color.Empty serves as the "no colour" marker and is turned into a null output at the
            // end.
            System.Drawing.Color objColor = System.Drawing.Color.Empty;

            if (att.ColorSource == ObjectColorSource.ColorFromObject)
                objColor = att.ObjectColor;

            // A LayerIndex of -1 means the object has no layer; without a layer, the else branch
            // uses ObjectColor unless the colour comes from the parent, in which case the colour
            // stays Empty.
            if (att.LayerIndex != -1)
            {
                Layer objLayer = Rhino.RhinoDoc.ActiveDoc.Layers[att.LayerIndex];

                if (GetValue("readFullPath", false))
                {
                    // The full path includes the parent layers, for example "Building::Walls"
                    // instead of "Walls".
                    layerName = objLayer.FullPath;
                }
                else
                {
                    layerName = objLayer.Name;
                }

                // When a layer is present, DrawColor replaces any colour chosen above by resolving
                // the colour source into the colour Rhino would draw.
                objColor = att.DrawColor(Rhino.RhinoDoc.ActiveDoc);
            }
            else if (att.ColorSource != ObjectColorSource.ColorFromParent)
                objColor = att.ObjectColor;

            // Empty strings become null outputs, so an unnamed object or unresolved layer gives no
            // data instead of blank text.
            if (att.Name == "")
                DA.SetData(0, null);
            else
                DA.SetData(0, att.Name);

            if (layerName == "")
                DA.SetData(1, null);
            else
                DA.SetData(1, layerName);

            if (objColor == System.Drawing.Color.Empty)
                DA.SetData(2, null);
            else
                DA.SetData(2, objColor);
        }

        protected override Bitmap Icon
        {
            get { return Properties.Resources.RhinoAtt; }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{0012a086-736f-4b1f-a147-ec9341f17063}"); }
        }
    }
}
