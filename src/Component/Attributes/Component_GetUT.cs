using Selreto.Properties;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;

namespace Selreto.Component.Attributes
{

	/// <summary>
	/// Outputs all user text keys and values of the input, with the bake name split off into its
	/// own output.
	/// </summary>
	public class Component_GetUT : EF_Component
    {
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.secondary; }
        }
        /// <summary>
        /// Initializes a new instance of the Get User Attributes component.
        /// </summary>
        public Component_GetUT()
			: base("Get User Attributes (R6)", "GetUA (R6)",
					"Returns User Attributes.Works on either referenced geometry or Selreto Attributes",
					"Selreto (R6)", "03 Attributes")
		{
		}

		/// <summary>
		/// Registers all the input parameters for this component.
		/// </summary>
		protected override void RegisterInputParams(GH_InputParamManager pManager)
		{
			pManager.AddGenericParameter("Geometry", "G", "Geometry or attributes to evaluate",GH_ParamAccess.item);
		}

		/// Registers all the output parameters for this component.
		protected override void RegisterOutputParams(GH_OutputParamManager pManager)
		{
			pManager.Register_StringParam ("Keys", "K", "Keys associated with geometry", GH_ParamAccess.list);
			pManager.Register_StringParam ("Values", "V", "Values associated with Keys", GH_ParamAccess.list);
			pManager.Register_StringParam ("BakeName", "B", "Bake Name associated with geometry", GH_ParamAccess.list);
		}

        /// <summary>
        /// Input can be referenced geometry or Selreto attributes. Anything else that yields no
        /// attributes ends the solve with no output.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Input
            IGH_Goo myObject = null;

            if (!DA.GetData(0, ref myObject)){ return; }
            string msg = String.Empty;

            ObjectAttributes att = new ObjectAttributes();
            att = FrontUTFunctions.GetObjAttFromTrueGoo(myObject);
            if (att == null)
            {
                if (!String.IsNullOrEmpty(msg))
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Only Selreto attributes or referenced objects are allowed as inputs");
                return;
            }

            NameValueCollection u = att.GetUserStrings();
            List<string> keys = new List<string>(u.AllKeys);
            List<string> uValues = new List<string>();

            // The key and value lists created above are replaced through the out parameters. The
            // return value goes to the BakeName output.
            string bname = EF_FilterFunctions.RemoveBakeName(u, out keys, out uValues);

            List<string> bn = new List<string>();
            // The bake name is wrapped in a one-item list because the BakeName output is
            // registered with list access.
            bn.Add(bname);

            DA.SetDataList(0, keys);
            DA.SetDataList(1, uValues);
            DA.SetDataList(2, bn);
        }

    /// <summary>
    /// Provides an Icon for the component.
    /// </summary>
    protected override System.Drawing.Bitmap Icon
		{
			get { return Resources.GetUT; }
		}

		/// <summary>
		/// Gets the unique ID for this component. Do not change this ID after release.
		/// </summary>
		public override Guid ComponentGuid
		{
			get { return new Guid("{f77049e8-9b33-40eb-925c-b85c10a7b7fc}"); }
		}
	}
}
