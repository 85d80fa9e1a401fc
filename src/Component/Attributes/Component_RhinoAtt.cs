/*
 * Reads the name, layer and colour of an input object's attributes and outputs them as text, a
 * SelretoLayer and a SelretoColor. Two context-menu toggles, stored as "readFullPath" and
 * "colorSource", expire the solution when flipped; the first marks the layer as a full-path name
 * and the second switches the colour output to carry its source. The layer comes from the active
 * document when the attributes hold a layer index, otherwise from the Selreto attributes, and the
 * colour is then resolved from that layer, the material table or the object's own colour,
 * depending on the colour source.
 */
using Selreto.Properties;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Selreto.Component.Attributes
{
    public class Component_RhinoAtt : EF_Component
    {
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.secondary; }
        }

        public override void ExpireSolution(bool recompute)
        {
            base.ExpireSolution(recompute);
        }

        private void readFullPath(Object sender, EventArgs e)
        {
            // Flips the stored flag and recomputes, so the outputs and the message follow the new
            // setting at once.
            SetValue("readFullPath", !GetValue("readFullPath", false));
            ExpireSolution(true);
        }
        private void colorSource(Object sender, EventArgs e)
        {
            SetValue("colorSource", !GetValue("colorSource", false));
            ExpireSolution(true);
        }
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);

            // Lets the user force a fresh read of attributes after the Rhino document has changed
            // without any Grasshopper input changing.
            Menu_AppendItem(menu, "Update Component", ComponentUpdate).ToolTipText =
                 "Update component when the Rhino context has changed and you wish to re-read the appropriate attributes";

            ToolStripMenuItem u = Menu_AppendItem(menu, "Read full layer path", readFullPath, true, GetValue("readFullPath", false));
            u.ToolTipText = "When checked, the full layer path will be returned";

            ToolStripMenuItem s = Menu_AppendItem(menu, "Read Color Source", colorSource, true, GetValue("colorSource", false));
            s.ToolTipText = "When checked, the color will contain color source information";

        }

        protected override void ValuesChanged()
        {
            // Only the full-path toggle is shown on the component; the colour source toggle sets
            // no message.
            bool useFullPath = GetValue("readFullPath", false);

            if (useFullPath == true)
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
            Instances.RedrawAll();
        }
        /// <summary>
        /// Initializes a new instance of the Get Rhino Attributes component.
        /// </summary>
        public Component_RhinoAtt()
            : base("Get Rhino Attributes (R6)", "RHAtt (R6)",
                "Read native Rhino attributes from referenced object",
                 "Selreto (R6)", "03 Attributes")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            AddParameter<Param_ExtendedGeometry>(pManager, "Geometry", "G", "Geometry to evaluate", GH_ParamAccess.item);
        }

        /// Registers all the output parameters for this component.
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Name", "N", "Object Name");
            AddParameter<Param_Layer>(pManager, "Layer", "L", "Object Layer", GH_ParamAccess.item);
            AddParameter<Param_SelretoColor>(pManager, "Color", "C", "Object Color", GH_ParamAccess.item);
        }


        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Input
            object myObject = null;
            if (!DA.GetData(0, ref myObject)) { return; }
            IGH_GeometricGoo geoObject = myObject as IGH_GeometricGoo;
            if (geoObject == null) { return; }

            // Anything that is not geometric goo, or that yields no attributes, ends the solve
            // with no outputs set.
            SelretoAttributes2 eAtt2 = FrontUTFunctions.GetEleAttFromGoo(geoObject);
            if (eAtt2 == null) { return; }

            var att = eAtt2.Attributes;
            if (att == null) { return; }

            SelretoLayer layer = null;
            // A real layer index takes the layer from the active document's table, tagged with the
            // full-path setting; with index -1 the layer carried by eAtt2 is used as it is, and if
            // that is null too the layer output is null.
            if (att.LayerIndex != -1)
            {
                layer = new SelretoLayer(Rhino.RhinoDoc.ActiveDoc.Layers[att.LayerIndex]);
                layer.isFullName = GetValue("readFullPath", false);
            }
            else if (eAtt2.Layer != null)
            {
                layer = eAtt2.Layer;
            }

            // The object's own colour is the default, so sources not handled below, such as colour
            // from object, keep it.
            SelretoColor col = new SelretoColor(att.ObjectColor);
            col.source = att.ColorSource;

            if (col.source == ObjectColorSource.ColorFromLayer)
            {
                // Colour from layer reads the layer resolved above, so a layer index of -1 uses
                // the colour of the layer carried by eAtt2.
                col.Value = layer.Value.Color;
            }
            else if (col.source == ObjectColorSource.ColorFromParent)
            {
                // Colour from parent reports the object's stored colour.
                col.Value = att.ObjectColor;
            }
            else if (col.source == ObjectColorSource.ColorFromMaterial)
            {
                // Colour from material reads the diffuse colour of the document material at the
                // attribute's material index.
                col.Value = Rhino.RhinoDoc.ActiveDoc.Materials[att.MaterialIndex].DiffuseColor;
            }
            bool showColorSource = GetValue("colorSource", false);
            if (showColorSource == true)
            {
                // BySource follows the "Read Color Source" toggle, whose menu text says the colour
                // will then contain colour source information.
                col.mode = SelretoColor.ColorMode.BySource;
            }
            else
            {
                col.mode = SelretoColor.ColorMode.ByColor;
            }

            // An empty name goes out as null, so an unnamed object gives no data on the Name
            // output rather than an empty string.
            if (att.Name == "")
            {
                DA.SetData(0, null);
            }
            else
            {
                DA.SetData(0, att.Name);
            }

            if (layer == null)
            {
                DA.SetData(1, null);
            }
            else
            {
                DA.SetData(1, layer);
            }

            if (col == null)
            {
                DA.SetData(2, null);
            }
            else
            {
                DA.SetData(2, col);
            }
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get { return Resources.RhinoAtt; }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{cd946524-7e5d-47ae-9206-df4bb3835a30}"); }
        }
    }
}
