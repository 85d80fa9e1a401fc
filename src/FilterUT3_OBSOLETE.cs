using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Kernel;
using Rhino.DocObjects;
using Rhino;
using Grasshopper;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;
using Rhino.Geometry;

namespace Selreto
{
    /// <summary>
    /// Filters geometry by the value stored under one user-attribute key. Each value in the Val
    /// tree gets its own output branch holding one boolean per geometry item.
    /// </summary>
    public class FilterUT3_OBSOLETE : EF_Component
    {

        public override GH_Exposure Exposure => GH_Exposure.hidden;


        public FilterUT3_OBSOLETE() : base("Filter By User Attributes", "FilterUA",
                   "Filter objects by their User Attributes", "Selreto", "Attributes")
        { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Setting param input type to extendedGeometry (for objects) and data tree for att filtering
            // so that filterByAttributes can keep branch structure
            this.AddParameter<Param_ExtendedGeometry>(pManager, "Geometry", "G", "Geometry to evaluate", GH_ParamAccess.list);
            // Key defaults to "*". An empty key ends the iteration with no output.
            pManager.AddTextParameter("Key", "K", "Key to match with referenced objects", GH_ParamAccess.item, "*");
            // Read as a tree so its branch layout can be carried into the output under this
            // iteration's path.
            pManager.AddTextParameter("Val", "V", "Value to match with referenced objects", GH_ParamAccess.tree, "*"); // optional value
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            this.AddParameter<Param_ExtendedGeometry>(pManager, "Geometry", "G", "Geometry of passed object", GH_ParamAccess.list);
            pManager.AddBooleanParameter("Pattern", "P", "Boolean Pattern that indicates passed objects", GH_ParamAccess.list);


        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // collect object data
            List<IGH_GeometricGoo> objGridData = new List<IGH_GeometricGoo>();
            if (!DA.GetDataList(0, objGridData)) return; // catches no geom input as well

            if (objGridData.Count == 0)
                return;

            // Get key 
            string key = null;
            if (!DA.GetData(1, ref key)) return;
            if (!String.IsNullOrEmpty(key))
            {
                key = key.Trim();
            }
            else
            {
                return;
            }

            // Get Values
            GH_Structure<GH_String> ValTree = new GH_Structure<GH_String>();
            if (!DA.GetDataTree(2, out ValTree)) return;
            // An empty Val tree ends the iteration with no output.
            if (!ValTree.DataCount.Equals(0))
            {
                string val = string.Empty;
                List<GH_String> allStrings = ValTree.FlattenData();
                if (allStrings.Count.Equals(1))
                    if (allStrings[0].ToString().Trim().Equals("*"))
                        val = "*";
            }
            else
                return;
 

            //Algorithm: filter key-val by all attributes
            int branchPathIndex = DA.Iteration;

            // Output branches are rooted at this iteration's path so the results of different
            // iterations do not collide.
            GH_Path parentPath = FrontUTFunctions.getBranchPathByIteration(this, branchPathIndex);

            DataTree<bool> pattern = filterGeo(objGridData, key, ValTree, parentPath, getUserValue);

            DataTree<IGH_GeometricGoo> filteredGeo = filterPattern(pattern, objGridData);

            DA.SetDataTree(0, filteredGeo);
            DA.SetDataTree(1, pattern);

        }

        /// <summary>
        /// Builds one geometry branch per pattern branch. Each non-empty pattern branch must hold
        /// at least geos.Count booleans, as filterGeo provides. Empty branches are kept as empty
        /// paths.
        /// </summary>
        public static DataTree<IGH_GeometricGoo> filterPattern(DataTree<bool> pattern, List<IGH_GeometricGoo> geos)
        {
            DataTree<IGH_GeometricGoo> passedData = new DataTree<IGH_GeometricGoo>();

            foreach (GH_Path path in pattern.Paths)
            {
                // handle null lists in the pattern  - otherwise these empty paths will be deleted
                if (pattern.Branch(path).Count == 0)
                {
                    passedData.EnsurePath(path);
                    continue;
                }
                List<IGH_GeometricGoo> tempList = new List<IGH_GeometricGoo>();
                List<bool> tempBList = pattern.Branch(path);

                for (int i = 0; i < geos.Count; i++)
                {
                    if (tempBList[i])
                        tempList.Add(geos[i]);
                }

                passedData.AddRange(tempList, path);

            }

            return passedData;
        }


        protected override System.Drawing.Bitmap Icon => Properties.Resources.FilterUT;

        public override Guid ComponentGuid => new Guid("{f4e3c7e1-b661-46e2-b7dd-08203ae52a88}");

        #region Tools


        /// <summary>
        /// Get user value(string) - the value of the key
        /// </summary>
        /// <param name="key">key - string</param>
        /// <returns>value - string</returns>
        private string getUserValue(Grasshopper.Kernel.Types.IGH_GeometricGoo goo, string key)
        {
            var att = FrontUTFunctions.GetObjAttFromGoo(goo);
            
            if (att != null && (key.Contains("*") || key.Contains("?")))
            {
                // do it hard way - key wise
                foreach (string userKey in att.GetUserStrings().AllKeys)
                {
                    FrontUTFunctions.isPatternMatch(userKey, key, false);
                }
            }

            // The key is looked up literally. An item without attributes yields null and passes in
            // no branch.
            return att?.GetUserString(key);

        }


