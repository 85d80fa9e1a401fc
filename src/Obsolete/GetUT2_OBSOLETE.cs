using System;
using System.Collections.Generic;

using Rhino.DocObjects;
using Rhino;
using Rhino.Geometry;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;

using Selreto.Properties;
using Selreto.Obsolete;

namespace Selreto.Obsolete
{
    #region Get User Text

    /// <summary>
    /// Retired component that lists an object's user text keys and values. It is kept hidden
    /// through FrontUTFunctions.obsoleteExposure.
    /// </summary>
    public class GetUT2_OBSOLETE : GH_Component
    {
        /// <summary>
        /// Each implementation of GH_Component must provide a public 
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear, 
        /// Subcategory the panel. If you use non-existing tab or panel names, 
        /// new tabs/panels will automatically be created.
        /// </summary>
        public override GH_Exposure Exposure => FrontUTFunctions.obsoleteExposure;
        /// <summary>
        /// Tab "Selreto", panel "Z_Obsolete", which matches FrontUTFunctions.obsoleteTab.
        /// </summary>
        public GetUT2_OBSOLETE()
          : base("Get User Attributes", "GetUA",
              "Read User Attributes from referenced geometry",
              "Selreto", "Z_Obsolete")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Item access, so the component runs once per input item and outputs one key list and
            // one value list each time.
            pManager.AddGenericParameter("Geometry", "G", "Geometry to evaluate", GH_ParamAccess.item);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Keys", "K", "Keys associated with geometry", GH_ParamAccess.list);
            pManager.Register_StringParam("Values", "V", "Values associated with Keys", GH_ParamAccess.list);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            object myObject = null;                        //Our input parameter

            if (!DA.GetData(0, ref myObject)) { return; }         //if param is empty?

            Guid id = Guid.Empty;                              //This guid will handle the objectID for the RH object
            ObjectAttributes att = new ObjectAttributes();     //Our User Text

            id = FrontUTFunctions.get_id(myObject);

            // Geometry without a document id has its own user strings copied into a fresh
            // attributes object. Referenced geometry reads the document object's attributes
            // instead.
            if (id.Equals(Guid.Empty))
            {
                FrontUTFunctions.geometryBaseData(myObject, ref att);
            }
            else
            {
                att = FrontUTFunctions.get_objRef(id).Object().Attributes;
            }
            // With no user text, nothing is written to either output.
            if (att.UserStringCount.Equals(0)) { return; }

            // Keys and Vals are filled in step, so index i of one always pairs with index i of the
            // other.
            List<string> Keys = new List<string>();
            List<string> Vals = new List<string>();

            int ct = att.GetUserStrings().Count - 1;
            for (int i = 0; i <= ct; i++)
            {
                string key = att.GetUserStrings().AllKeys[i];

                // Any key containing "cache", in any letter case, is treated as a nickname tag
                // rather than a plain key.
                if (!key.ToLower().Contains("cache"))
                {
                    Keys.Add(key);
                    Vals.Add(att.GetUserString(key).ToString());
                }
                else
                {
                    char[] seperator = "()".ToCharArray();
                    // Splitting on both parentheses turns "Cache(Walls)" into "Cache" and "Walls",
                    // and the second piece is reported as the nickname. A key without a
                    // parenthesised part is dropped.
                    string[] cacheStr_parsed = key.Split(seperator, StringSplitOptions.RemoveEmptyEntries);
                    if (cacheStr_parsed.Length > 1)
                    {
                        Keys.Add("@Nickname");
                        Vals.Add(cacheStr_parsed[1]);
                    }
                }
            }
            DA.SetDataList(0, Keys);
            DA.SetDataList(1, Vals);
        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resources.GetUT;
            }
        }

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{ee50e713-9ce2-4279-a199-aaf39c08761d}"); }
        }
    }

    #endregion
}
