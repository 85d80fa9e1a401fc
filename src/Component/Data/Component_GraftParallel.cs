/*
 * Grafts a primary data tree so each item gets its own branch, and for every secondary input
 * builds an output tree with the same grafted paths, filling each path with the secondary data
 * matched to that item's source branch. The clean-tree option lives in the component's value
 * table: the menu toggles it, BeforeSolveInstance copies it into a field and refreshes the label,
 * and SolveInstance reads that field. Inputs and outputs are paired by index; the
 * variable-parameter methods add or remove an output with each input, and maintenance copies input
 * names onto outputs.
 */
using Selreto.Properties;
using Grasshopper.Documentation;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Selreto.Component.Data
{
    public class Component_GraftParallel : GH_Component, IGH_VariableParameterComponent
    {
        public Component_GraftParallel()
          : base("Graft Parallel (R6)", "GraftP (R6)", "Graft the primary data tree and output all respective secondary objects per item", "Selreto (R6)", "07 Data")
        { }

        #region Fields
        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid { get { return new Guid("{3b91bbeb-e5a0-4872-b12f-c60ad6c1497a}"); } }
        /// <summary>
        /// Snapshot of the stored clean-tree value, taken in BeforeSolveInstance so one whole
        /// solution uses a single setting.
        /// </summary>
        private bool boolCleanTree;

        #endregion

        #region Menu item custom event handlers
        public override void AppendAdditionalMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            Menu_AppendSeparator(menu);
            // The checked state mirrors the stored value, which defaults to off when it has never
            // been set.
            Menu_AppendItem(menu, "Clean Tree", new EventHandler(Clean_Clicked), true, GetValue("cleanTree", false));
        }

        private void Clean_Clicked(Object sender, EventArgs e)
        {
            // Undo is recorded before the value changes so that undoing restores the previous
            // mode.
            RecordUndoEvent("clean mode");
            SetValue("cleanTree", !GetValue("cleanTree", false));
            // Recomputes so the outputs and the Clean/No Clean label follow the new mode.
            ExpireSolution(true);
        }
        #endregion

        #region IO

        #region Before Solve Instance

        protected override void BeforeSolveInstance()
        {
            SetLabel();
            boolCleanTree = GetValue("cleanTree", false);
            SetOutPutName();

        }
        /// <summary>
        /// For each input, renames the output at the same index after the nickname of the first
        /// connected source whose type name is EF_Data; inputs without such a source leave their
        /// output name as it was.
        /// </summary>
        private void SetOutPutName()
        {
            //Search for any source data names from first input
            for (int s = 0; s < Params.Input.Count; s++)
            {
                //Find the source
                foreach (IGH_Param sInput in Params.Input[s].Sources)
                {
                    if (sInput.TypeName == "EF_Data")
                    {
                        Params.Output[s].Name = sInput.NickName;
                        break;
                    }
                }
            }
        }
        private void SetLabel()
        {
            Message = GetValue("cleanTree", false) ? "Clean" : "No Clean";
        }


        #endregion

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Primary Data", "P", "Primary data tree to graft", GH_ParamAccess.tree);
            pManager.AddGenericParameter("Secondary Data", "1", "Optional list of branches to graft synchronously", GH_ParamAccess.tree);
            // Only the first secondary input is registered here; further ones come from the
            // variable-parameter interface.
            pManager[1].Optional = true;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Primary Data", "P", "Grafted primary data stream", GH_ParamAccess.tree);
            // One output per input, paired with the input of the same index.
            pManager.AddGenericParameter("Secondary Data", "1", "Synchronous data in 1", GH_ParamAccess.tree);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Structure<IGH_Goo> tree = new GH_Structure<IGH_Goo>();  // Primary tree. 
            GH_Structure<IGH_Goo> graftedTree = new GH_Structure<IGH_Goo>();     // Grafted primary tree.

            /// Get primary tree
            if (!DA.GetDataTree(0, out tree))
                return;
            // An empty primary tree sets no outputs at all.
            if (tree.Branches.Count == 0)
                return;

            /// Start synchronous grafting
            for (int i = 1; i <= Params.Input.Count - 1; i++)
            {
                // sTree collects the result for secondary input i; its paths mirror the grafted
                // primary tree.
                GH_Structure<IGH_Goo> sTree = new GH_Structure<IGH_Goo>();
                GH_Structure<IGH_Goo> iTree = new GH_Structure<IGH_Goo>();

                DA.GetDataTree(i, out iTree);

                // A secondary tree must be empty, have one path, or have as many paths as the
                // primary tree; otherwise a warning is raised and the solve stops, leaving this
                // output, later ones and the primary output unset.
                if (iTree.PathCount != tree.PathCount && !iTree.IsEmpty)
                {
                    if (!iTree.PathCount.Equals(1))
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input trees must have equal number of paths");
                        return;
                    }

                }

                /// Graft synchronous tree from item level
                for (int j = 0; j <= tree.Branches.Count - 1; j++)
                {
                    // Item k of primary branch j gets path j with k appended; e.g. branch {0}
                    // holding three items gives {0;0}, {0;1} and {0;2}.
                    GH_Path path = tree.Paths[j];
                    List<IGH_Goo> list = new List<IGH_Goo>();
                    List<IGH_Goo> itemList = tree.Branches[j];
                    if (itemList.Count > 0)
                    {
                        // The list is chosen in order: a secondary tree holding exactly one item
                        // supplies that item; a single path supplies its whole branch; otherwise
                        // branch j, matching the primary branch. E.g. primary branches of 3 and 2
                        // items with a two-branch secondary tree give three paths holding
                        // secondary branch 0 and two holding branch 1.
                        for (int k = 0; k <= itemList.Count - 1; k++)
                        {
                            path = tree.Paths[j];
                            path = path.AppendElement(k);
                            list = new List<IGH_Goo>();
                            IGH_Goo itemData = tree.Branches[j][k];

                            // In clean mode a null primary item still gets its path, but with an
                            // empty list, so secondary paths keep their positions.
                            if (!boolCleanTree || itemData != null)
                            {
                                /// Assignment rule
                                if (iTree.DataCount.Equals(1))
                                    list = iTree.FlattenData();
                                else if (iTree.PathCount == 1)
                                    list = iTree.Branches[0];
                                else if (!iTree.IsEmpty)
                                    list = iTree.Branches[j];
                            }

                            sTree.AppendRange(list, path);
                        }
                    }
                    else
                    {
                        // An empty primary branch still gets one path ending in 0 with an empty
                        // list, so the secondary output keeps a branch for it.
                        path = path.AppendElement(0);
                        sTree.AppendRange(list, path);
                    }


                }
                DA.SetDataTree(i, sTree);

            }


            // Grafting works on a duplicate rather than on the input tree itself.
            graftedTree = tree.ShallowDuplicate();
            graftedTree.Graft(GH_GraftMode.GraftAll);

            GH_Structure<IGH_Goo> cleanTree = new GH_Structure<IGH_Goo>();
            if (boolCleanTree)
            {
                // Clean mode removes null and invalid items from the grafted primary tree; the
                // secondary outputs were already built from item positions, not from this result.
                cleanTree = CleanTree(graftedTree);
            }
            else
            {
                cleanTree = graftedTree;
            }
            DA.SetDataTree(0, cleanTree);
        }
        #endregion

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // Restores the label from the stored value on load, since BeforeSolveInstance has not
            // run yet.
            bool baseRead = base.Read(reader);
            Message = GetValue("cleanTree", false) ? "Clean" : "No Clean";
            return baseRead;
        }
        /// <summary>
        /// Walks each branch from its end so RemoveAt never shifts indices still to be visited,
        /// dropping null items and items whose IsValid is false, then appends what remains under
        /// the same path. The removals act on the branch lists of the tree passed in.
        /// </summary>
        private GH_Structure<IGH_Goo> CleanTree(GH_Structure<IGH_Goo> myTree)
        {
            GH_Structure<IGH_Goo> cleanTree = new GH_Structure<IGH_Goo>();

            for (int i = 0; i <= myTree.Branches.Count - 1; i++)
            {
                List<IGH_Goo> branch = myTree.Branches[i];
                GH_Path path = myTree.Paths[i];
                for (int j = branch.Count - 1; j >= 0; j--)
                {
                    if (branch[j] == null)
                    {
                        branch.RemoveAt(j);
                    }
                    else if (!branch[j].IsValid)
                    {
                        branch.RemoveAt(j);
                    }
                }
                cleanTree.AppendRange(branch, path);
            }

            return cleanTree;

        }
        #region IGH_VariableParameterComponent interface

        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            // Inputs can be added anywhere after the primary input, up to ten inputs; outputs are
            // never edited directly.
            return side != GH_ParameterSide.Output && index != 0 && Params.Input.Count < 10;
        }

        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            // The primary input and at least one secondary input always remain.
            return side != GH_ParameterSide.Output && Params.Input.Count > 2 && index != 0;
        }

        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            // Adding an input also registers a generic output at the same index so the pairs stay
            // aligned; the empty nickname lets VariableParameterMaintenance invent one.
            Params.RegisterOutputParam(new Param_GenericObject(), index);
            Param_GenericObject currenttParam = new Param_GenericObject();
            currenttParam.NickName = string.Empty;
            return currenttParam;
        }

        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            // Removes the output paired with the input being destroyed.
            Params.UnregisterOutputParameter(this.Params.Output[index]);
            return true;
        }

        public void VariableParameterMaintenance()
        {
            // Gives each secondary input without a nickname a unique one drawn from the characters
            // 1 to 9, then resets its name, description, tree access and optional flag.
            int limit1 = Params.Input.Count - 1;
            //then loop through
            for (int i = 1; i <= limit1; i++)
            {
                //reference the current param to change
                IGH_Param currentInput = this.Params.Input[i];

                //if the name is "Void/empty"
                if (string.IsNullOrEmpty(currentInput.NickName))
                {
                    //change the nickname of current param
                    currentInput.NickName = GH_ComponentParamServer.InventUniqueNickname("123456789", Params.Input);
                }
                currentInput.Name = string.Format("Secondary Data {0}", currentInput.NickName);
                currentInput.Description = "Optional list of branches to graft synchronously";
                currentInput.Access = GH_ParamAccess.tree;
                currentInput.Optional = true;
            }



            /// Compare input count with output count
            if (Params.Output.Count != Params.Input.Count)
            {
                // RepairParameterMatching calls back into this method once counts are aligned;
                // that nested call skips repair because the counts then match.
                RepairParameterMatching();

            }

            int limit2 = Params.Input.Count - 1;
            //then loop through
            for (int i = 1; i <= limit2; i++)
            {
                // Outputs take the input's name and nickname, so output 1 pairs visibly with
                // secondary input 1.
                Params.Output[i].Name = Params.Input[i].Name;
                Params.Output[i].NickName = Params.Input[i].NickName;
                Params.Output[i].Description = string.Format("Synchronous data in {0}", Params.Output[i].NickName);
                Params.Output[i].Access = GH_ParamAccess.tree;
            }
            UpdateNickname();
            return;
        }

        private void UpdateNickname()
        {
            int inputCount = Params.Input.Count;
            // Two or fewer inputs give Graft, three give Graft Par, and more give Graft Parallel.
            if (inputCount <= 2)
            {
                NickName = "Graft";
            }
            else if (inputCount == 3)
            {
                NickName = "Graft Par";
            }
            else if (inputCount > 3)
            {
                NickName = "Graft Parallel";
            }

        }

        private void RepairParameterMatching()
        {
            if (Params.Output.Count == Params.Input.Count) return;
            // Outputs are added at the end or the last one removed, one at a time, until the
            // counts match.
            do
            {
                if (Params.Output.Count < Params.Input.Count)
                    Params.RegisterOutputParam(new Param_GenericObject());
                else
                    Params.UnregisterOutputParameter(Params.Output[Params.Output.Count - 1]);
            } while (Params.Output.Count != Params.Input.Count);
            VariableParameterMaintenance();
        }

        #endregion

        #region Icon
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resources.Component_GraftParallel;
            }
        }
        #endregion
    }
}
