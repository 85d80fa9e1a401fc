/*
 * Builds a new tree by placing each data item at the path supplied for it. The data and path
 * inputs are both flattened and paired item by item in flattened order, so their item counts must
 * match. Optional "Ensure" paths are converted too, and all three lists go to
 * EF_FilterFunctions.CreateTree, whose result is the output. Before each solve, the output is
 * renamed after the first connected "EF_Data" source of the data input.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;
using Grasshopper;

using System.Linq;


namespace Selreto.Component.Data
{
    public class Component_CreateTree : GH_Component
    {
        public Component_CreateTree()
            : base("Create Tree (R6)", "Tree (R6)", "Create tree by specifying a branch path for each item", "Selreto (R6)", "07 Data")
        {
        }

        protected override void BeforeSolveInstance()
        {
            // Set Output Param name
            SetOutPutName();

        }

        /// <summary>
        /// Only the first "EF_Data" source counts. If there is none, the output keeps its current
        /// name.
        /// </summary>
        private void SetOutPutName()
        {

            foreach (IGH_Param sourceParam in Params.Input[0].Sources)
            {
                if (sourceParam.TypeName == "EF_Data")
                {
                    Params.Output[0].Name = sourceParam.NickName;
                    break;
                }
            }

        }

        /// <summary>
        /// Each wrapped path becomes a new GH_Path built from its Value, and list order is kept.
        /// </summary>
        public List<GH_Path> StrucPathToGHPath(List<GH_StructurePath> strucPathList)
        {
            List<GH_Path> ghPathList = new List<GH_Path>();
            foreach (GH_StructurePath thisStrucPath in strucPathList)
            {
                GH_Path thisGHPath = new GH_Path(thisStrucPath.Value);
                ghPathList.Add(thisGHPath);
            }
            return ghPathList;
        }
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Selreto.Properties.Resources.Selreto_CreateTree;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{2bf4104d-6edc-443e-981f-dcef44e7b53c}"); }
        }

        #region Input and output
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Data", "D", "Data to add to tree", GH_ParamAccess.tree);
            pManager.AddPathParameter("Path", "P", "Path for each data item", GH_ParamAccess.tree);
            pManager.AddPathParameter("Ensure", "E", "Paths that have to be created regardless of Data items", GH_ParamAccess.tree);
            pManager[2].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Data", "D", "Data in new tree structure", GH_ParamAccess.tree);
        }
        #endregion


        protected override void SolveInstance(IGH_DataAccess DA)
        {
            //Turn TreeAccessOn Each Param For Proper Control///////////////////////////////////////
            GH_Structure<IGH_Goo> dataTree = new GH_Structure<IGH_Goo>();
            GH_Structure<GH_StructurePath> pathTree = new GH_Structure<GH_StructurePath>();
            GH_Structure<GH_StructurePath> ensureTree = new GH_Structure<GH_StructurePath>();

            // Extract input data
            if (!DA.GetDataTree(0, out dataTree)) { return; }
            if (!DA.GetDataTree(1, out pathTree)) { return; }
            // Ensure is optional, so the result is ignored and an unconnected input gives an empty
            // list.
            DA.GetDataTree(2, out ensureTree);

            // Create Lists From Input Trees
            List<IGH_Goo> dataList = dataTree.FlattenData().ToList();
            List<GH_StructurePath> pathList = pathTree.FlattenData();
            List<GH_StructurePath> ensureList = ensureTree.FlattenData();

            List<GH_Path> thisPathList = new List<GH_Path>();
            List<GH_Path> thisEnsurePathList = new List<GH_Path>();

            // Check if data lists are equal
            if (dataTree.DataCount != pathTree.DataCount)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input trees must have equal number of items");
                return;
            }

            for (int i = 0; i <= dataList.Count - 1; i++)
            {
                GH_StructurePath thisPath = pathList[i];
                GH_Path thisGHPath = new GH_Path();
                // Null path items are kept as null entries, so the path list stays index-aligned
                // with dataList. What a null path means is left to EF_FilterFunctions.CreateTree.
                if (thisPath != null)
                {
                    thisGHPath = thisPath.Value;
                }
                else
                {
                    thisGHPath = null;
                };
                thisPathList.Add(thisGHPath);
            }

            thisEnsurePathList = StrucPathToGHPath(ensureList);

            DataTree<IGH_Goo> cleanDataTree = EF_FilterFunctions.CreateTree(dataList, thisPathList, thisEnsurePathList);

            DA.SetDataTree(0, cleanDataTree);
        }
    }
}
