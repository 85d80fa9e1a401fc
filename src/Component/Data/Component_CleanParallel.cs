/*
 * Runs a clean operation over a primary data tree and up to nine secondary trees together, so the
 * secondary trees keep matching the primary branch for branch. Each secondary input is handed,
 * together with the primary, to FrontUTFunctions.cleanParallel, and its result goes to the output
 * at the same index. A right-click toggle stored under "removeEmpty" is read into a field in
 * BeforeSolveInstance before each solve, and it also sets the message label. The
 * variable-parameter callbacks let the user add or remove secondary inputs only, and they keep the
 * output list as long as the input list with matching names.
 */
using System;

using Grasshopper.Kernel;
using Rhino.Geometry;

using System.Drawing;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;

using System.Windows.Forms;

using Grasshopper.Kernel.Parameters;

using Grasshopper.Kernel.Special;


namespace Selreto.Component.Data
{
    public class Component_CleanParallel : GH_Component, IGH_VariableParameterComponent
    {
        public Component_CleanParallel() : base("Clean Parallel (R6)", "Clean (R6)", "Clean the primary data tree and clean all respective secondary trees in parallel", "Selreto (R6)", "07 Data")
        {
        }

        public override Guid ComponentGuid
        {
            get
            {
                return new Guid("{67ae3b21-6c45-4da1-8c7e-5fd594f246ab}");
            }
        }

        #region Right-Click Menu Items
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);

