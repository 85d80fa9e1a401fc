/*
 * Collects optional user key and value lists, a name, a layer, a colour and a material, and passes
 * them to ModifyEfAttributes, which fills one SelretoAttributes2 and returns warning text that is
 * shown when it is not empty. Connecting a source to the layer or material input fills that
 * source's value list with the active Rhino document's layers or materials.
 */
using System;
using System.Collections.Generic;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Microsoft.VisualBasic.CompilerServices;
using Rhino.Geometry;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.Kernel.Special;
using System.Drawing;
using Grasshopper.GUI.Canvas;
using Rhino;

namespace Selreto.Component.Attributes
{
    /// <summary>
    /// Builds one SelretoAttributes2 from user keys and values, name, layer, colour and material.
    /// </summary>
    public class Component_ObjAtt : EF_Component
	{
		public override GH_Exposure Exposure
		{
			get { return GH_Exposure.primary; }
		}

		public Component_ObjAtt() : base("Define Object Attributes (R6)", "Attributes (R6)", "Define a set of attributes to bake with objects", "Selreto (R6)", "03 Attributes")
		{
			//Each component has to implement this little code to get the 'fill the dropdowns'-event.
			Params.ParameterSourcesChanged -= AnyParamChanged;
			// Removing the handler before adding it keeps the same handler from being subscribed
			// twice to the parameter server.
			Params.ParameterSourcesChanged += AnyParamChanged;
			
		}

		//called back when any of the parameter's sources changed
		private void AnyParamChanged(object sender, GH_ParamServerEventArgs e)
		{
			// Only source changes on input parameters matter; output changes and other event types
			// such as data or name edits are ignored.
			if (e.ParameterSide != GH_ParameterSide.Input || e.OriginalArguments.Type != GH_ObjectEventType.Sources) return;
			
			// Indices 3 and 5 are the Layer and Material inputs in registration order, so
			// reordering the inputs in RegisterInputParams would point these fills at the wrong
			// parameter.
			if (e.ParameterIndex == 3)
			{
				FillLayerList(3);
			}
			else if(e.ParameterIndex == 5)
			{
				FillMatList(5);
			}
		}

		protected override void RegisterInputParams(GH_InputParamManager pManager)
		{
			pManager.AddTextParameter("User Keys", "K", "User keys to relate to user values of the next input" , GH_ParamAccess.list);
			pManager.AddTextParameter("User Values", "V", "User values to relate to user keys of the previous input", GH_ParamAccess.list);
			pManager.AddTextParameter("Name", "N", "Name of baked object", GH_ParamAccess.item);

			AddParameter<Param_Layer>(pManager,"Layer", "[]L", "Object Layer. Connect ValueList for active layers.", GH_ParamAccess.item);
			AddParameter<Param_SelretoColor>(pManager, "Color", "C", "Color input", GH_ParamAccess.item);
			pManager.AddGenericParameter("Material", "[]M", "Material of baked object. Connect ValueList for active materials.", GH_ParamAccess.item);

			//Make all parameters optional to connect, because otherwise people will have troubles
			pManager[0].Optional = true;
			// All six inputs are optional, so the component still solves with nothing connected
			// and falls back to the defaults set in SolveInstance.
			pManager[1].Optional = true;
			pManager[2].Optional = true;
			pManager[3].Optional = true;
			pManager[4].Optional = true;
			pManager[5].Optional = true;
		}

		protected override void RegisterOutputParams(GH_OutputParamManager pManager)
		{
			pManager.Register_GenericParam("Attributes", "A", "Attributes to bake with Geometry");

		}
		/// <summary>
		/// Builds one value-list item per material in the active document: the display text is the
		/// bare name and the expression wraps it in double quotes, so a material named Glass yields
		/// text Glass with expression "Glass", which the list then emits as a string.
		/// </summary>
		protected void FillMatList(int listInput)
		{
			// Create a list
			List<GH_ValueListItem> matList = new List<GH_ValueListItem>();
            foreach (var mat in RhinoDoc.ActiveDoc.Materials)
            {
                string matName = mat.Name;
                string matString = "\"" + mat.Name + "\"";
                GH_ValueListItem itemMat = new GH_ValueListItem(matName, matString);
				matList.Add(itemMat);
			}
			
			UpdateValList(listInput, matList);
		}
		
		protected override void SolveInstance(IGH_DataAccess DA)
		{
			//Create the Name
			string name = null;
            // Inputs are read by parameter name rather than index; an unconnected name stays null
            // and is trimmed only when it has content.
            DA.GetData("Name", ref name);
			if (!string.IsNullOrEmpty(name))
			{
				name = name.Trim();
            }

			// Create the Layer
			SelretoLayer _Layer = null;
            DA.GetData("Layer", ref _Layer);

            //Create the color input
            SelretoColor inputColor = new SelretoColor();
            // If no colour is supplied, GetData leaves the freshly constructed SelretoColor in
            // place, so ModifyEfAttributes still receives a non-null colour.
            DA.GetData("Color", ref inputColor);

            //Create the material input
            object inputMat = new object();
            // The material starts as a plain object, so an unconnected material input reaches
            // ModifyEfAttributes as a non-null placeholder rather than null.
            DA.GetData("Material", ref inputMat);

			//Get the user keys and useValues
			List<string> userKeys = new List<string>();
			DA.GetDataList<string>("User Keys", userKeys);

            List<string> userVals = new List<string>();
            DA.GetDataList<string>("User Values", userVals);

			// Create the User attributes
			SelretoAttributes2 myAttributes = new SelretoAttributes2();
			// myAttributes is filled in place through the ref argument, and the returned text is
			// used only for the warning below.
			String outMesg = EF_FilterFunctions.ModifyEfAttributes(userKeys, userVals, name, _Layer, inputColor, inputMat, ref myAttributes);


			//Output the attributes
			if (outMesg != string.Empty)
			{
				// The warning does not stop the output; the attributes built so far are still set
				// on output 0.
				AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, outMesg);
			}

			DA.SetData(0, myAttributes);
		}

		protected override System.Drawing.Bitmap Icon
		{
			get
			{
				return Selreto.Properties.Resources.ObjAttr;
			}
		}

		public override Guid ComponentGuid
		{
			get { return new Guid("{e4292421-5ac9-4652-b400-7a42e5c0ef06}"); }
		}
	}

}
