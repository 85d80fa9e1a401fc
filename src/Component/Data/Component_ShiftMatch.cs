/*
 * Restructures a data tree to follow a guide tree in two stages. ShiftTree first adjusts path
 * depth: it collapses everything into the guide's path when the guide has a single path, and
 * otherwise culls path elements according to the depth difference. MatchTree then re-labels the
 * shifted branches with the guide's paths by index. A path-count mismatch in the second stage
 * produces an error and a null output.
 */
using System;
using System.Collections.Generic;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

using Rhino.Geometry;
using Rhino;

using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;


namespace Selreto.Component.Data
{
    public class Component_ShiftMatch : GH_Component
    {
        public Component_ShiftMatch() : base("ShiftMatch (R6)", "ShiftM (R6)", "Shift a data tree to match the structure with a guide tree", "Selreto (R6)", "07 Data")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Data", "D", "Data tree to shift", GH_ParamAccess.tree);
            pManager.AddGenericParameter("Guide", "G", "Guide tree to match", GH_ParamAccess.tree);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Data", "D", "Shifted data tree");
        }

        protected override void BeforeSolveInstance()
        {
            // Set Output Param name
            SetOutPutName();

        }

        private void SetOutPutName()
        {

            // The first connected "EF_Data" source of the data input names the single output.
            foreach (IGH_Param sourceParam in Params.Input[0].Sources)
            {
                if (sourceParam.TypeName == "EF_Data")
                {
                    Params.Output[0].Name = sourceParam.NickName;
                    break;
                }
            }

        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            //Turn TreeAccessOn Each Param For Proper Control///////////////////////////////////////
            GH_Structure<IGH_Goo> iTree1 = new GH_Structure<IGH_Goo>();
            if (!DA.GetDataTree(0, out iTree1)) { return; }

            GH_Structure<IGH_Goo> iTree2 = new GH_Structure<IGH_Goo>();
            if (!DA.GetDataTree(1, out iTree2)) { return; }

            GH_Structure<IGH_Goo> oTree1 = new GH_Structure<IGH_Goo>();
            // ShiftTree calls Simplify on iTree1 itself, while the guide is duplicated before it
            // is simplified.
            oTree1 = ShiftTree(iTree1, iTree2);

            GH_Structure<IGH_Goo> oTree2 = new GH_Structure<IGH_Goo>();
            oTree2 = MatchTree(oTree1, iTree2);
            // MatchTree has already added the same error, and the null tree is still written to
            // the output below.
            if (oTree2 == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Input trees must have equal number of paths");
            }
            //Write Out All Bits//////////////////////////////////////////////////////////////////////////////

            DA.SetDataTree(0, oTree2);
        }

        /// <summary>
        /// Branch i of tree1 is stored under path i of tree2, so pairing follows path order, not
        /// path values. For example, shifted paths {0},{1} with guide paths {5;0},{5;1} give the
        /// branches paths {5;0} and {5;1}.
        /// </summary>
        public GH_Structure<IGH_Goo> MatchTree(GH_Structure<IGH_Goo> tree1, GH_Structure<IGH_Goo> tree2)
        {
            GH_Structure<IGH_Goo> oTree = new GH_Structure<IGH_Goo>();

            if (tree1.PathCount != tree2.PathCount)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Input trees must have equal number of paths");
                return null;
            }

            // Loop through paths
            int minIndex = 0;
            for (int lastIndex = tree1.PathCount - 1, pathIndex = minIndex; pathIndex <= lastIndex; pathIndex++)
            {
                oTree.AppendRange(tree1.Branches[pathIndex], tree2.get_Path(pathIndex));
            }

            return oTree;
        }

        public GH_Structure<IGH_Goo> ShiftTree(GH_Structure<IGH_Goo> tree1, GH_Structure<IGH_Goo> tree2)
        {
            GH_Structure<IGH_Goo> oTree = new GH_Structure<IGH_Goo>();

            // Simplify trees
            tree1.Simplify(GH_SimplificationMode.CollapseAllOverlaps);
            // The guide is duplicated before simplifying, so its paths stay intact for MatchTree
            // and for the Flatten below.
            GH_Structure<IGH_Goo> tree2Dupe = new GH_Structure<IGH_Goo>(tree2, true);
            tree2Dupe.Simplify(GH_SimplificationMode.CollapseAllOverlaps);

            // Calculate shift
            int tree1Length = tree1.Paths[0].Indices.Length;
            int tree2Length = tree2Dupe.Paths[0].Indices.Length;
            int lenDiff = tree2Length - tree1Length;

            // This tests the unsimplified guide. With a single guide path, every branch is
            // flattened into that exact path and lenDiff is not used.
            if (tree2.PathCount == 1)
            {
                // Final shift into one branch
                oTree = tree1.ShallowDuplicate();
                oTree.Flatten(tree2.Paths[0]);

            }
            else
            {
                // Intermidiate shift
                oTree = ShiftTree(tree1, lenDiff);
            }

            return oTree;
        }

        /// <summary>
        /// With a negative offset, the last element is removed |offset| times, so -1 turns {0;2;5}
        /// into {0;2}. With a positive offset, the first element is removed instead, so 2 turns
        /// {0;2;5} into {5}. In that case each cull is applied only when the resulting path reports
        /// Valid.
        /// </summary>
        public GH_Structure<IGH_Goo> ShiftTree(GH_Structure<IGH_Goo> tree1, int offset)
        {
            GH_Structure<IGH_Goo> oTree = new GH_Structure<IGH_Goo>();

            // Loop through paths
            int minIndex = 0;
            for (int lastIndex = tree1.PathCount - 1, pathIndex = minIndex; pathIndex <= lastIndex; pathIndex++)
            {
                GH_Path path = tree1.Paths[pathIndex];
                List<IGH_Goo> branch = tree1.Branches[pathIndex];

                // Check if shift
                if (offset == 0)
                {
                    // No shift, add directly
                    oTree.AppendRange(branch, path);
                }
                else
                {
                    // Shift on each path level 
                    int minShift = 1;
                    for (int i = minShift; i <= Math.Abs(offset); ++i)
                    {
                        if (offset < 0)
                        {
                            path = path.CullElement();
                        }
                        else
                        {
                            if (path.CullFirstElement().Valid)
                            {
                                path = path.CullFirstElement();
                            }
                        }
                    }

                    // A path culled down to nothing, such as {3} with offset -1, gets an error
                    // naming its original path, and its branch is dropped from the output.
                    if (path.Length == 0)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, string.Format("Path {0} was shifted out of existence", tree1.get_Path(pathIndex)));
                        continue;
                    }

                    // Add branch to shifted path
                    oTree.AppendRange(branch, path);
                }
            }
            return oTree;
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Selreto.Properties.Resources.Component_ShiftMatch_2;
            }
        }
        public override Guid ComponentGuid
        {
            get { return new Guid("{ec3bcf15-539b-4b48-88ba-571bc94bc66f}"); }
        }
    }
}
