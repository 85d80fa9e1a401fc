using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Microsoft.VisualBasic.CompilerServices;
using Rhino.Geometry;
using System.Windows.Forms;
using Grasshopper.GUI;
using Rhino.DocObjects;

namespace Selreto.Component.Attributes
{
	public class Component_FilterAtt : EF_Component, IGH_VariableParameterComponent
	{
		private bool _isAttribute; //Check if the incoming data are attributes or not 

		//针对特殊组件（变参组件）的设置
		private int paramShift;


		public override Guid ComponentGuid
		{
			get { return new Guid("{32bcc754-de29-46b9-bf31-ed3bd4a5acf0}"); }
		}

		protected override System.Drawing.Bitmap Icon
		{
			get
			{
				return Selreto.Properties.Resources.FilterUT;
			}
		}

		public override GH_Exposure Exposure
		{
			get { return GH_Exposure.primary; }
		}

		public Component_FilterAtt() : base("Filter by User Attributes (R6)", "FilterAtt (R6)", "Filter objects by their User Attributes or filter attributes with objects in parallel", "Selreto (R6)", "02 Filter")
		{
			// Removing before adding keeps the handler from being attached twice.
			Params.ParameterSourcesChanged -= AnyParamChanged;
			Params.ParameterSourcesChanged += AnyParamChanged;
		}

		//When any of the parameter sources change, detect whether the key or the values need to be filled.
		private void AnyParamChanged(object sender, GH_ParamServerEventArgs e)
		{

			if (e.ParameterSide != GH_ParameterSide.Input)
				return; //Not an input

			if (e.OriginalArguments.Type != GH_ObjectEventType.Sources)
				return; //not sources changed

            // Input 1 is the key and input 2 the value; a rewire refills the matching list.
            if (e.ParameterIndex == 1)
            {
                FillKeyListParam(0, 1);
            }
            else if (e.ParameterIndex==2)
            {
                FillValListParam(0,1,2);
            }
        }


        public override void RemovedFromDocument(GH_Document document)
        {
            // Detached so a deleted component no longer reacts to source changes.
            Params.ParameterSourcesChanged -= AnyParamChanged;
        }



        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
		{
			base.AppendAdditionalMenuItems(menu);
			Menu_AppendSeparator(menu);
			Menu_AppendItem(menu, "Ignore Case", Case_Clicked, true, GetValue("ignoreCase", true)); //contains!

		}

		private void Case_Clicked(object sender, EventArgs e)
		{
			RecordUndoEvent("case mode");

			// The undo is recorded before the toggle, so undo restores the previous mode.
			SetValue("ignoreCase", !GetValue("ignoreCase", true));//contains!

			ExpireSolution(true);
		}

		protected override void RegisterInputParams(GH_InputParamManager pManager)
		{
			pManager.AddGenericParameter("Attributes", "A", "Attributes/Referenced Geometry to evaluate", GH_ParamAccess.list);
			// With item access, a key tree runs one solve per key. DA.Iteration then selects the
			// branch path.
			pManager.AddTextParameter("Key", "[]K", "Key to match with referenced objects. Connect ValueList for possible keys.", GH_ParamAccess.item); //GH_ParamAccess.item is determinant
			pManager.AddTextParameter("Val", "[]V", "Value to match with referenced objects. Connect ValueList for possible values.", GH_ParamAccess.tree);
		}

		protected override void RegisterOutputParams(GH_OutputParamManager pManager)
		{
			pManager.AddGenericParameter("Objects", "O", "Restructured objects", GH_ParamAccess.list);
		    pManager.AddTextParameter("Keys", "K", "Filtered keys", GH_ParamAccess.list);
		    pManager.AddTextParameter("Values", "V", "Filtered values", GH_ParamAccess.list);
        }

		protected override void BeforeSolveInstance()
		{
			ProcessValList();
		}

		protected void ProcessValList()
		{
			// Index 1 is the Key input. Only its first source is checked for a value list.
			Grasshopper.Kernel.Parameters.Param_String keyInput = Params.Input[1] as Grasshopper.Kernel.Parameters.Param_String;
			
			if (keyInput.VolatileDataCount.Equals(0) || keyInput.SourceCount.Equals(0)) 
				return;

			IGH_Param keySource = keyInput.Sources[0];

			if (keySource is GH_ValueList)
			{
				// The list is refilled only once the value list has collected its data in this
				// solution.
				if ((keySource as GH_ValueList).Phase == GH_SolutionPhase.Collected)
				{
					FillValListParam(0,1,2);
				}
			}
		}
		protected void KeyParamChanged(object sender, EventArgs e)
		{
			GH_ObjectEventType ev = ((GH_ObjectChangedEventArgs)e).Type;
		}
		protected void ValParamChanged(object sender, EventArgs e)
		{ 
			GH_ObjectEventType ev = ((GH_ObjectChangedEventArgs)e).Type;
				
			if (ev != GH_ObjectEventType.Sources)
                return;//Not Source changed event

             FillValListParam(0,1,2);
            
        }

