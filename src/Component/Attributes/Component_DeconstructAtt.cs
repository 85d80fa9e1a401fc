/*
 * Reads either Selreto attributes or referenced geometry and splits them into outputs. The input
 * is converted by FrontUTFunctions.GetEfAtt2FromTrueGoo, and anything that cannot be converted
 * raises an error. The object's user strings become Keys and Values, with the bake-name entry
 * removed. Outputs after the first two are optional and added in a fixed order: Name, Layer,
 * Color, Material, BakeName. SolveInstance fills only the outputs that currently exist. Two menu
 * toggles are kept with SetValue and GetValue: one switches the layer name to the full path and
 * one sets the color mode. ValuesChanged shows their combination in Message.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using System.Collections.Generic;
using System.Drawing;


namespace Selreto.Component.Attributes
{
	public class Component_DeconstructAtt : GH_Component, IGH_VariableParameterComponent
    {
		protected override Bitmap Icon => Selreto.Properties.Resources.Selreto_DeAtt;

		public override GH_Exposure Exposure => GH_Exposure.tertiary;

		public override System.Guid ComponentGuid => new System.Guid("{c0075dfd-f49e-4b7e-a928-e8ddadea8aae}");

		public override void ExpireSolution(bool recompute)
		{
			base.ExpireSolution(recompute);
		}

		/// <summary>
		/// Flips the stored flag and recomputes, so the layer output changes at once. The menu
		/// reads the new state the next time it is built.
		/// </summary>
		private void readFullPath(object sender, System.EventArgs e)
		{ SetValue("readFullPath", !GetValue("readFullPath", false)); ExpireSolution(true); }

		private void colorSource(object sender, System.EventArgs e)
		{ SetValue("colorSource", !GetValue("colorSource", false)); ExpireSolution(true); }

		public override void AppendAdditionalMenuItems(System.Windows.Forms.ToolStripDropDown menu)
		{
			base.AppendAdditionalMenuItems(menu);
			// The check mark is read from the stored value each time the menu is built, so it
			// always shows the current setting.
			var item = Menu_AppendItem(menu, "Read full layer path", readFullPath, true, GetValue("readFullPath", false));
			item.ToolTipText = "When checked, the full layer path will be returned";

			var colorItem = Menu_AppendItem(menu, "Read Color Source", colorSource, true, GetValue("colorSource", false));
			colorItem.ToolTipText = "When checked, the color will contain color source information";
		}

		protected override void ValuesChanged()
		{
			string fullPath = GetValue("readFullPath", false).ToString();
			string colorsource = GetValue("colorSource", false).ToString();
			// Joins the two bool.ToString results into one key. For example, full path on and
			// color source off gives "TrueFalse", and the message reads "Full Path".
			string together = fullPath + colorsource;

			switch (together)
			{
				case ("TrueTrue"):
					Message = "Full Path Color Source";
					break;
				case ("TrueFalse"):
					Message = "Full Path";
					break;
				case ("FalseTrue"):
					Message = "Color Source";
					break;
				case ("FalseFalse"):
					Message = "";
					break;
				default:
					Message = "";
					break;
			}

		}

		public Component_DeconstructAtt() : base("Deconstruct Attributes (R6)", "DeAtt (R6)", "Deconstruct Selreto attributes into its constituent parts", "Selreto (R6)", "03 Attributes") { }

		protected override void RegisterInputParams(GH_InputParamManager pManager)
		{
			pManager.AddGenericParameter("Referenced Geometry or Attributes", "A", "Geometry or Attributes to deconstruct", GH_ParamAccess.item);
		}

		protected override void RegisterOutputParams(GH_OutputParamManager pManager)
		{
			pManager.Register_StringParam("Keys", "K", "Attribute Keys", GH_ParamAccess.list);
			pManager.Register_StringParam("Values", "V", "Attribute Values", GH_ParamAccess.list);
		}

		protected override void SolveInstance(IGH_DataAccess DA)
		{ 
			IGH_Goo att = null;

			if(!DA.GetData(0, ref att))
			{
				return;
			}

			//DeconstructingValues
			var efatt2 = new SelretoAttributes2();

			// The SelretoAttributes2 created on the line above is replaced by this result. A null
			// result means the input was neither attributes nor a convertible referenced object.
			efatt2 = FrontUTFunctions.GetEfAtt2FromTrueGoo(att);

			if(efatt2 == null)
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Only Selreto attributes or referenced objects are allowed as inputs");
				return;
			}
			else
			{
			System.Collections.Specialized.NameValueCollection userStrings = efatt2.Attributes.GetUserStrings();
			List<string> keysNCV = new List<string>(userStrings.AllKeys);
			List<string> valuesNCV = new List<string>();
			// The key list built from AllKeys is overwritten through the out parameters. The
			// return value is the removed bake-name entry, which output 6 uses.
			string removedValue = EF_FilterFunctions.RemoveBakeName(userStrings, out keysNCV, out valuesNCV);
		
			

			// The loop starts at 1 because case 1 fills both output 0 and output 1. It runs up to
			// the last existing output, so absent optional outputs are never written.
			for (int i = 1; i <= Params.Output.Count - 1; i++)
			{
				switch (i)
				{
					//keys
				case 1:
					DA.SetDataList(0, keysNCV);
					DA.SetDataList(1, valuesNCV);
					break;
				case 2: //name

					string AttName = efatt2.Attributes.Name;
					List<string> NameList = new List<string>();
					NameList.Add(AttName);
					
					DA.SetDataList(i, NameList);
						break;


				case 3: //layer
					SelretoLayer thislay = new SelretoLayer();
					// The layer created above is replaced by the attribute's own layer. That layer
					// is only read and copied into a separate SelretoLayer for output.
					thislay = efatt2.Layer;
					SelretoLayer layer = new SelretoLayer();

					// A missing or invalid layer is output as a default-constructed layer.
					if(thislay != null && thislay.IsValid)
					{
						layer.CopyFromEfLayer(thislay);

						// With the toggle on, Name holds the Rhino full layer path, which includes
						// parent layers. With it off, Name is the layer's own short name.
						// isFullName records which was used.
						bool readpath = GetValue("readFullPath", false);
						layer.isFullName = readpath;
						if(readpath)
						{
							layer.Name = thislay.Value.FullPath;
						}
						else
						{
							layer.Name = thislay.Name;
						}
					}

					List<SelretoLayer> LayList = new List<SelretoLayer>();
					LayList.Add(layer);
					DA.SetDataList(i, LayList);
						break;

				case	4: //color

					// Starts from the object's own color. For the layer and material sources, the
					// value is then replaced by that layer's color or that material's diffuse
					// color, looked up by index in the active document.
					SelretoColor color = new SelretoColor(efatt2.Attributes.ObjectColor);
					color.source = efatt2.Attributes.ColorSource;

					if(color.source == ObjectColorSource.ColorFromLayer)
					{
					 color.Value = RhinoDoc.ActiveDoc.Layers[efatt2.Attributes.LayerIndex].Color;
					}
					else if(color.source == ObjectColorSource.ColorFromParent)
					{
						throw new System.NotImplementedException("color from parent is not implemented");
					}
					else if(color.source == ObjectColorSource.ColorFromMaterial)
			    	{
						color.Value = RhinoDoc.ActiveDoc.Materials[efatt2.Attributes.MaterialIndex].DiffuseColor;
			    	}

			    	// The colorSource toggle only changes the mode on the output color. The color
			    	// value computed above stays the same either way.
			    	if(GetValue("colorSource", false))
			    	{
			    		color.mode = SelretoColor.ColorMode.BySource;
			    	}
			    	else
			    	{
			    		color.mode = SelretoColor.ColorMode.ByColor;
			    	}

					List<SelretoColor> ColorList = new List<SelretoColor>();
					ColorList.Add(color);
					DA.SetDataList(i, ColorList);
						break; 			

				case	5:
					Material matdes = new Material();
					// The Material created above is replaced by the attribute's material.
					matdes = efatt2.Material;
					List<Material> MaterialList = new List<Material>();
					MaterialList.Add(matdes);

					DA.SetDataList(i, MaterialList);
						break;					

				case 6:
					List<string> BakeNameList = new List<string>();
					// Outputs the bake-name value that RemoveBakeName took out of the user
					// strings.
					BakeNameList.Add(removedValue);
					
					DA.SetDataList(i, BakeNameList);
						break; 
				}
			}

		
	}
}

		public bool CanInsertParameter(GH_ParameterSide side, int index)
		{
			// Outputs can be added only at the end and only while there are at most six. That
			// gives seven outputs, at indices 0 to 6.
			return side != GH_ParameterSide.Input && Params.Output.Count <= 6 && Params.Output.Count == index;
		}

		public bool CanRemoveParameter(GH_ParameterSide side, int index)
		{
			// Only the last output can be removed, and only when at least three exist, so Keys and
			// Values always remain.
			return side != GH_ParameterSide.Input && Params.Output.Count>=3 && Params.Output.Count-1 == index;
		}

		public IGH_Param CreateParameter(GH_ParameterSide side, int index)
		{
			int i = index;

			// Index 2 is the lowest index that can be inserted, since Keys and Values always
			// exist. The type of each new output is chosen by its index.
			if( i <= 2)
			{
				Param_String p = new Param_String();
				p.Name = "Name";
				p.NickName = "N";
				p.Description = "Object Name";
				p.Optional = true;
				p.Access = GH_ParamAccess.list;
				return p;
			}
			else if( i == 3)
			{
				Param_Layer p = new Param_Layer();
				p.Name = "Layer";
				p.NickName = "L"; 
				p.Description = "Object Layer";
				p.Optional = true;
				p.Access = GH_ParamAccess.list;
				return p;
			}
			else if( i == 4)
			{
				Param_SelretoColor p = new Param_SelretoColor();
				p.Name = "Color";
				p.NickName = "C"; 
				p.Description = "Object Color";
				p.Optional = true;
				p.Access = GH_ParamAccess.list;
				return p;
			}
			else if( i == 5)
			{
				Param_GenericObject p = new Param_GenericObject();
				p.Name = "Material";
				p.NickName = "M";
				p.Description = "Object Material";
				p.Optional = true;
				p.Access = GH_ParamAccess.list;
				return p;
			}
			else if( i > 5)
			{
				Param_String p3 = new Param_String();
				p3.Name = "BakeName";
				p3.NickName = "B"; 
				p3.Description = "Object BakeName";
				p3.Optional = true;
				p3.Access = GH_ParamAccess.list;
				return p3;
			}

			Param_String param_gen = new Param_String();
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
		/// Nothing needs updating here, because CreateParameter sets up each output in full.
		/// </summary>
		public void VariableParameterMaintenance()
		{
		}
	}
}
