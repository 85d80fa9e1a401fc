/*
 * Builds a Rhino Layer from a required name and optional inputs, then outputs it wrapped in a
 * SelretoLayer with its material attached. The optional inputs are color, line type, thickness,
 * plot color and material. Color is always present. The other inputs are added by the user at the
 * end, in a fixed order at indices 2 to 5. BeforeSolveInstance subscribes to change events on the
 * line type and material inputs. When an input's nickname changes, the connected value list is
 * refilled with the active document's line type or material names. RemovedFromDocument
 * unsubscribes both handlers.
 */
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Render;
using Grasshopper.Kernel.Special;
using System.Collections.Generic;

namespace Selreto.Component.Attributes
{
	public class Component_DefineLayer : EF_Component, IGH_VariableParameterComponent
		{
			public override GH_Exposure Exposure => GH_Exposure.primary;

			public Component_DefineLayer() : base("Define Layer (R6)", "Layer (R6)", "Define Layer. It can be assigned to Object attributes, or baked with \"Bake Layer\"", "Selreto (R6)", "03 Attributes") { }

			protected override void RegisterInputParams (GH_InputParamManager pManager)
			{
				pManager.AddTextParameter("Name", "N", "Layer Name", GH_ParamAccess.item);
				pManager.AddColourParameter("Color", "C", "Layer Color", GH_ParamAccess.item);
				pManager[1].Optional = true;
			}

			protected override void RegisterOutputParams (GH_OutputParamManager pManager)
			{
				AddParameter<Param_Layer>(pManager, "Layer", "L", "Layer", GH_ParamAccess.item);
			}
		protected override void BeforeSolveInstance()
		{
			if(Params.Input.Count > 2)
			{ 
				// Removing the handler before adding it keeps repeated solves from stacking
				// duplicate subscriptions. Removing a handler that was never attached has no
				// effect.
				Params.Input[2].ObjectChanged -= new IGH_DocumentObject.ObjectChangedEventHandler(LtParamChanged);
				Params.Input[2].ObjectChanged += new IGH_DocumentObject.ObjectChangedEventHandler(LtParamChanged);
			}
			if(Params.Input.Count > 5)
			{
				Params.Input[5].ObjectChanged -= new IGH_DocumentObject.ObjectChangedEventHandler(MatParamChanged);
				Params.Input[5].ObjectChanged += new IGH_DocumentObject.ObjectChangedEventHandler(MatParamChanged);
			}
		}

		protected void LtParamChanged(object sender, System.EventArgs e)
		{ 
			// Only nickname changes refill the list. The cast assumes the event always carries
			// GH_ObjectChangedEventArgs.
			if(((GH_ObjectChangedEventArgs)e).Type != GH_ObjectEventType.NickName)
			{
				return;
			}
			FillLtList(2);
		}

		protected void FillLtList(int listInput)
		{
			List<GH_ValueListItem> lt_list = new List<GH_ValueListItem>();
			foreach (Linetype lt in RhinoDoc.ActiveDoc.Linetypes)
			{
				string name = lt.Name;
				// Each item shows the plain name and carries the quoted name as its expression.
				// For example, a line type named Dashed becomes the item "Dashed" with the
				// expression "\"Dashed\"".
				string name_string = "\"" + name + "\"";
				GH_ValueListItem lt_item = new GH_ValueListItem(name, name_string);
				lt_list.Add(lt_item);
			}
			// The list index passed in picks which input the value list is attached to: 2 for line
			// types, 5 for materials.
			UpdateValList(listInput, lt_list);
		}

		protected void MatParamChanged(object sender, System.EventArgs e)
		{ 
			if(((GH_ObjectChangedEventArgs)e).Type != GH_ObjectEventType.NickName)
			{
				return;
			}
			FillMatList(5);
		}
		protected void FillMatList(int listInput)
		{
			List<GH_ValueListItem> mat_list = new List<GH_ValueListItem>();
			foreach (Material mat in RhinoDoc.ActiveDoc.Materials)
			{
				string name = mat.Name;
				string name_string = "\"" + name + "\"";
				GH_ValueListItem mat_item = new GH_ValueListItem(name, name_string);
				mat_list.Add(mat_item);
			}
			UpdateValList(listInput, mat_list);
		}

		public override void RemovedFromDocument(GH_Document document)
		{
			if(Params.Input.Count > 2)
				Params.Input[2].ObjectChanged -= new IGH_DocumentObject.ObjectChangedEventHandler(LtParamChanged);
			if(Params.Input.Count > 5)
				Params.Input[5].ObjectChanged -= new IGH_DocumentObject.ObjectChangedEventHandler(MatParamChanged);
		}