        /// <summary>
        /// Filter algorithm - returns all true/false values ordered by the val tree. 
        /// </summary>
        /// <param name="goos"> List of geometry - as baseline for patter matching</param>
        /// <param name="key">Key tofilter with </param>
        /// <param name="valTree">Value Tree to filter with (together with the key)</param>
        /// <param name="rootPath">The base branch path to relocate the filter values in tree</param>
        /// <param name="getValue">Getvalue function to match the key with pattern</param>
        /// <returns></returns>

        private DataTree<bool> filterGeo(List<IGH_GeometricGoo> goos, string key, GH_Structure<GH_String> valTree, GH_Path rootPath, Func<IGH_GeometricGoo, string, string> getValue)
        {

            DataTree<bool> toRet = new DataTree<bool>();
            // fast search key
            Dictionary<string, List<GH_Path>> passedKeyIndices = new Dictionary<string, List<GH_Path>>();
            Dictionary<string, List<GH_Path>> passedKeyPatterns = new Dictionary<string, List<GH_Path>>();

            // flatten tree
            GH_Structure<GH_String> valTreeFlat = valTree.Duplicate();

            // Grafting gives every value its own branch, so each value becomes one output pattern
            // branch. For example, {0}: "a","b*" becomes {0;0}: "a" and {0;1}: "b*".
            valTreeFlat.Graft(GH_GraftMode.Greedy);

            IList<GH_Path> allValPaths = valTreeFlat.Duplicate().Paths;


            string val = string.Empty;

            List<GH_String> allStrings = valTreeFlat.FlattenData();
            if (allStrings.Count.Equals(1) && allStrings[0].ToString().Trim().Equals("*"))
                val = "*";

            foreach (GH_Path path in allValPaths)
            {
                // add the parent path first to a new path - grafted structure - you see? it goes in it however
                List<int> allIndices = new List<int>(rootPath.Indices);
                allIndices.AddRange(path.Indices);

                GH_Path thisPath = new GH_Path();
                thisPath.Indices = allIndices.ToArray();

                // Invalid paths are skipped. A branch with values starts as goos.Count false
                // entries so every item can be indexed. A branch with no values is kept as an
                // empty path.
                if (thisPath.Valid)
                {
                    // If there are no values in the path - we still need to add null entries for unmatched items
                    if (valTreeFlat.get_Branch(path).Count == 0)
                        toRet.EnsurePath(thisPath);
                    else
                        toRet.AddRange(new bool[goos.Count], thisPath);


                    var values = valTreeFlat.get_Branch(path);

                    for (int k = 0; k < values.Count; k++)
                    {
                        var o1 = (values)[k];
                        GH_String valStr = (GH_String)o1;
                        if (valStr.IsValid)
                        {
                            val = valStr.ToString();
                            // Get rid of essential spaces
                            val = val.Trim();

                            // Values containing * or ? go to the pattern table and all others to
                            // the exact table. Both map a value to every output path that asked
                            // for it, so a duplicated value marks several branches.
                            if (val.Contains("*") || val.Contains("?"))
                            {
                                if (passedKeyPatterns.ContainsKey(val))
                                {
                                    passedKeyPatterns[val].Add(thisPath);
                                }
                                else
                                {
                                    passedKeyPatterns.Add(val, new List<GH_Path>() { thisPath });
                                }
                            }
                            else
                            {
                                if (passedKeyIndices.ContainsKey(val))
                                {
                                    passedKeyIndices[val].Add(thisPath);
                                }
                                else
                                {
                                    passedKeyIndices.Add(val, new List<GH_Path>() { thisPath });
                                }
                            }
                        }
                    }
                }
            }

            // now - filter the rest of the keystrings

            for (int i = 0; i < goos.Count; i++)
            {
                var attUser = goos[i];
                ObjectAttributes att = FrontUTFunctions.GetObjAttFromGoo(attUser);

                // check for the case of fast key
                string keyValue = getValue(goos[i], key);


                List<GH_Path> paths = new List<GH_Path>() { };

                List<GH_Path> allPaths = new List<GH_Path>() { };

                // First find all the matches from indices
                if (keyValue != null)

                {
                    // Exact values are found by dictionary lookup. An item with no value under the
                    // key passes nowhere.
                    if (passedKeyIndices.TryGetValue(keyValue, out paths))
                    {

                        foreach (GH_Path p in paths)
                        {
                            allPaths.Add(p);
                        }
                    }
                    // Every wildcard value is then tested with isPatternMatch, so one item can
                    // pass in an exact branch and in several pattern branches.
                    if (passedKeyPatterns.Count > 0)
                    {
                        //second loop will happen only if we have a pattern
                        foreach (KeyValuePair<string, List<GH_Path>> kvp in passedKeyPatterns)
                        {

                            string pattern = kvp.Key;

                            var result = FrontUTFunctions.isPatternMatch(keyValue, pattern, false);

                            if (result)
                            {
                                paths = kvp.Value; // path does not matter for this

                                foreach (GH_Path p in paths)
                                {
                                    allPaths.Add(p);
                                }
                            }
                        }

                    }


                }


                // Sets entry i to true, keeping each boolean list aligned index for index with the
                // geometry list.
                foreach (GH_Path path in allPaths)
                    toRet.Branch(path)[i] = true;
            }

            return toRet;


        }
        #endregion
    }
}