        protected override void SolveInstance(IGH_DataAccess DA)
		{
			// caseSensitive is true for case-sensitive matching, i.e. when Ignore Case is off.
			bool caseSensitive = !GetValue("ignoreCase", true); 

			List<IGH_Goo> myObjects = new List<IGH_Goo>();

			if (!DA.GetDataList(0, myObjects))
				return;

			string key = null;
			if (!DA.GetData(1, ref key))
				return;
			// A null or empty key ends the solve with no outputs set.
			if (!string.IsNullOrEmpty(key))
			{
				key = key.Trim();
			}
			else
				return;


			GH_Structure<GH_String> structure = new GH_Structure<GH_String>();
			if (!DA.GetDataTree(2, out structure))
				return;

			if (structure.DataCount.Equals(0))
				return;

			//If there is only one item, warn when it is null
			List<GH_String> items = structure.FlattenData();
			int iCount = items.Count;
			if (iCount.Equals(1))
			{
				if (items[0] == null)
				{
					AddRuntimeMessage (GH_RuntimeMessageLevel.Warning, "The requested value is NULL. Please make sure this is expected");
				}
			}

			// Get the current iteration path
			int IterationOnThisComp = DA.Iteration; // Get the current iteration
			GH_Path AccessPathOnThisComp = FrontUTFunctions.getBranchPathByIteration(this, IterationOnThisComp);
			//Identify the incoming user attributes and sort the incoming data to diff lists
			_isAttribute = IsAttribute(myObjects);

			List<List<GH_Path>> compMathParams = new List<List<GH_Path>>();
			IList<GH_Path> cleanedPaths = null;
			var dataBranchCounts = new List<int>();

            // Main filtering
            if (!_isAttribute)
            {
				// Type = Geometry
                List<IGH_GeometricGoo> myObjects_Trues = new List<IGH_GeometricGoo>();
                foreach (IGH_Goo f in myObjects)
                {
                    try
					{
					    // A non-geometric item makes the cast throw. The solve then stops with an
					    // error and no outputs.
					    IGH_GeometricGoo f2 = (IGH_GeometricGoo)f;
					    myObjects_Trues.Add(f2);
					}
					catch (Exception)
					{
						AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "All inputs should be either geometrical, or attributes, but not a mixture");
						return;
					}
                }

                DataTree<IGH_GeometricGoo> filtered =
                    EF_FilterFunctions.filterGeo<IGH_GeometricGoo>(myObjects_Trues, key, structure, AccessPathOnThisComp, (g, k) => EF_FilterFunctions.GetUTFromGoo(g).Get(k), out compMathParams, caseSensitive);

                cleanedPaths = filtered.Paths;
                dataBranchCounts = BranchCounts(filtered);
                DA.SetDataTree(0, filtered);
            }
			else if (_isAttribute)
			{
				// Type = Attributes
				List<SelretoAttributes2> myObjects_Trues = new List<SelretoAttributes2>();
                foreach (IGH_Goo f in myObjects)
                {
                    try
					{
                        SelretoAttributes2 f2 = FrontUTFunctions.GetEfAtt2FromTrueGoo(f);
                        myObjects_Trues.Add(f2);
					}
					catch (Exception)
					{
						AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "All inputs should be either geometrical, or attributes, but not a mixture");
						return;
					}
                }

                DataTree<SelretoAttributes2> filtered =
                EF_FilterFunctions.filterGeo<SelretoAttributes2>(myObjects_Trues, key, structure, AccessPathOnThisComp, (g, k) => EF_FilterFunctions.GetUTFromEfAtt(g).Get(k), out compMathParams, caseSensitive);

                cleanedPaths = filtered.Paths;
                dataBranchCounts = BranchCounts(filtered);
                DA.SetDataTree(0, filtered);

            }


			//Get the key and values to output

			List<GH_String> keyValues = new List<GH_String>();
			keyValues.Add(new GH_String(key));

