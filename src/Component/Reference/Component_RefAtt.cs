/*
 * Grasshopper component that outputs references to Rhino objects carrying a given attribute
 * user-string key, filtered against a tree of values. SolveInstance reads the trimmed key and
 * queries the active document for objects that have that key. It hands those objects and the value
 * tree to EF_FilterFunctions.filterGeo, which sorts them into a tree rooted at a path derived from
 * the current iteration. ConvertTree then swaps each object for geometry goo built from its Id,
 * keeping the paths. A stored 'ignoreCase' flag, toggled from the context menu, sets case
 * sensitivity for both the query and the filtering.
 */
using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;

using System.Collections.Generic;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

using System;

using Grasshopper;
using Selreto.Component;

using System.Windows.Forms;
using GUI = Grasshopper.GUI;


namespace Selreto.Component.Reference
{
    public class Component_RefAtt : EF_RefButtonComponent
    {
        public Component_RefAtt()
            : base("Reference by User Atributes (R6)", "RefUA (R6)", "Reference objects from Rhino based on Key-Value attributes","Selreto (R6)", "01 Reference")
        {
        }

        #region contextMenu
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            Menu_AppendSeparator(menu);

            // The check mark mirrors the stored flag, and its default of true means a fresh
            // component ignores case.
            Menu_AppendItem(menu, "Ignore Case", Case_Clicked, true, GetValue("ignoreCase", true));
        }
        
        /// <summary>
        /// Flips the stored flag and expires the solution so the output is recomputed. The undo
        /// record is taken first so the toggle can be undone.
        /// </summary>
        private void Case_Clicked(object sender, EventArgs e)
        {
            RecordUndoEvent("case mode");
            SetValue("ignoreCase", !GetValue("ignoreCase", true));
            ExpireSolution(true);
        }
        #endregion

        #region registration
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Key", "K", "Key to match with referenced objects", GH_ParamAccess.item);
            // Tree access keeps the values' branch structure, and the whole tree is passed to the
            // filter rather than being matched item by item.
            pManager.AddTextParameter("Val", "V", "Value to match with referenced objects", GH_ParamAccess.tree);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            AddParameter<Param_ExtendedGeometry>(pManager, "Geometry", "G", "Referenced object", GH_ParamAccess.list);
        }
        #endregion

        #region solveinstance
        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="da">The da object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Inverted because the stored flag means ignore case, while the Rhino query and the
            // filter take a case-sensitive flag.
            bool caseSensitive = !GetValue("ignoreCase", true);

            RhinoDoc myDoc = RhinoDoc.ActiveDoc;
            string myKeyString = string.Empty;
            if (DA.GetData(0, ref myKeyString)) { }
            else return;

            // Surrounding whitespace is dropped, so a key typed as ' Floor ' looks up 'Floor'.
            myKeyString = myKeyString.Trim();

            GH_Structure<GH_String> valueTree = new GH_Structure<GH_String>();
            valueTree.Append(new GH_String("*"));
            if (DA.GetDataTree(1, out valueTree))
            { }
            else { return; }


            List<GH_String> myTreeValueList = valueTree.FlattenData();
            if (myTreeValueList.Count.Equals(1))
            {
                if (myTreeValueList[0].ToString().Trim().Equals("*")) { }
            }

            RhinoObject[] candidates;
            // With '*' as the value, this asks for objects that have the key under any value. The
            // two flags search attribute user strings, not geometry user strings, within the base
            // FilterSettings. Value matching happens afterwards in filterGeo.
            candidates = myDoc.Objects.FindByUserString(myKeyString, "*", caseSensitive, false, true, FilterSettings);

            // When there are no candidates, nothing is written for this iteration.
            if (candidates.Length.Equals(0)) return;
            List<RhinoObject> objList = new List<RhinoObject>(candidates);

            int iteration = DA.Iteration;

            // Root path for this iteration's results, derived from the component and the iteration
            // number.
            GH_Path lookupPath = FrontUTFunctions.getBranchPathByIteration(this, iteration);

            List<List<GH_Path>> userSourcePathList = new List<List<GH_Path>>();
            //Definition of Users and Systems, system==filter
            DataTree<RhinoObject> objTree = EF_FilterFunctions.filterGeo<RhinoObject>(
                goos:objList,
                key:myKeyString,
                valTree:valueTree,
                rootPath: lookupPath,
                getValue: (g,k) => g.Attributes.GetUserString(k),
                pathLists: out userSourcePathList,
                caseSensitive: caseSensitive
            );

            DataTree<IGH_GeometricGoo> idTree = ConvertTree(objTree);

            DA.SetDataTree(0, idTree);



        }

        /// <summary>
        /// Rebuilds the tree branch by branch with the same paths, replacing each Rhino object with
        /// the goo that EF_GH_Convert.IDToGoo makes from its Id. An empty input gives an empty
        /// tree.
        /// </summary>
        private DataTree<IGH_GeometricGoo> ConvertTree(DataTree<RhinoObject> objTree)
        {
            DataTree<IGH_GeometricGoo> idTree = new DataTree<IGH_GeometricGoo>();
            foreach (GH_Path path in objTree.Paths)
            {
                idTree.AddRange(objTree.Branch(path).ConvertAll(g => EF_GH_Convert.IDToGoo(g.Id)), path);
            }
            return idTree;
        }



        #endregion

        #region Additional component functions, properties etc..


        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.RefUT;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{c88c209d-a303-4e5d-b897-1b7b870b61f0}"); }
        }
        #endregion


    }

}
