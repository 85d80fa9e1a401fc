/*
 * Returns Rhino objects tagged with a bake name stored in a user string, optionally narrowed by a
 * user-string key and a tree of values. When a source is wired into an input, the value list
 * attached there is refilled: bake names for input 0, keys for input 1 and values for input 2.
 * BeforeSolveInstance also refreshes the label, the output name and the key and value lists before
 * each solve. SolveInstance takes one of three paths: it rebuilds a stored tree when Maintain tree
 * structure is on and key and value are "*", returns a flat list when only key and value are "*",
 * and otherwise returns a tree filtered by key and values. The "ignoreCase" and
 * "maintainStructure" settings are toggled from the context menu and read again on each solve.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;

using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Special;

namespace Selreto.Component.Reference
{
    public class Component_RefBake : EF_RefButtonComponent
    {
        /// <summary>
        /// Holds the bake name read from the first input; it is overwritten on each SolveInstance
        /// call and passed to geometryCache as an argument.
        /// </summary>
        string nickName;
        public Component_RefBake()
          : base("Reference by BakeName (R6)", "RefBake (R6)",
              "Reference objects based on Bake Name and User Attributes",
              "Selreto (R6)", "01 Reference")
        {
            // A new component starts with Maintain tree structure off until the menu toggles it.
            SetValue("maintainStructure", false);

            // Unsubscribing before subscribing keeps the handler attached at most once;
            // RemovedFromDocument detaches it again.
            this.Params.ParameterSourcesChanged -= AnyParamChanged;
            this.Params.ParameterSourcesChanged += AnyParamChanged;
        }

        /// <summary>
        /// Reacts only to wire changes on input parameters: input 0 refreshes the bake-name list,
        /// input 1 the key list and input 2 the value list, while any other index does nothing.
        /// </summary>
        private void AnyParamChanged(Object sender, GH_ParamServerEventArgs e)
        {
            if (e.ParameterSide != GH_ParameterSide.Input) { return; }
            if (e.OriginalArguments.Type != GH_ObjectEventType.Sources) { return; }

            // Input Nickname
            if (e.ParameterIndex == 0)
            {
                UpdateBakeList();
                return;
            }

            // Input TypeList
            if (e.ParameterIndex == 1)
            {
                FillKeyListParam(0, 1, FilterSettings);
                return;
            }

            // Input ValueList
            if (e.ParameterIndex == 2)
            {
                FillValListParam(0, 1, 2, FilterSettings);
                return;
            }
            
        }

        //Component Right-Click
        public override void RemovedFromDocument(GH_Document document)
        {
            // Detaching here stops source-change events from reaching a component that has left
            // the document.
            this.Params.ParameterSourcesChanged -= AnyParamChanged;
            base.RemovedFromDocument(document);
            
        }

        // Additional Menu
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            GH_DocumentObject.Menu_AppendSeparator(menu);

            //Case
            GH_DocumentObject.Menu_AppendItem(menu, "Ignore Case", Case_Clicked, true, GetValue("ignoreCase", true));

            GH_DocumentObject.Menu_AppendSeparator(menu);
            // The tooltip is set on the menu item that Menu_AppendItem returns.
            GH_DocumentObject.Menu_AppendItem(menu, "Maintain tree structure", onMaintainStructure, true,
                GetValue("maintainStructure", false)).ToolTipText = "When checked, the original data tree is preserved. Only works when key and val are not specified.";
        }

        // What happens when clicking the context menu.
        void onMaintainStructure(object sender, EventArgs e)
        {
            // First record undo event.
            RecordUndoEvent("Maintain Structure Mode");

            // Now modify the value.
            SetValue("maintainStructure", !GetValue("maintainStructure", false));
            // The message is updated straight after the toggle so the canvas shows the new state
            // before the re-solve.
            SetLabel();

            // Last, update the solution.
            this.ExpireSolution(true);
        }

        /// <summary>
        /// Shows "Maintain Structure" under the component while the option is on, and an empty
        /// message otherwise.
        /// </summary>
        void SetLabel()
        {
            this.Message = GetValue("maintainStructure", false)
                ? "Maintain Structure"
                : "";
        }

        /// <summary>
        /// Runs before the solve's iterations in this order: label, output name, then the key list
        /// and the value list.
        /// </summary>
        protected override void BeforeSolveInstance()
        {
            SetLabel();
            SetOutPutName();
            ProcessKeyList();
            ProcessValList();
        }

        /// <summary>
        /// Names the output after the bake name only when input 0 holds exactly one item; for
        /// example, a single item "Walls" names the output "Walls", and zero or several items give
        /// "Geometry".
        /// </summary>
        private void SetOutPutName()
        {
            GH_Structure<GH_String> sList = Params.Input[0].VolatileData as GH_Structure<GH_String>;
            if (sList.DataCount == 1)
            {
                Params.Output[0].Name = sList.FlattenData()[0].Value;
            }
            else
            {
                Params.Output[0].Name = "Geometry";
            }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The bake name has no default, the key defaults to "*" with item access, and the
            // value defaults to "*" but is read as a whole tree so every value reaches the filter
            // at once.
            pManager.AddTextParameter("BakeName", "[]N", "Name with which the objects were baked. Connect ValueList for possible bake names.", GH_ParamAccess.item);
            pManager.AddTextParameter("Key", "[]K", "Key to match with referenced objects. Connect ValueList for possible keys.", GH_ParamAccess.item, "*");
            pManager.AddTextParameter("Val", "[]V", "Value to match with referenced objects. Connect ValueList for possible values.", GH_ParamAccess.tree, "*");   
        }

        void Case_Clicked(object sender, EventArgs e)
        {
            // First record undo event.
            RecordUndoEvent("case mode");

            // Now modify the value.
            SetValue("ignoreCase", !GetValue("ignoreCase", true));

            // Last, update the solution.
            ExpireSolution(true);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            this.AddParameter<Param_ExtendedGeometry>(pManager, "Geometry", "G", "Referenced object", GH_ParamAccess.list);
        }

        /// <summary>
        /// Fills a value list wired into the bake-name input with the bake names found in the
        /// document. For each object passing FilterSettings, the first user-string key containing
        /// "Cache(" or "BakeName(" supplies its bracketed text. The SortedSet drops duplicate names
        /// and keeps them in order before they become list items.
        /// </summary>
        protected void UpdateBakeList()
        {
            // Nothing is filled unless input 0 has a source and ContainsVolatileValList(0) accepts
            // it.
            if (Params.Input[0].SourceCount == 0) { return; }
            if (!ContainsVolatileValList(0)) { return; }

            List<GH_ValueListItem> itemList = new List<GH_ValueListItem>();

            SortedSet<string> usSet = new SortedSet<string>();
            RhinoObject[] objs = Rhino.RhinoDoc.ActiveDoc.Objects.FindByFilter(FilterSettings); ;
            foreach (var g in objs)
            {
                // Get UserStrings Keys
                foreach (string s in new List<string>(g.Attributes.GetUserStrings().AllKeys))
                {
                    if (s.Contains("Cache(") || s.Contains("BakeName("))
                    {
                        // Splitting on both brackets gives the text before, inside and after them,
                        // so index 1 is the name; for example, "BakeName(Walls)" yields "Walls".
                        string us = s.Split('(', ')')[1];
                        usSet.Add(us);

                        // Only the first matching key of each object contributes a name.
                        break;
                    }
                }
            }

            foreach (string us in usSet)
            {
                // The expression is wrapped in quotes so the value list emits the name as text.
                string usValue = "\"" + us + "\"";
                GH_ValueListItem item = new GH_ValueListItem(us, usValue);
                itemList.Add(item);
            }
            var sortList = itemList.OrderBy(x => x.Name).ToList();
            // itemList already follows the sorted order of usSet.
            UpdateValList(0, itemList);
        }

        /// <summary>
        /// Refreshes the key list only when the bake-name input holds data, has a source, and that
        /// source is a value list in the Computed phase.
        /// </summary>
        protected void ProcessKeyList()
        {
            Param_String param = Params.Input[0] as Param_String;
            if (param.VolatileDataCount.Equals(0)) { return; }
            if (param.SourceCount.Equals(0)) { return; }

            IGH_Param sourceParam = param.Sources[0];
            if (!(sourceParam is GH_ValueList)) { return; }
            var valueList = sourceParam as GH_ValueList;

            if (valueList.Phase == GH_SolutionPhase.Computed)
            {
                FillKeyListParam(0, 1, FilterSettings);
            }
        }

        /// <summary>
        /// Same checks as ProcessKeyList, but on the key input, after which the value list is
        /// refilled.
        /// </summary>
        protected void ProcessValList()
        {
            Param_String param = Params.Input[1] as Param_String;
            if (param.VolatileDataCount.Equals(0)) { return; }
            if (param.SourceCount.Equals(0)) { return; }

            IGH_Param sourceParam = param.Sources[0];
            if (!(sourceParam is GH_ValueList)) { return; }
            var valueList = sourceParam as GH_ValueList;

            if (valueList.Phase == GH_SolutionPhase.Computed)
            {
                FillValListParam(0, 1, 2, FilterSettings);
            }
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The menu stores "ignore case", so the search flag is its negation; with the default
            // of true, searches ignore case.
            bool isCaseSensitive = ! GetValue("ignoreCase", true);
            var doc = Rhino.RhinoDoc.ActiveDoc;

            //get BACKUP reference name
            if (! DA.GetData(0, ref nickName))
            {
                // With no bake name supplied, "*" is used so that any bake name matches.
                nickName = "*";
            }
            nickName = nickName.Trim();

            string key = "*";
            DA.GetData(1, ref key);
            key = key.Trim();

            GH_Structure<GH_String> valTree = new GH_Structure<GH_String>();
            // Without a readable value tree the solve ends with no output.
            if (! DA.GetDataTree(2, out valTree)) { return; }

            // val stays empty unless the value tree holds exactly one item equal to "*" after
            // trimming; for example, values {"A","B"} leave it empty, which sends the solve to the
            // filtered path below.
            string val = String.Empty;
            var valList = valTree.FlattenData();
            if (valList.Count.Equals(1) && valList[0].ToString().Trim().Equals("*"))
            {
                val = "*";
            }

            DataTree<IGH_GeometricGoo> refGooTree = new DataTree<IGH_GeometricGoo>();
            // If key and val are both "*" and MaintainStructure,
            // just return the bake geometry without searching userattribute.
            if (GetValue("maintainStructure", true) && key.Equals("*") && val.Equals("*"))
            {
                // A bake name of "*" gives no output on the structure-keeping path.
                if (nickName.Equals("*")) { return; }
                if (nickName == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No cache name has been assigned");
                    return;
                }

                doc = Rhino.RhinoDoc.ActiveDoc;
                // The warning does not stop the search; geometryCache still receives the name with
                // its "*".
                if (nickName.Contains("*"))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "* in Bake Name only works when Maintain Tree Structure is unchecked.");
                }
                refGooTree = geometryCache(nickName, isCaseSensitive, FilterSettings);
                DA.SetDataTree(0, refGooTree);
                return;
            }

            List<IGH_GeometricGoo> refGooList = new List<IGH_GeometricGoo>();

            // Output Geometry List
            if (key.Equals("*") && val.Equals("*"))
            {
                RhinoObject[] refObjs = FrontUTFunctions.FindNickNameObj(nickName, isCaseSensitive, FilterSettings);
                foreach (var refObj in refObjs)
                {
                    refGooList.Add(EF_GH_Convert.IDToGoo(refObj.Id));
                }

                DA.SetDataList(0, refGooList);
                return;
            }

            RhinoObject[] objs;

            // A bake name of "*" takes objects that carry the key as a user string with any value;
            // otherwise it takes the objects found by bake name.
            if (nickName.Equals("*"))
            {
                objs = doc.Objects.FindByUserString(key, "*", isCaseSensitive, false, true, FilterSettings);
            }
            else
            {
                objs = FrontUTFunctions.FindNickNameObj(nickName, isCaseSensitive, FilterSettings);
            }

            // Output Geometry Tree
            if (objs.Length.Equals(0)) { return; }

            List<RhinoObject> refObjsList = new List<RhinoObject>();
            foreach (var obj in objs)
            {
                refObjsList.Add(obj);
            }

            // The branch path comes from the iteration so that each iteration writes its own
            // branches.
            int i = DA.Iteration;
            GH_Path branchPath = FrontUTFunctions.getBranchPathByIteration(this, i);

            List<List<GH_Path>> countList = new List<List<GH_Path>>();
            // filterGeo compares the value tree with each object's user string under key, which
            // the lambda reads, and returns the matches as a tree under branchPath.
            DataTree<RhinoObject> refObjsTree =
                EF_FilterFunctions.filterGeo(
                refObjsList,
                key,
                valTree,
                branchPath,
                (g, k) => g.Attributes.GetUserString(k),
                out countList,
                isCaseSensitive);

            refGooTree = ConvertTree(refObjsTree);
            DA.SetDataTree(0, refGooTree);
        }

        /// <summary>
        /// Converts each object to geometry goo by its id, keeping the same branch path for every
        /// item.
        /// </summary>
        private DataTree<IGH_GeometricGoo> ConvertTree(DataTree<RhinoObject> objTree)
        {
            DataTree<IGH_GeometricGoo> refGooTree = new DataTree<IGH_GeometricGoo>();
            foreach (GH_Path path in objTree.Paths)
            {
                refGooTree.AddRange(objTree.Branch(path).ConvertAll(g => EF_GH_Convert.IDToGoo(g.Id)), path);
            }
            return refGooTree;
        }

        /// <summary>
        /// This method is used when MaintainStructure is checked, and key and val are not specified.
        /// </summary>
        private DataTree<IGH_GeometricGoo> geometryCache(string nickName, bool caseSensitive, ObjectEnumeratorSettings settings)
        {
            // Rebuilds the stored tree. For each object, the value under "Cache(name)" is used, or
            // the value under "BakeName(name)" when the first is null or empty. That value is
            // parsed for a "{...}" path followed by a "(n)" index; for example, "{0;2}(3)" places
            // the object at index 3 of branch {0;2}.
            var doc = Rhino.RhinoDoc.ActiveDoc;
            string UTKeyC, UTKeyB;
            DataTree<IGH_GeometricGoo> gBake = new DataTree<IGH_GeometricGoo>();

            RhinoObject[] objs = FrontUTFunctions.FindNickNameObj(nickName, caseSensitive, settings);

            UTKeyC = String.Format("Cache({0})", nickName);
            UTKeyB = String.Format("BakeName({0})", nickName);

            //Bake geometry based on userstring
            if (objs != null)
            {
                for (int i = 0; i <= objs.Length - 1; i++)
                {
                    RhinoObject g = objs[i];
                    try
                    {
                        string utBranch = g.Attributes.GetUserString(UTKeyC);
                        if (utBranch == "" || utBranch == null)
                        {
                            utBranch = g.Attributes.GetUserString(UTKeyB);
                        }

                        if (utBranch != null && utBranch.Length > 0)
                        {
                            // Each search starts after the previous match, so the index brackets
                            // must come after the closing brace.
                            int ghBranchidstart = utBranch.IndexOf("{");
                            if (ghBranchidstart >= 0)
                            {
                                int ghBranchidend = utBranch.IndexOf("}", ghBranchidstart + 1);
                                if (ghBranchidend >= 0)
                                {
                                    int itemstart = utBranch.IndexOf("(", ghBranchidend + 1);
                                    if (itemstart >= 0)
                                    {
                                        int itemend = utBranch.IndexOf(")", itemstart + 1);
                                        if (itemend >= 0)
                                        {
                                            string ghbr = utBranch.Substring(ghBranchidstart, ghBranchidend - ghBranchidstart + 1);
                                            string utItem = utBranch.Substring(itemstart + 1, itemend-itemstart-1);
                                            var gHPath = new GH_Path();
                                            int itemInt = 0;
                                            if (gHPath.FromString(ghbr)
                                                && int.TryParse(utItem, out itemInt))
                                            {
                                                List<IGH_GeometricGoo> branch = gBake.EnsurePath(gHPath);
                                                // Pads the branch with nulls until the index exists;
                                                // for example, index 3 in an empty branch adds four
                                                // slots, and a later object with the same path and
                                                // index replaces the earlier one.
                                                while (branch.Count <= itemInt) { branch.Add(null); }
                                                branch[itemInt] = EF_GH_Convert.IDToGoo(g.Id);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                        // An object whose attributes or text throw an exception is skipped, and
                        // the loop moves on to the next object.
                        continue;
                    };
                }
            }

            return gBake;
        }

        // right-click solo
        protected override bool IsRelevantObject(ObjectAttributes att)
        {
            // Treats an object as relevant when its attributes hold a "BakeName(x)" user string
            // for any text x in input 0; keys of the "Cache(x)" form are not checked here.
            foreach (IGH_Goo goo in Params.Input[0].VolatileData.AllData(true))
            {
                string refname = "*";
                goo.CastTo<string>(out refname);
                string utKB = "BakeName(" + refname + ")";
                if (att.GetUserString(utKB) != null)
                {
                    return true;
                }
            }

            return false;
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.RefNick;
            }
        }

        public override Guid ComponentGuid
        {
            // This fixed GUID identifies the component type in saved Grasshopper files, so
            // changing it stops existing definitions from loading it.
            get { return new Guid("{3c9236f6-181d-4550-a225-2b33140d0d5c}"); }
        }
    }
}
