/*
 * Hidden component that reads every user text key and value from the Rhino attributes of one
 * referenced geometry input. The input goes through FrontUTFunctions.GetObjAttFromGoo. If no data
 * arrives, the input is not geometry, or no attributes are found, the component returns without
 * setting any outputs.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.DocObjects;


namespace Selreto
{
    public class GetUT3_OBSOLETE : EF_Component
    {
        /// <summary>
        /// Hidden exposure keeps the component off the toolbar, while definitions that already
        /// contain it still load.
        /// </summary>
        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }
        
        public GetUT3_OBSOLETE()
            : base("Get User Attributes", "GetUA", "Read User Attributes from referenced geometry", "Selreto", "Attributes")
        {}
        
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            AddParameter<Param_ExtendedGeometry>(pManager, "Geometry", "G", "Geometry to evaluate", GH_ParamAccess.item);
        } 
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Keys", "K", "Keys associated with geometry", GH_ParamAccess.list);
            pManager.Register_StringParam("Values", "V", "Values associated with Keys", GH_ParamAccess.list);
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
         
            var dict = att.GetUserStrings();
            var keyArr = dict.AllKeys;
            // Values are filled in key order, so Keys and Values line up index for index: keys
            // {"a", "b"} give values {dict["a"], dict["b"]}.
            var valArr = new string[keyArr.Length];
            for (int i = 0; i < keyArr.Length; i++)
            {
                valArr[i] = dict[keyArr[i]];
            }                
            DA.SetDataList(0, keyArr);
            DA.SetDataList(1, valArr);
        }

        protected override Bitmap Icon
        {
            get { return Properties.Resources.GetUT; }
        }
        
        public override Guid ComponentGuid
        {
            // This GUID identifies the component in saved files and must stay constant.
            get { return new Guid("{1f777fd5-126d-4333-a590-34f793d601a9}"); }
        }
    }
}
