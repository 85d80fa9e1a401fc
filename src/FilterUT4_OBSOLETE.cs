/*
 * A Grasshopper component that filters a list of geometry by the user-text value each item holds
 * under one key, sending every match to the output branch of each wanted value it fits. The value
 * tree is grafted so each value gets its own branch, and every branch is put under a root path
 * taken from the current iteration. Exact values go into a dictionary for direct lookup, and
 * values holding * or ? are tested one by one with a pattern matcher. The "ignoreCase" setting is
 * toggled from the context menu, kept through GetValue/SetValue, and read again on every solve.
 * User text is read from the referenced document object, from the attribute of attributed
 * geometry, or from an object id stored in the geometry's user strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Linq;

using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Collections;


using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.Documentation;
using Grasshopper.Kernel.Attributes;



namespace Selreto
{
    /// <summary>
    /// Exposure hidden | obscure keeps this component off the toolbar, though it can still be found
    /// and loaded.
    /// </summary>
    public class FilterUT4_OBSOLETE : EF_Component
    {
        /// <summary>
        /// Each implementation of GH_Component must provide a public
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear, 
        /// Subcategory the panel. If you use non-existing tab or panel names, 
        /// new tabs/panels will automatically be created.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden | GH_Exposure.obscure;

        /// <summary>
        /// The base arguments are name, nickname, description, tab "Selreto" and panel
        /// "Attributes".
        /// </summary>
        public FilterUT4_OBSOLETE()
          : base("Filter By User Attributes", "FilterUA",
              "Filter objects by their User Attributes",
              "Selreto", "Attributes")
        {

        }


        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            GH_DocumentObject.Menu_AppendSeparator(menu);
            // The item's checked state shows the stored "ignoreCase" flag, which is true when it
            // has never been set.
            GH_DocumentObject.Menu_AppendItem(menu, "Ignore Case", Case_Clicked, true, this.GetValue("ignoreCase", true));
        }


        private void Case_Clicked(Object sender, EventArgs e)
        {
            // The undo record is taken before the flag flips, so undoing brings back the earlier
            // case mode.
            this.RecordUndoEvent("case mode");

            this.SetValue("ignoreCase", !this.GetValue("ignoreCase", true));



            // Expiring the solution re-runs SolveInstance, so the new case mode takes effect at
            // once.
            this.ExpireSolution(true);
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            AddParameter<Param_ExtendedGeometry>(pManager, "Geometry", "G", "Geometry to evaluate", GH_ParamAccess.list);
            // The key defaults to "*", but it is passed unchanged to the user-text lookup, so it
            // is read as a key name, not as a pattern.
            pManager.AddTextParameter("Key", "K", "Key to match with referenced objects", GH_ParamAccess.item, "*");
            // Values come in as a tree so that each value keeps its own output branch, and the
            // default "*" is a wildcard value.
            pManager.AddTextParameter("Val", "V", "Value to match with referenced objects", GH_ParamAccess.tree, "*");
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            AddParameter<Param_ExtendedGeometry>(pManager, "Geometry", "G", "Geometry of passed object", GH_ParamAccess.list);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The stored flag means "ignore case", so it is inverted here, and an unset flag gives
            // case-insensitive matching.
            Boolean caseSensitive = !this.GetValue("ignoreCase", true);

            var gooList = new List<IGH_GeometricGoo>();
            if (!DA.GetDataList(0, gooList)) return;
            // An empty geometry list ends the solve with no output at all.
            if (gooList.Count == 0) { return; }

            string myKey = null;
            if (!DA.GetData(1, ref myKey)) return;
            // A null or empty key ends the solve, and any other key is trimmed before lookup.
            if (!string.IsNullOrEmpty(myKey))
            {
                myKey = myKey.Trim();
            }
            else { return; }



            GH_Structure<GH_String> myValTree = new GH_Structure<GH_String>();
            if (!DA.GetDataTree(2, out myValTree)) return;

            // A value tree with no items ends the solve, so nothing is written to the output.
            if (myValTree.DataCount.Equals(0)) { return; }



            List<GH_String> valCheckList = myValTree.FlattenData();
            // A lone null value only raises a warning here, and filterGeo then returns a single
            // empty branch for it.
            if (valCheckList.Count.Equals(1))
            {
                if (valCheckList[0] == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The requested value is NULL. Please make sure this is expected");
                }
            }



            int currIter = DA.Iteration;
            // The root path depends on the iteration, so repeated solves write into separate
            // branch prefixes of the output.
            var rootPath = FrontUTFunctions.getBranchPathByIteration(this, currIter);

            // The lambda returns null when the item has no user text or the key is missing, and
            // filterGeo skips such items.
            var outTree = filterGeo(gooList, myKey, myValTree, rootPath, (g, k) =>
            {
                var userText = GetUTFromGoo(g);
                return userText == null ? null : userText.Get(k);
            }, caseSensitive);


            DA.SetDataTree(0, outTree);



        }







        /// <summary>
        /// The method is generic and reads each item's value through getValue. It builds the lookup
        /// tables from the value tree first and then scans the items once.
        /// </summary>
        public static DataTree<T> filterGeo<T>(List<T> goos, string key, GH_Structure<GH_String> valTree, GH_Path rootPath, Func<T, string, string> getValue, Boolean caseSensitive = false)
        {
            Dictionary<string, List<GH_Path>> matchTable = new Dictionary<string, List<GH_Path>>();
            Dictionary<string, List<GH_Path>> wildcardTable = new Dictionary<string, List<GH_Path>>();

            DataTree<T> outTree = new DataTree<T>();

            // The tree is duplicated before grafting so the caller's tree is left unchanged.
            // GraftAll gives every value its own branch, so {0} holding "A","B" becomes {0;0} "A"
            // and {0;1} "B".
            GH_Structure<GH_String> myValTree = valTree.Duplicate();
            myValTree.Graft(GH_GraftMode.GraftAll);

            var myValTreePaths = myValTree.Duplicate().Paths;






            string myVal = string.Empty;
            List<GH_String> valCheckList = myValTree.FlattenData();
            if (valCheckList.Count.Equals(1))
            {
                if (valCheckList[0] == null)
                {
                    // For a lone null value the result is one empty branch at the grafted value
                    // path, and no items are tested.
                    outTree.EnsurePath(myValTreePaths[0]);
                    return outTree;
                }


                if (valCheckList[0].ToString().Trim().Equals("*"))
                {

                    myVal = "*";
                }
            }








            foreach (GH_Path myValBranchPath in myValTreePaths)
            {
                // The output path is the root indices followed by the value path, so root {2} and
                // value branch {0;1} give {2;0;1}.
                var combinedGHPathIndexes = new List<int>(rootPath.Indices);
                combinedGHPathIndexes.AddRange(myValBranchPath.Indices);

                var combinedGHPath = new GH_Path();
                combinedGHPath.Indices = combinedGHPathIndexes.ToArray();

                if (combinedGHPath.Valid)
                {
                    // The branch is created even when nothing matches, so the output keeps one
                    // branch for each value, and null or invalid values leave theirs empty.
                    outTree.EnsurePath(combinedGHPath);

                    IList myValBranch = myValTree.get_Branch(myValBranchPath);
                    for (int i = 0; i <= myValBranch.Count - 1; i++)
                    {
                        GH_String val = (GH_String)myValBranch[i];
                        if ((val != null) && val.IsValid)
                        {
                            myVal = val.ToString();
                            myVal = myVal.Trim();

                            // Values holding * or ? are kept under their trimmed text without case
                            // folding, because isPatternMatch is given caseSensitive and handles
                            // case itself.
                            if (myVal.Contains("*")
                                || myVal.Contains("?")
                                )
                            {

                                if (wildcardTable.ContainsKey(myVal))
                                {
                                    wildcardTable[myVal].Add(combinedGHPath);
                                }
                                else
                                {
                                    wildcardTable.Add(myVal, new List<GH_Path> { combinedGHPath });
                                }
                            }
                            else
                            {
                                // Exact values are upper-cased when case is ignored. Repeated
                                // values share one entry with several paths, so a match lands in
                                // each of those branches.
                                if (!caseSensitive)
                                { myVal = myVal.ToUpper(); }
                                if (matchTable.ContainsKey(myVal))
                                {
                                    matchTable[myVal].Add(combinedGHPath);
                                }
                                else
                                {
                                    matchTable.Add(myVal, new List<GH_Path> { combinedGHPath });
                                }

                            }



                        }
                    }

                }
            }


            for (int i = 0; i <= goos.Count - 1; i++)
            {
                // Null items and items whose key has no value are skipped and appear in no branch.
                if (goos[i] != null)
                {

                    string geoVal = getValue(goos[i], key);

                    var matchPaths = new List<GH_Path>();
                    if (geoVal != null)
                    {

                        // The item's value is upper-cased in the same way as the table keys, so
                        // "abc" finds the entry stored as "ABC".
                        if (!caseSensitive)
                        { geoVal = geoVal.ToUpper(); }
                        if (matchTable.TryGetValue(geoVal, out matchPaths))
                        {
                            foreach (GH_Path path in matchPaths)
                            {
                                outTree.Add(goos[i], path);
                            }


                        }

                        // Every pattern is tested against each item. An item can go into an exact
                        // branch and into several pattern branches, for example "AB" matches both
                        // the value "AB" and the pattern "A*".
                        if (wildcardTable.Count > 0)
                        {
                            foreach (KeyValuePair<string, List<GH_Path>> wildcardRow in wildcardTable)
                            {
                                string checkWild = wildcardRow.Key;
                                if (FrontUTFunctions.isPatternMatch(geoVal, checkWild, caseSensitive))
                                {
                                    matchPaths = wildcardRow.Value;
                                    foreach (GH_Path path in matchPaths)
                                    {
                                        outTree.Add(goos[i], path);
                                    }


                                }

                            }

                        }
                    }


                }

            }

            return outTree;

        }





        /// <summary>
        /// For referenced geometry, user text comes from the active document's object. For
        /// SelretoAttributedGeometry it comes from its attribute. Otherwise it comes through an
        /// "(OBJECT_ID)" user string stored on the geometry. Returns null when none of these
        /// resolves.
        /// </summary>
        public static NameValueCollection GetUTFromGoo(IGH_GeometricGoo goo)
        {
            if (goo == null) { return null; }
            // The active document is used in both branches that need a document object, so user
            // text comes from whichever model is active.
            RhinoDoc actDoc = RhinoDoc.ActiveDoc;

            if (goo.IsReferencedGeometry)
            {
                // A reference id not found in the active document gives null, not empty user text.
                RhinoObject obj = actDoc.Objects.Find(goo.ReferenceID);
                if (obj == null) { return null; }

                return obj.Attributes.GetUserStrings();
            }
            else if (goo is SelretoAttributedGeometry)
            {
                return ((SelretoAttributedGeometry)goo).Attribute.GetUserStrings();
            }
            else
            {
                // Non-referenced geometry is converted so that its own user strings can be
                // searched for a stored object id.
                var geo = EF_GH_Convert.ToGeometryBase(goo);

                if (geo == null) { return null; }


                if (geo.GetUserStrings().AllKeys.Contains("(OBJECT_ID)"))
                {
                    // The stored text must be a well-formed Guid, or the Guid constructor throws.
                    Guid checkGuid = new Guid(geo.GetUserStrings()["(OBJECT_ID)"]);

                    var obj = actDoc.Objects.Find(checkGuid);
                    if (obj == null) { return null; }

                    return obj.Attributes.GetUserStrings();
                }
                else { return null; }


            }



        }








        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.FilterUT;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{FA96AB36-890A-4047-8E29-D68E56DFE0F5}"); }
        }
    }
}
