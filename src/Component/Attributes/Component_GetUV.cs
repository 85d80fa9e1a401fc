/*
 * Looks up user text values on the attributes carried by the input, which may be referenced
 * geometry or Selreto attributes, for each key wired into the Key input. Before every solve the
 * component re-subscribes to changes on the Key parameter and renames its output after the key
 * when exactly one is supplied. When the Key wiring changes, FillKeyListParam is called with the
 * geometry and key input indices. SolveInstance resolves the attributes first, warns and stops if
 * none are found, and only then reads the key list; keys naming the bake name entry are skipped.
 */
using Selreto.Properties;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel.Data;
using Grasshopper.GUI;
using Grasshopper;
using Rhino.DocObjects;
using Grasshopper.Kernel.Types;

namespace Selreto.Component.Attributes
{
    /// <summary>
    /// Reads user text values for the requested keys from the attributes found on the input, which
    /// can be referenced geometry or Selreto attributes.
    /// </summary>
    public class Component_GetUV : EF_Component
    {
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.secondary; }
        }
        /// <summary>
        /// Initializes a new instance of the Get User Value component.
        /// </summary>
        public Component_GetUV()
          : base("Get User Value (R6)", "GetUV (R6)",
              "Returns a User Attributes value corresponding to a User Attributes key. Works on either referenced geometry or Selreto Attributes",
               "Selreto (R6)", "03 Attributes")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Geometry", "G", "Geometry or attributes to evaluate", GH_ParamAccess.item);
            pManager.AddTextParameter("Key", "[]K", "Key(s) to return Value for. Connect ValueList for possible keys.", GH_ParamAccess.list);
        }

        /// Registers all the output parameters for this component.
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Values", "V", "Values associated with Keys", GH_ParamAccess.item);
        }

        protected override void BeforeSolveInstance()
        {
            // Removing before adding keeps exactly one KeyParamChanged subscription, since this
            // runs before every solve and a plain += would stack one more handler each time.
            Params.Input[1].ObjectChanged -= KeyParamChanged;
            Params.Input[1].ObjectChanged += KeyParamChanged;
            SetOutPutName();
        }
        protected void KeyParamChanged(object sender, EventArgs e)
        {
            // Only changes to the wires feeding Key act here; other object events, such as name or
            // display changes, are ignored.
            if (((GH_ObjectChangedEventArgs)e).Type != GH_ObjectEventType.Sources) return;
            FillKeyListParam(0, 1);
        }

        private void SetOutPutName()
        {
            GH_Structure<GH_String> structure = Params.Input[1].VolatileData as GH_Structure<GH_String>;
            // With a single key, e.g. "Area", the output is shown as "Area"; with no keys or
            // several it falls back to "Values".
            if (structure.DataCount == 1)
            {
                string strValue = structure.FlattenData()[0].Value;
                Params.Output[0].Name = strValue;
            }
            else
            {
                Params.Output[0].Name = "Values";
            }
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            IGH_Goo myObject = null;
            if (!DA.GetData(0, ref myObject)) { return; }
            string msg = String.Empty;


            ObjectAttributes att = new ObjectAttributes();
            att = FrontUTFunctions.GetObjAttFromTrueGoo(myObject);
            // No attributes leads to one of two warnings: referenced geometry whose object could
            // not be read, or an input that is not geometry at all.
            if (att == null)
            {
                IGH_GeometricGoo geoGoo = myObject as IGH_GeometricGoo;

                if (geoGoo != null)
                {
                    if (geoGoo.IsReferencedGeometry)
                    {
                        msg = "The referenced object may have been removed from the model. Refresh your reference components";
                    }
                }
                else
                {
                    msg = "Only Selreto attributes or referenced objects are allowed as inputs";
                }

                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, msg);
                return;
            }



            // This is the output 
            List<string> myValue = new List<string>();

            // Input			
            List<string> keyList = new List<string>();

            if (!DA.GetDataList(1, keyList)) return;

            foreach (string item in keyList)
            {
                // Keys containing "@BakeName" produce no entry, so the value list can be shorter
                // than the key list and then no longer lines up with it by index.
                if (!item.Contains("@BakeName"))
                {
                    string myUserString = att.GetUserString(item);
                    // An empty user string becomes a null entry, so every key that is looked up
                    // still takes one output slot.
                    if (myUserString != string.Empty)
                    {
                        myValue.Add(myUserString);
                    }
                    else
                    {
                        myValue.Add(null);
                    }

                }

            }

            // Several values go out as a list, one as a single item and none as null; e.g. keys
            // [Area, Level] give two values, while [Area] alone gives one item.
            if (myValue.Count > 1)
            {
                DA.SetDataList(0, myValue);
            }
            else if (myValue.Count == 1)
            {
                DA.SetData(0, myValue[0]);
            }
            else
            {
                DA.SetData(0, null);
            }

        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get { return Resources.GetUV; }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{214d226d-90dc-4362-aeab-1282b865d20d}"); }
        }
    }
}
