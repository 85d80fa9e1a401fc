#region Surface_Nurb imports
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

using Rhino;
using Rhino.DocObjects;
using Grasshopper.Kernel.Data;
using Selreto;
using Rhino.Collections;



#endregion

namespace Selreto.Component.Attributes
{
	/// <summary>
	/// Creates or modifies a single layer in the active document. It runs only when the button is
	/// pressed or Bake is true.
	/// </summary>
	public class Component_BakeLayer : EF_ButtonComponent

	{
        public override GH_Exposure Exposure
		{
			get
			{
				return GH_Exposure.senary;
			}
		}

        public List<string> ExtKey = new List<string>();
        public List<string> ExtVal = new List<string>();

		public Component_BakeLayer() : base("Bake/Modify Layer (R6)", "BakeLayer (R6)",
			"Bake or modify Layers to current document",
			"Selreto (R6)", "06 Bake")
		{
		}
		
		protected override void RegisterInputParams (GH_Component.GH_InputParamManager pManager)
		{
            AddParameter<Param_Layer>(pManager, "Layer", "L", "Layer to bake or modify", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Bake", "B", "Activate. Bake/Modify all layers to Rhino", GH_ParamAccess.item, false);
		}
		
		protected override void RegisterOutputParams (GH_Component.GH_OutputParamManager pManager)
		{
			pManager.Register_StringParam("Message", "S", "Status Message", GH_ParamAccess.list);
		}
		
		protected override void SolveInstance( IGH_DataAccess DA )
		{
            RhinoDoc doc = RhinoDoc.ActiveDoc;

            if (!ButtonActivate())
            {
                bool run = false;
                // There is no external activation here. A missing Bake input stops the solve.
                if (!DA.GetData("Bake", ref run))
                    return;
                else if (!run)
                    return;
            }


            SelretoLayer layer = new SelretoLayer();
            if (!DA.GetData<SelretoLayer>("Layer", ref layer))
                return;

            // addLayer receives a copy, not the instance read from the input.
            var efLayer = new SelretoLayer();

            efLayer.CopyFromEfLayer(layer);
            // The returned index is not used. The message output is always an empty list.
            FrontUTFunctions.addLayer(efLayer, doc, true);

            List<string> messages = new List<string>();
			DA.SetDataList(0, messages);
		}

		
		/// <summary>
		/// Provides an Icon for every component that will be visible in the User Interface.
		/// Icons need to be 24x24 pixels.
		/// </summary>
		protected override System.Drawing.Bitmap Icon
		{
			get
			{
				return Selreto.Properties.Resources.BakeLayer;
			}
		}
		
		/// <summary>
		/// Each component must have a unique Guid to identify it. 
		/// It is vital this Guid doesn't change otherwise old ghx files 
		/// that use the old ID will partially fail during loading.
		/// </summary>
		public override Guid ComponentGuid
		{
			get { return new Guid("{33dbf6e4-e981-4330-98b3-a70942ec6245}"); }
		}
	}
}
