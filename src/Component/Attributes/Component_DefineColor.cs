/*
 * Builds a SelretoColor from an optional color and a source given as a name or numeric code. The
 * Source input can be fed by a value list: whenever that input changes, FillTypeList offers the
 * four source names through UpdateValList. SolveInstance then maps the source text to an
 * ObjectColorSource and warns when a color is given whose source is not the object.
 */
using Selreto.Component.Parameter;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Geometry;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Selreto.Component.Attributes
{
    public class Component_DefineColor : EF_Component
    {
        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.primary;
            }
        }
        public Component_DefineColor() :
            base(
                "Define Color (R6)",
                "Color (R6)",
                "Define Color",
                "Selreto (R6)",
                "03 Attributes"
                )
        {
            // Input 1 is Source. The handler is removed before it is added, so it is never
            // attached twice.
            this.Params.Input[1].ObjectChanged -= new IGH_DocumentObject.ObjectChangedEventHandler(KeyParamChanged);
            this.Params.Input[1].ObjectChanged += new IGH_DocumentObject.ObjectChangedEventHandler(KeyParamChanged);
        }

        private void KeyParamChanged(IGH_DocumentObject sender, GH_ObjectChangedEventArgs e)
        {
            FillTypeList(1);
        }
        /// <summary>
        /// Each item shows the bare name and carries it as a quoted expression, so the item named
        /// object outputs the text "object" that SolveInstance matches.
        /// </summary>
        protected void FillTypeList(int listInput)
        {
            List<GH_ValueListItem> values = new List<GH_ValueListItem>();
            string[] modes = new string[] { "object", "layer", "parent", "material" };
            foreach (string key in modes)
            {
                values.Add(new GH_ValueListItem(key, $"\"{key}\""));
            }
            this.UpdateValList(listInput, values);

        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddColourParameter("Color", "C", "Layer Color", GH_ParamAccess.item);
            // Source defaults to "object", so an unconnected Source still yields ColorFromObject.
            pManager.AddTextParameter("Source", "[]S", "Source of Color (object, layer, parent or material). Connect ValueList for color sources.", GH_ParamAccess.item, "object");
            pManager[0].Optional = true;
            pManager[1].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            AddParameter<Param_SelretoColor>(pManager, "Color", "C", "Color with source information", GH_ParamAccess.item);
        }
        /// <summary>
        /// A missing Color becomes the ColorUnset marker, so later checks can tell "no color" from
        /// black. The marker is replaced with black just before output.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            System.Drawing.Color inColor = System.Drawing.Color.Black;
            if (!DA.GetData("Color", ref inColor))
                inColor = FrontUTFunctions.ColorUnset;
            string colorSource = "";
            if (!DA.GetData("Source", ref colorSource))
                colorSource = "";

            SelretoColor out_color = new SelretoColor(inColor);
            // Numeric codes follow ObjectColorSource values: "0" layer, "1" object, "2" material,
            // "3" parent. Matching is case-sensitive. An empty or unrecognised source leaves the
            // source set by the SelretoColor constructor.
            if (colorSource == "object" ||colorSource== 1.ToString())
                out_color.source = ObjectColorSource.ColorFromObject;
            else if(colorSource == "layer" || colorSource == 0.ToString())
                out_color.source = ObjectColorSource.ColorFromLayer;
            else if (colorSource == "parent" || colorSource == 3.ToString())
                out_color.source = ObjectColorSource.ColorFromParent;
            else if (colorSource == "material" || colorSource == 2.ToString())
                out_color.source = ObjectColorSource.ColorFromMaterial;

            // For example, red with source "layer" gives this warning and a ColorFromLayer color
            // that still holds red. With no color input no warning is raised, and the value
            // becomes black.
            if(inColor!= FrontUTFunctions.ColorUnset &&
                out_color.source!= ObjectColorSource.ColorFromObject)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    "Object Color will not be applied if the color source is not by object. Only the color source will be applied.");
            }
            if (inColor == FrontUTFunctions.ColorUnset)
            {
                out_color.Value=System.Drawing.Color.Black;
            }

            DA.SetData("Color", out_color);

        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.CreateColor;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get
            {
                return new Guid("{4d56f12a-53ed-42b8-803b-ff66c85a4d6b}");
            }
        }
    }

}
