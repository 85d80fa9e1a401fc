using System;
using System.Collections.Generic;
using System.Drawing;
using Microsoft.VisualBasic.FileIO;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Collections;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;

using Rhino;
using Rhino.Geometry;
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


namespace Selreto
{
    /// <summary>
    /// Hidden component that gathers name, colour, layer, material and user strings into one
    /// SelretoAttributes. It emits them only if at least one of these was actually set.
    /// </summary>
    public class ObjAtt3_OBSOLETE : GH_Component
    {
        public override GH_Exposure Exposure
        {
            // Hidden keeps the component off the toolbar while saved definitions that use it still
            // load.
            get { return GH_Exposure.hidden; }
        }

        // Constructor
        public ObjAtt3_OBSOLETE()
            : base("Object Attributes", "Attributes", "Create a set of attributes to bake with objects", "Selreto", "Attributes")
        {
        }



        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "N", "Name of baked object", GH_ParamAccess.item);
            pManager.AddTextParameter("Layer", "L", "Layer to bake to. ParentLayer::SubLayer will bake to SubLayer. If left blank, objects will be baked to active layer.", GH_ParamAccess.item);
            pManager.AddColourParameter("Color", "C", "Color of baked object. Omitting will set color to byLayer", GH_ParamAccess.item);
            pManager.AddGenericParameter("Material", "M", "Material of baked object", GH_ParamAccess.item);
            pManager.AddTextParameter("User Keys", "K", "User keys to relate to user values of the next input", GH_ParamAccess.list);
            pManager.AddTextParameter("User Values", "V", "User values to relate to user keys of the previous input", GH_ParamAccess.list);

            // With every input optional the component still solves when nothing is connected; the
            // output then stays empty.
            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
        }



        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Object Attributes", "A", "Attributes to bake with Geometry");
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            RhinoDoc rhinoDoc = RhinoDoc.ActiveDoc;

            string name = null;
            string layer = null;
            GH_Colour color = new GH_Colour();
            // A plain object, not null, so defineMaterial still receives a value when the Material
            // input is unconnected.
            Object material = new object();
            List<string> AttNames = new List<string>();
            List<string> AttValues = new List<string>();

            DA.GetData<string>(0, ref name);
            if (!String.IsNullOrEmpty(name))
            {
                name = name.Trim();
            }

            DA.GetData<string>(1, ref layer);
            if (!String.IsNullOrEmpty(layer))
            {
                layer = layer.Trim();
            }

            DA.GetData<GH_Colour>(2, ref color);
            DA.GetData<object>(3, ref material);

            DA.GetDataList<string>(4, AttNames);
            DA.GetDataList<string>(5, AttValues);

            SelretoAttributes A = new SelretoAttributes();
            bool UseAtt = false;

            //NAME
            if ((!String.IsNullOrEmpty(name)))
            {
                name.Trim();
                A.Name = name;
                UseAtt = true;
            }

            //COLOR
            if (color.IsValid)
            {
                A.ColorSource = ObjectColorSource.ColorFromObject;
                A.ObjectColor = color.Value;
                A.PlotColorSource = ObjectPlotColorSource.PlotColorFromObject;
                A.PlotColor = color.Value;
                UseAtt = true;
            }

            else
            {
                // The byLayer fallback does not set UseAtt, so an unconnected colour alone never
                // produces output. Plot colour is left untouched on this branch.
                A.ColorSource = ObjectColorSource.ColorFromLayer;
                A.ObjectColor = Color.FromArgb(0, 0, 0, 0);
            }

            //LAYER
            if (!String.IsNullOrEmpty(layer) && Rhino.DocObjects.Layer.IsValidName(layer))
            {
                // The layer is looked up or created by its full path. Names that fail
                // Layer.IsValidName are dropped without any message.
                A.Layer = new SelretoLayer(FrontUTFunctions.FindOrCreateLayer(layer));
                UseAtt = true;
            }

            //USER STRINGS
            if ((AttNames.Count > 0))
            {
                // Keys and values pair by index. If the counts differ, no user string is written
                // at all and only a warning is raised.
                if (AttNames.Count == AttValues.Count)
                {
                    for (int i = 0; i <= (AttNames.Count - 1); i++)
                    {
                        string Key = AttNames[i].ToString();
                        if (!String.IsNullOrEmpty(Key))
                        {
                            Key = Key.Trim();
                            // These two reserved keys are never stored as user strings.
                            if ((!Key.Equals("@Nickname")) && (!Key.Equals("@BakeName")))
                            {
                                if (AttValues[i] != null)
                                {
                                    string Value = AttValues[i].ToString();
                                    Value = Value.Trim();
                                    // A pair is skipped when its key or its trimmed value is
                                    // empty, e.g. key "Tag" with value "  ".
                                    if (!String.IsNullOrEmpty(Key) & !String.IsNullOrEmpty(Value))
                                    {
                                        A.SetUserString(Key, Value);
                                        UseAtt = true;
                                    }
                                }
                            }
                        }
                    } //END FOR LOOP
                } //END IF CODE

                else
                {
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The number of keys should match the number of values. Make sure that each branch of your tree has an equal number of keys and values.");
                }
            } // END USER STRING

            //MATERIAL
            A.PlotWeightSource = ObjectPlotWeightSource.PlotWeightFromLayer;
            FrontUTFunctions.defineMaterial(material, ref A);
            // Only a material taken from the object counts as a set attribute; any other source
            // leaves UseAtt unchanged.
            if (A.MaterialSource == ObjectMaterialSource.MaterialFromObject)
            { UseAtt = true; }

            //SET WIRE DENSITY TO UNSET
            A.WireDensity = -1;

            //OUTPUT
            if (UseAtt)
            {
                // When nothing was set, the output is left empty rather than carrying default
                // attributes.
                DA.SetData(0, A);
            }
        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.ObjAttr;
            }
        }

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid
        {
            // Saved definitions find this component by this Guid, so it must never change.
            get { return new Guid("{daffdb8b-7ed3-4357-8f27-67c092329af8}"); }
        }
    }
}