			//Remove non matching items from the secondary DataTree
			//Solve the lag for selecting a valid path
			DataTree<GH_String> keysOut = new DataTree<GH_String>();
			// The single key is repeated once per object in each branch, so the key tree mirrors
			// the objects tree.
			keysOut = MatchTree(keyValues,  new List<Grasshopper.Kernel.Data.GH_Path>(cleanedPaths), dataBranchCounts);
			DA.SetDataTree(1, keysOut);

			DataTree<GH_String> valuesOut = new DataTree<GH_String>();
			//Remove non matching items from the secondary DataTree
			//Solve the lag for selecting a valid path
			valuesOut = MatchTree(items, new List<Grasshopper.Kernel.Data.GH_Path>(cleanedPaths), dataBranchCounts);
			DA.SetDataTree(2, valuesOut);
			//The secondary inputs
			int lastInputIndex = Params.Input.Count - 1;
			for (int i = 3; i <= lastInputIndex; i++)
			{
				List<IGH_Goo> datas = new List<IGH_Goo>();
				if (DA.GetDataList(i, datas))
				{
                    // Each secondary list must have as many items as compMathParams. A mismatch
                    // returns at once, so the remaining secondary outputs are not set.
                    if (datas.Count != compMathParams.Count)
                    {
						AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The primary and secondary inputs need to have identical structures. This is not the case for input " + Params.Input[i].NickName);
						return;
					}

                    DataTree<IGH_Goo> outStructure = new DataTree<IGH_Goo>();
                    outStructure = EF_FilterFunctions.CreateTree(datas, compMathParams, cleanedPaths);

					DA.SetDataTree(i, outStructure);

				}

			}
		}

		protected override void AfterSolveInstance()
		{
			//Set the name of the output parameter to keep copies organized
			SetOutPutName();
		}
		private void SetOutPutName()
		{
			// With a single source the output takes its nickname, which tells copies apart.
			List<IGH_Param> mySources = new List<IGH_Param>(Params.Input[0].Sources);
			if (mySources.Count == 1)
			{
				Params.Output[0].Name = mySources[0].NickName;
			}
			else if (_isAttribute)
			{
				Params.Output[0].Name = "Att";
			}
			else
			{
				Params.Output[0].Name = "Geo";
			}
		}

		public static DataTree<T> MatchTree<T>(List<T> dataList, List<GH_Path> pathList, List<int> branchCounts)
        {
			//Get a dataTree from a list of data and a list of paths and the counts of data per branch.

			DataTree<T> output = new DataTree<T>();

			// Worked example: branch counts 2, 0, 3 with data a, b give {a,a}, {}, {a,a,a}.
			// branchCounts needs at least one entry per path, and dataList must not be empty when
			// any count is above zero, since i % 0 throws.
			for (int i = 0; i <= pathList.Count - 1; i++)
			{
				GH_Path targetPath = pathList[i];

				int itemCount = branchCounts[i];

				if (targetPath != null)
				{
					if (itemCount.Equals(0))
					{
						// Empty branches are kept so that all outputs share the same paths.
						output.EnsurePath(targetPath);
					}
					else
					{
						for (int j = 0; j < itemCount; j++)
						{
							output.Add(dataList[i % dataList.Count], targetPath); //mod(take the remainder) the length to achieve consecutively matching of the lists taking mod into account
						}
					}
				}
			}

			return output;

		}

		public List<int> BranchCounts<T>(DataTree<T> tree)
        {
			List<int> counts = new List<int>();

			foreach (var branch in tree.Branches)
			{
				counts.Add(branch.Count);
			}

			return counts;
		}

		//A function to check if the list contains attributes
		public bool IsAttribute(List<object> myObjects)
        {
			//True is a default assumption
			bool isAtt = true;

			//Loop through the objects
			foreach (var item in myObjects)
			{
				//If objects are null (can happen when a multi-stream structure is tested) it is set as NOT ATTRIBUTE
				if (item == null)
				{
					isAtt = false;

					continue;
				}
				else
				{
					//Read the name from the object
					string itemStr = item.ToString();

					//To be strict about multi-type composition the lack of attributes is determined by the occurrences of 'Referenced'
					if (itemStr.Contains("Referenced"))
					{
						// In this overload the first item naming either type ends the scan. Nulls
						// only count if no such item follows.
						isAtt = false;

						break;
					}
					else if (itemStr.Contains("SelretoAttributes"))
					{
						isAtt = true;
						break;
					}
					else
					{
						continue;
					}
				}
			}
				

			// Return the value
			return isAtt;
		}
		//A function to check if the list contains attributes
		public bool IsAttribute(List<IGH_Goo> myObjects)
		{
			//True is a default assumption
			bool isAtt = true;

			//Loop through the objects
			foreach (var item in myObjects)
			{
				//If objects are null (can happen when a multi-stream structure is tested) it is set as NOT ATTRIBUTE
				if (item == null)
				{
					isAtt = false;

					continue;
				}
				else
				{
					//Read the name from the object
					string itemStr = item.ToString();

					// No break, so a later item replaces the earlier verdict. A null last item
					// gives false.
					if (itemStr.Contains("Attribute"))
					{
						isAtt = true;

					}
					else
					{
						isAtt = false;
					}
				}
			}


			// Return the value
			return isAtt;
		}

		#region VariableParamMaintenance

		/// <summary>
		/// Inputs 0-2 are fixed. The cap of 10 inputs allows at most 7 secondary streams, within
		/// the nine digit nicknames.
		/// </summary>
		public bool CanInsertParameter(GH_ParameterSide side, int index)
		{
			//Only allow insertion on the input side after the primary inputs
			return (side != GH_ParameterSide.Output && index > 2 && Params.Input.Count < 10);
		}

		/// <summary>
		/// The three primary inputs can never be removed.
		/// </summary>
		public bool CanRemoveParameter(GH_ParameterSide side, int index)
		{
			//Only allow removing for input side and when there are more than 3 parameters
			return (side != GH_ParameterSide.Output && Params.Input.Count > 3) && index > 2;
		}

		/// <summary>
		/// Every secondary input gets a twin output at index - paramShift, which keeps input i and
		/// output i paired for pass-through.
		/// </summary>
		public IGH_Param CreateParameter(GH_ParameterSide side, int index)
		{
			//Create an output parameter and register it in the output params
			Grasshopper.Kernel.Parameters.Param_GenericObject param = new Grasshopper.Kernel.Parameters.Param_GenericObject();
			//Register the parameter in the output parameter end of the component
			Params.RegisterOutputParam(param, index - paramShift);

			//Create an input parameter to return
			IGH_Param input_param = new Grasshopper.Kernel.Parameters.Param_GenericObject();
			// An empty nickname makes VariableParameterMaintenance invent a unique one from the
			// digits 1-9.
			input_param.NickName = String.Empty;
			return input_param;
		}

		public bool DestroyParameter(GH_ParameterSide side, int index)
		{
			//Remove the output parameter with the same index
			Params.UnregisterOutputParameter(Params.Output[index - paramShift]);
			return true;
		}

		public void VariableParameterMaintenance()
		{
			//Give all input parameters a nickname and a description matching their current role
			for (int i = 3; i <= Params.Input.Count - 1; i++)
			{
				IGH_Param iparam = Params.Input[i];
				if (Operators.CompareString(iparam.NickName, string.Empty, false) == 0)
				{
					//give it an alphabetical name
					iparam.NickName = GH_ComponentParamServer.InventUniqueNickname("123456789", Params.Input);
				}

				iparam.Name = string.Format("Secondary Data {0}", iparam.NickName);
				iparam.Description = "Optional list of branches to filter synchronously";
				iparam.Access = GH_ParamAccess.list;
				iparam.Optional = true;
			}

			//If the input/output counts don't match, try to match them
			if (Params.Output.Count != Params.Input.Count - paramShift)
			{
				RepairParameterMatching();
			}

			//Give all outputs a description and name matching the inputs
			for (int i = 1; i <= Params.Input.Count - 1 - paramShift; i++)
			{
				Params.Output[i].Name = Params.Input[i + paramShift].Name;
				string nickname = Params.Input[i + paramShift].NickName;
				if (nickname.Contains("[]"))
				{
					nickname = nickname.Substring(2);
				}

				Params.Output[i].NickName = nickname;
				Params.Output[i].Description = string.Format("Synchronous data in {0}", Params.Output[i].NickName);

				Params.Output[i].Access = GH_ParamAccess.list;
			}
		}

		private void RepairParameterMatching()
		{
			//Add parameters to output until the number matches
			while (Params.Output.Count != Params.Input.Count - paramShift)
			{
				if (Params.Output.Count < Params.Input.Count - paramShift)
				{
					Params.RegisterOutputParam(new Grasshopper.Kernel.Parameters.Param_GenericObject());
				}
				else
				{ 
					Params.UnregisterOutputParameter(Params.Output[Params.Output.Count - 1]);
				}
			}

			//fix the names of the parameters
			VariableParameterMaintenance();
		}
		#endregion
	}

}