			protected override void SolveInstance (IGH_DataAccess DA)
			{
				RhinoDoc doc = RhinoDoc.ActiveDoc;

			string name = null;

			// The name is the only required input. Without it, the component produces no output.
			if(!DA.GetData(0, ref name))
			{
				return;
			}

			Color color = FrontUTFunctions.ColorUnset;
			string typename = "";
			double thickness = 0.0;
			Color plotcolor = FrontUTFunctions.ColorUnset;
			object materialInput = null;


			// Only inputs that currently exist are read. Any variable whose input is absent keeps
			// the default set above it.
			for (int i = 1; i <= Params.Input.Count - 1; i++)
			{
				switch (i)
				{
					case 1: //color
					if(!DA.GetData<Color>(i, ref color))
						color = FrontUTFunctions.ColorUnset;
					break;
					case 2: //lt
					if(!DA.GetData<string>(i, ref typename))
						typename = "";
					break;
					case 3: //thickness
					if(!DA.GetData<double>(i, ref thickness))
						thickness = double.MinValue;
					break;
					case 4: //plot color
					if(!DA.GetData<Color>(i, ref plotcolor))
						plotcolor = FrontUTFunctions.ColorUnset;
					break;
					case 5: //mat
					if(!DA.GetData<object>(i, ref materialInput))
						materialInput = null;
					break;
				}
			}

				Layer the_layer = new Layer();
				the_layer.Name = name;
				the_layer.Color = color;

				//stroke and print factors
				the_layer.PlotColor = plotcolor;
			    the_layer.PlotWeight = thickness;

				//lt
				if(typename == "") {  the_layer.LinetypeIndex = int.MinValue;  } else {
			    int lt_index = doc.Linetypes.Find(typename);
			    the_layer.LinetypeIndex = lt_index; }

				//material_handling

				Material material = FrontUTFunctions.defineMaterial(materialInput);

				if(!(material == null))
				{

				// A material index below -1 makes a new basic render material from the Material.
				// Any other index is assigned to the layer directly as its render material index.
				if(material.MaterialIndex < -1)
				{
			    the_layer.RenderMaterial = RenderMaterial.CreateBasicMaterial(material);
				}
			    	else
			    {
			    the_layer.RenderMaterialIndex = material.MaterialIndex;
			    }

			    // The material name is also stored on the layer as the user string "material".
			    the_layer.SetUserString("material", material.Name);

			}

				// With no material, the render material index is set to -1.
				if(material == null){the_layer.RenderMaterialIndex = -1;}

				SelretoLayer frontlayer = new SelretoLayer(the_layer);
				frontlayer.Material = material;
				DA.SetData(0, frontlayer);
			}


		public bool CanInsertParameter(GH_ParameterSide side, int index)
		{
			// Inputs can be added only at the end and only while there are at most five, so there
			// can be six inputs, at indices 0 to 5.
			return side == GH_ParameterSide.Input && Params.Input.Count <= 5 && Params.Input.Count == index;
		}

		public bool CanRemoveParameter(GH_ParameterSide side, int index)
		{
			// Only the last input can be removed, and only when more than two exist, so Name and
			// Color always remain.
			return side != GH_ParameterSide.Output && Params.Input.Count-1 == index && Params.Input.Count > 2;
		}

		public IGH_Param CreateParameter (GH_ParameterSide side, int index)
		{
			int i = index;

			Param_String param_gen = new Param_String();

			if(i == 2)
			{
				Param_String p = new Param_String();
				p.Name = "LineType"; 
				p.NickName = "[]L";
				p.Description = "Layer Line Type. Connect ValueList for active line types.";
				p.Optional = true;
				return p;
			}
			else if(i == 3)
			{
			Grasshopper.Kernel.Parameters.Param_Number p = new Grasshopper.Kernel.Parameters.Param_Number();
				p.Name = "Line Thickness";
				p.NickName = "T"; 
				p.Description = "Layer Line Thickness (0 is Default, -1 is no print)";
				p.Optional = true;
				return p;
			}
			else if(i == 4) 
			{
			Param_Colour p = new Param_Colour();
				p.Name = "Plot Color";
				p.NickName = "P"; 
				p.Description = "Layer Plot Color";
				p.Optional = true;
				return p;
			}
			else if( i > 4)
			{
				Param_GenericObject p = new Param_GenericObject();
				p.Name = "Material";
				p.NickName = "[]M";
				p.Description = "Layer Material. Connect ValueList for active materials.";
				p.Optional = true;
				return p;
			}
			return param_gen;
		}

		/// <summary>
		/// Returning true allows every removal that CanRemoveParameter permits.
		/// </summary>
		public bool DestroyParameter(GH_ParameterSide side, int index)
		{
			return true;
		}

		/// <summary>
		/// Nothing needs updating here, because CreateParameter sets up each input in full.
		/// </summary>
		public void VariableParameterMaintenance()
		{
		}

		protected override System.Drawing.Bitmap Icon => Selreto.Properties.Resources.CreateLayer;
		public override System.Guid ComponentGuid => new System.Guid("{a0188226-c749-43ff-8622-dc57dc76b339}");
	}
}
