/*
 * Builds a SelretoAttributes bundle for baking from optional name, layer, color, material and user
 * key/value inputs. It outputs the bundle only when at least one input actually set something.
 * SolveInstance reads all six inputs, then fills the attributes in a fixed order: name, color,
 * layer, user strings, plot weight, material and wire density. A changed flag is tracked along the
 * way. The component is hidden from the ribbon.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rhino;
using Rhino.Geometry;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.DocObjects;
using Grasshopper.Kernel.Special;
using Color = System.Drawing.Color;

namespace Selreto
{
    public class ObjAtt4_OBSOLETE : EF_Component
    {
        public override GH_Exposure Exposure
        {
            get
            {
                // Hidden keeps it off the ribbon while definitions that already use it still load.
                return GH_Exposure.hidden;
            }
        }
        public ObjAtt4_OBSOLETE() : base("Object Attributes", "Attributes", "Create a set of attributes to bake with objects", "Selreto", "Attributes") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "N", "Name of baked object", GH_ParamAccess.item);
            AddParameter<Param_Layer>(pManager, "Layer", "L", "Object Layer", GH_ParamAccess.item);
            AddParameter<Param_SelretoColor>(pManager, "Color", "C", "Color input", GH_ParamAccess.item);
            pManager.AddGenericParameter("Material", "M", "Material of baked object", GH_ParamAccess.item);
            pManager.AddTextParameter("User Keys", "K", "User keys to relate to user values of the next input", GH_ParamAccess.list);
            pManager.AddTextParameter("User Values", "V", "User values to relate to user keys of the previous input", GH_ParamAccess.list);
            // All six inputs are optional. An unconnected input leaves its default value, and
            // SolveInstance then skips that step.
            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;

        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Object Attributes", "A", "Attributes to bake with Geometry");

        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var doc = RhinoDoc.ActiveDoc;


            string nic = null;
            DA.GetData(0, ref nic);
            if (!String.IsNullOrEmpty(nic))
            {
                nic = nic.Trim();
            }

            Rhino.DocObjects.Layer l = null;
            DA.GetData(1, ref l);

            // If input 2 yields nothing, c keeps this default and the IsValid branch below decides
            // what is written.
            SelretoColor c = new SelretoColor();

            DA.GetData(2, ref c);

            // If input 3 is empty, m stays a plain object and is passed to defineMaterial as is.
            var m = new object();
            DA.GetData(3, ref m);

            List<string> keys = new List<string>();
            DA.GetDataList(4, keys);
            List<string> values = new List<string>();
            DA.GetDataList(5, values);



            var A = new SelretoAttributes();

            // Every step that writes a user-visible attribute sets this flag. Output is produced
            // only when it is true.
            bool changed = false;



            if (!string.IsNullOrEmpty(nic))
            {
                nic.Trim();
                A.Name = nic;
                changed = true;
            }


            if (c.IsValid)
            {
                // Mode decides the object color source: BySource uses the color's own source, and
                // ByColor forces ColorFromObject.
                if (c.mode == SelretoColor.ColorMode.BySource)
                {
                    A.ColorSource = c.source;

                }
                else
                {
                    A.ColorSource = ObjectColorSource.ColorFromObject;
                }


                A.ObjectColor = c.Value;

                // The plot color source follows c.source, not mode. For example, a ByColor value
                // whose source is ColorFromLayer still gets PlotColorFromLayer. Sources with no
                // matching plot source fall back to object.
                if (c.source == ObjectColorSource.ColorFromObject)
                {
                    A.PlotColorSource = ObjectPlotColorSource.PlotColorFromObject;
                }
                else if (c.source == ObjectColorSource.ColorFromLayer)
                {
                    A.PlotColorSource = ObjectPlotColorSource.PlotColorFromLayer;
                }
                else if (c.source == ObjectColorSource.ColorFromParent)
                {
                    A.PlotColorSource = ObjectPlotColorSource.PlotColorFromParent;
                }
                else
                {
                    A.PlotColorSource = ObjectPlotColorSource.PlotColorFromObject;
                }


                A.PlotColor = c.Value;
                changed = true;
            }
            else
            {
                // Without a valid color, the attributes fall back to layer color with transparent
                // black, and changed stays false.
                A.ColorSource = ObjectColorSource.ColorFromLayer;
                A.ObjectColor = Color.FromArgb(0, 0, 0, 0);

            }


            string key;
            string value;
            if (l != null)
            {
                if (Rhino.DocObjects.Layer.IsValidName(l.FullPath))
                {
                    // Rebuilds the full path without a leading file segment. For example,
                    // "ref.3dm::Walls::North" splits into three parts; the first contains ".3dm",
                    // so start is 1 and the result is "Walls::North". Empty segments are dropped
                    // by the split.
                    var pN = l.FullPath.Split(new string[] { Rhino.DocObjects.Layer.PathSeparator }, StringSplitOptions.RemoveEmptyEntries);
                    string layerName = "";
                    if (pN != null && pN.Length > 0)
                    {
                        int start = (pN[0].Contains(".3dm")) ? 1 : 0;
                        layerName = pN[start];
                        for (int i = start + 1; i < pN.Length; i++)
                        {
                            layerName = layerName + Rhino.DocObjects.Layer.PathSeparator + pN[i];
                        }
                    }
                    // The rebuilt path is written onto the incoming layer object itself before it
                    // is wrapped in SelretoLayer.
                    l.Name = layerName;
                    A.Layer = new SelretoLayer(l);
                    changed = true;
                }
            }

            if (keys.Count > 0)
            {

                // User strings are written only when both lists have the same length. Otherwise a
                // warning is raised and none are stored.
                if (keys.Count == values.Count)
                {
                    for (int i = 0; i <= keys.Count - 1; i++)
                    {
                        key = keys[i].ToString();


                        if (string.IsNullOrEmpty(key))
                        {
                        }
                        else
                        {
                            key = key.Trim();

                            // These two reserved keys are never stored as user strings.
                            if (key.Equals("@Nickname") || key.Equals("@BakeName"))
                            {
                            }
                            else
                            {
                                if (values[i] == null)
                                {
                                    //Just continue with next value
                                }
                                else
                                {
                                    value = values[i].ToString();
                                    value = value.Trim();

                                    // Empty keys, null values and values that are empty after
                                    // trimming are all skipped. For example, keys [a, @BakeName,
                                    // b] with values [1, x, " "] store only a=1.
                                    if ((!String.IsNullOrEmpty(key) & !String.IsNullOrEmpty(value)))
                                    {
                                        A.SetUserString(key, value);
                                        changed = true;
                                    }
                                    else
                                    {
                                        //Just continue with next value
                                    }
                                }
                            }
                        }

                    }
                }
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The number of keys should match the number of values. Make sure that each branch of your tree has an equal number of keys and values.");
                }
            }



            // Plot weight always comes from the layer, and setting it does not count as a change.
            A.PlotWeightSource = Rhino.DocObjects.ObjectPlotWeightSource.PlotWeightFromLayer;

            // defineMaterial receives A by reference and may replace it. A material sourced from
            // the object counts as a change.
            FrontUTFunctions.defineMaterial(m, ref A);

            if (A.MaterialSource == ObjectMaterialSource.MaterialFromObject)
            {
                changed = true;
            }

            A.WireDensity = -1;

            // When nothing changed, the output stays empty rather than carrying default
            // attributes.
            if (changed)
            {
                DA.SetData(0, A);
            }


        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Properties.Resources.ObjAttr; }
        }
        public override Guid ComponentGuid
        {
            // This GUID identifies the component in saved definitions, so it must stay the same
            // for them to reopen.
            get { return new Guid("{bb2f1299-854a-4c3d-9301-45fd6ab157be}"); }
        }
    }
}
