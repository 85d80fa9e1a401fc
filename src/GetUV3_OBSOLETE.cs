/*
 * Hidden component that looks up the user text values for a list of keys on one referenced
 * geometry. It resolves the attributes through FrontUTFunctions.GetObjAttFromGoo and returns early
 * with no output if the geometry, the key list or the attributes are missing. It then collects one
 * value per key, in input order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.DocObjects;


namespace Selreto
{
    public class GetUV3_OBSOLETE : EF_Component
    {
        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }
        
        public GetUV3_OBSOLETE()
            : base("Get User Value", "GetUV", "Returns a User Attributes value corresponding to a User Attributes key", "Selreto", "Attributes")
        {}
        
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            AddParameter<Param_ExtendedGeometry>(pManager, "Geometry", "G", "Geometry to evaluate", GH_ParamAccess.item);
            pManager.AddTextParameter("Key", "K", "Key(s) to return Value for", GH_ParamAccess.list);

        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Values", "V", "Values associated with Keys", GH_ParamAccess.item);
        }
        
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var returnData = new List<string>();

            object geoGettable = null;
            var keys = new List<string>();

            // Both inputs must provide data; the key list is only read once the geometry has
            // arrived.
            if (!DA.GetData(0, ref geoGettable))
                return;
            else if (!DA.GetDataList(1, keys))
                return;
            
            IGH_GeometricGoo geoGoo = geoGettable as IGH_GeometricGoo;
            if (geoGoo == null)
                return;
            
            ObjectAttributes att = FrontUTFunctions.GetObjAttFromGoo(geoGoo);
            if (att == null)
                return;

            var dict = att.GetUserStrings();
            for (int i = 0; i < keys.Count; i++)
            {
                // A key that is absent from the attributes yields a null entry, so the result has
                // one slot per key, duplicates included.
                returnData.Add(dict[keys[i]]);
            }       
        
            // The output shape follows the count: two or more values are set as a list, exactly
            // one as a single item, and none as null.
            if (returnData.Count > 1)
                DA.SetDataList(0, returnData);
            else if (returnData.Count == 1)
                DA.SetData(0, returnData[0]);
            else
                DA.SetData(0, null);
        }
        
        protected override Bitmap Icon
        {
            get { return Properties.Resources.GetUV; }
        }
        
        public override Guid ComponentGuid
        {
            get { return new Guid("{8ff6823c-3a23-41f9-b64e-fdd36a45d30d}"); }
        }      
    }
}