            GH_DocumentObject.Menu_AppendSeparator(menu);
            // The checked state is read from the stored value rather than the field, so the menu
            // is right even before the first solve.
            GH_DocumentObject.Menu_AppendItem(menu, "Remove Empty Branches", Remove_Clicked, true, GetValue("removeEmpty", false)).ToolTipText = "When checked, all empty branches will be removed";
        }

        /// <summary>
        /// The undo event is recorded before the flip, so undo restores the previous mode, and
        /// ExpireSolution(true) re-solves with the new setting.
        /// </summary>
        void Remove_Clicked(object sender, EventArgs e)
        {
            RecordUndoEvent("remove mode");
            SetValue("removeEmpty", !GetValue("removeEmpty", false));
            ExpireSolution(true);
        }
        #endregion

        /// <summary>
        /// A copy of the stored "removeEmpty" value taken once per solve in BeforeSolveInstance, so
        /// every secondary tree in one solve uses the same mode.
        /// </summary>
        bool removeEmpty;
        protected override void BeforeSolveInstance()
        {
            // Set Label
            SetLabel();

            // Set remove boolean state
            removeEmpty = GetValue("removeEmpty", false);

            // Set Output Param name
            SetOutPutName();

        }

        /// <summary>
        /// For each input, the first connected source whose TypeName is "EF_Data" lends its
        /// nickname to the output at the same index. This indexing relies on
        /// VariableParameterMaintenance keeping the output count equal to the input count.
        /// </summary>
        private void SetOutPutName()
        {
            for (int i = 0; i < Params.Input.Count; i++)
            {
                foreach (IGH_Param sourceParam in Params.Input[i].Sources)
                {
                    if (sourceParam.TypeName == "EF_Data")
                    {
                        Params.Output[i].Name = sourceParam.NickName;
                        break;
                    }
                }
            }
        }

        private void SetLabel()
        {
            Message = GetValue("removeEmpty", false) ? "Remove Empty" : "Retain Empty";
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Primary Data", "P", "Primary data tree to clean", GH_ParamAccess.tree);
            pManager.AddGenericParameter("Secondary Data", "1", "Optional list of branches to clean synchronously", GH_ParamAccess.tree);
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Primary Data", "P", "Cleaned primary data stream", GH_ParamAccess.tree);
            pManager.AddGenericParameter("Secondary Data", "1", "Synchronous data in 1", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            //Turn TreeAccessOn Each Param For Proper Control///////////////////////////////////////
            GH_Structure<IGH_Goo> iTree1 = new GH_Structure<IGH_Goo>();
            GH_Structure<IGH_Goo> oTree1 = new GH_Structure<IGH_Goo>();

            // Without primary data nothing is cleaned and no output is set.
            if (!DA.GetDataTree(0, out iTree1)) { return; }

            // If input trees are empty, exit component
            if (iTree1.Branches.Count == 0) { return; }

            // Removal never goes below two inputs, so this loop always visits at least one
            // secondary input.
            int lastParam = Params.Input.Count - 1;
            for (int i = 1; i <= lastParam; i++)
            {
                //Grab each Input
                GH_Structure<IGH_Goo> iTree2 = new GH_Structure<IGH_Goo>();
                GH_Structure<IGH_Goo> oTree2 = new GH_Structure<IGH_Goo>();

                // The result is ignored because secondary inputs are optional. An unconnected one
                // yields an empty tree, which passes the path check below.
                DA.GetDataTree(i, out iTree2);

                // A non-empty secondary tree must match the primary's path count or have exactly
                // one path. For example, a primary with 3 paths accepts a secondary with 3 or 1
                // paths, but a secondary with 2 paths raises the warning and leaves all outputs
                // unset.
                if (iTree2.PathCount != iTree1.PathCount && !iTree2.IsEmpty)
                {
                    // Check if number of all paths in iTree2 equals 1
                    if (!iTree2.PathCount.Equals(1))
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input trees must have equal number of paths");
                        return;
                    }
                }

                // //Non-GUI Variables
                String errStatus = string.Empty;

                // ///// Input Zone    
                // //Run the Function
                errStatus = FrontUTFunctions.cleanParallel(iTree1, iTree2, ref oTree1, ref oTree2, removeEmpty);

                // Any non-empty status is reported as a length mismatch. Returning here also skips
                // the primary output, while earlier secondary outputs are already set.
                if (errStatus != string.Empty)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Lists within branches must have equal lengths");
                    return;
                }

                // // Output Zone
                DA.SetDataTree(i, oTree2);

            }
            DA.SetDataTree(0, oTree1);
        }

        #region VariableParams
        /// <summary>
        /// Inputs can be inserted anywhere except before the primary at index 0, and only while
        /// fewer than 10 inputs exist. Outputs are never added directly.
        /// </summary>
        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            return side != GH_ParameterSide.Output && index != 0 && Params.Input.Count < 10;
        }

        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            // This keeps the primary and at least one secondary input. Output-side removal is
            // refused.
            return side != GH_ParameterSide.Output && Params.Input.Count > 2 && index != 0;
        }

        /// <summary>
        /// An output is registered at the same index as the new input so the two lists stay
        /// aligned. The returned input gets an empty nickname so that VariableParameterMaintenance
        /// invents one.
        /// </summary>
        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            Param_GenericObject param = new Param_GenericObject();

            Params.RegisterOutputParam(param, index);

            return new Param_GenericObject { NickName = string.Empty };
        }

        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            // Removing an input also drops the output at the same index, which keeps the pairs
            // aligned.
            Params.UnregisterOutputParameter(Params.Output[index]);

            return true;
        }

        public void VariableParameterMaintenance()
        {
            int lastIndex = Params.Input.Count - 1;

            // Input parameter settings
            for (int index = 1; index <= lastIndex; index++)
            {
                var param = Params.Input[index];

                // invent unique nickname if not yet set
                if (param.NickName == string.Empty)
                {
                    // This picks characters from "123456789" that no current input uses, so a new
                    // secondary might become "3".
                    param.NickName = GH_ComponentParamServer.InventUniqueNickname("123456789", Params.Input);
                }

                param.Name = string.Format("Secondary Data {0}", param.NickName);
                param.Description = "Optional list of branches to clean synchronously";
                param.Access = GH_ParamAccess.tree;
                param.Optional = true;
            }

            // Output Param Settings
            if (Params.Output.Count != Params.Input.Count)
            {
                RepairParameterMatching();
            }
            int startOutputParam = 1;
            // The loop starts at 1, so the primary output keeps its registered name and nickname.
            for (int i = startOutputParam; i <= Params.Input.Count - 1; i++)
            {

                Params.Output[i].Name = Params.Input[i].Name;
                Params.Output[i].NickName = Params.Input[i].NickName;
                Params.Output[i].Description = string.Format("Synchronous data in {0}", Params.Output[i].NickName);
                Params.Output[i].Access = GH_ParamAccess.tree;
            }

            UpdateNickname();
        }

        /// <summary>
        /// The component nickname grows with the input count: 2 inputs give "Clean", 3 give "Clean
        /// Par", and 4 to 10 give "Clean Parallel".
        /// </summary>
        private void UpdateNickname()
        {
            int inputCount = this.Params.Input.Count;
            if (inputCount <= 2)
            {
                NickName = "Clean";
                return;
            }
            if (inputCount == 3)
            {
                NickName = "Clean Par";
                return;
            }
            if (inputCount > 3)
            {
                NickName = "Clean Parallel";
                return;
            }
        }

        /// <summary>
        /// Outputs are appended or removed from the end until the counts match, then maintenance
        /// runs again. The second call finds equal counts, so the mutual call does not repeat.
        /// </summary>
        private void RepairParameterMatching()
        {
            if (Params.Output.Count == Params.Input.Count) return;

            while (Params.Output.Count != Params.Input.Count)
            {
                if (Params.Output.Count < Params.Input.Count)
                {
                    Params.RegisterOutputParam(new Param_GenericObject());
                }
                else
                {
                    Params.UnregisterOutputParameter(Params.Output[Params.Output.Count - 1]);
                }
            }

            VariableParameterMaintenance();
        }
        #endregion

        protected override Bitmap Icon
        {
            get
            {
                return Properties.Resources.Selreto_CleanParallel;
            }
        }
    }
}
