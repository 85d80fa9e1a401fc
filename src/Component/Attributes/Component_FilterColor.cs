/*
 * Filters a list of geometry by colour. Each colour in the input tree is turned into a text key,
 * and the shared filterGeo routine compares those keys with a colour string read from each
 * object's attributes, returning the matching objects as a data tree. The colour filter thus runs
 * through the same text-matching route as the attribute filter, with an empty key name because a
 * colour needs no key.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Grasshopper.Kernel.Special;
using Rhino;

namespace Selreto.Component.Attributes
{
    public class Component_FilterColor : EF_Component
    {
        public Component_FilterColor() : base("Filter By Color (R6)", "FilterColor (R6)", "Filter Objects by their Color", "Selreto (R6)", "02 Filter")
        {
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.primary; }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            AddParameter<Param_ExtendedGeometry>(pManager, "Geometry", "G", "Geometry to evaluate", GH_ParamAccess.list);
            pManager.AddColourParameter("Color", "C", "Color to match with referenced objects", GH_ParamAccess.tree);
            
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {

            AddParameter<Param_ExtendedGeometry>(pManager, "Geometry", "G", "Geometry of passed object", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {

            // Check if there is something in the inputs
            //Geometry
            List<IGH_GeometricGoo> myObjects = new List<IGH_GeometricGoo>();
            if (!DA.GetDataList(0, myObjects)) return;
            // An empty geometry list ends the solve here, so the output stays empty for this
            // iteration.
            if (myObjects.Count == 0) return;
            //Color
            GH_Structure<GH_Colour> mySearchTree = new GH_Structure<GH_Colour>();
            if (!DA.GetDataTree(1, out mySearchTree)) return;
            // A colour tree with no items also ends the solve, since there would be nothing to
            // match against.
            if (mySearchTree.DataCount.Equals(0)) return;


            // Now generate the SearchTree of Color tags from the Color input
            //-----------------------------
            GH_Structure<GH_String> keyTree = new GH_Structure<GH_String>();
            // Each colour is appended under the branch path it arrived on, so keyTree keeps the
            // structure of the colour input and filterGeo receives the same branches as the user
            // supplied.
            foreach (GH_Path inputPath in mySearchTree.Paths)
            {
                foreach (GH_Colour c in mySearchTree.get_Branch(inputPath))
                {
                    if (c != null)
                    {
                        // strFromColor produces the text that is compared with strColorFromAtt's
                        // result, so both must give the same text for the same colour or no object
                        // will ever match.
                        keyTree.Append(new GH_String(FrontUTFunctions.strFromColor(c.Value)), inputPath);
                    }
                    else
                    {
                        // A null colour still adds a null entry rather than being skipped, but
                        // this overload is called without inputPath.
                        keyTree.Append(null);
                    }

                }
            }

            // Apply my critical Function

            //Define the List to output Filtered Paths
            List<List<GH_Path>> compMathParams = new List<List<GH_Path>>();

            // Get the current iteration path
            int IterationOnThisComp = DA.Iteration; // Get the current iteration
            GH_Path AccessPathOnThisComp = FrontUTFunctions.getBranchPathByIteration(this, IterationOnThisComp);

            // The lambda ignores both its key argument k and the empty key string and only reads
            // each object's colour through its object attributes; the final false is the
            // case-sensitivity flag, so text comparison here ignores case.
            DataTree<IGH_GeometricGoo> filteredGeo =
                EF_FilterFunctions.filterGeo<IGH_GeometricGoo>(myObjects, "", keyTree, AccessPathOnThisComp,
                    (g, k) => FrontUTFunctions.strColorFromAtt(FrontUTFunctions.GetObjAttFromGoo(g)), out compMathParams, false);

            //Set the filtered Paths
            DA.SetDataTree(0, filteredGeo);


        }
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.Selreto_FilterColor;
            }
        }
        public override Guid ComponentGuid
        {
            get { return new Guid("{e2e6d910-1bba-45db-8e31-3547609eae71}"); }
        }

	}
}
