/*
 * Outputs the IDs of Rhino document objects tagged with a nickname user string. The results can be
 * narrowed by a key and a tree of values, or rebuilt into their cached tree layout. SolveInstance
 * reads the inputs and then takes one of three routes: geometryCache when Maintain tree structure
 * is on and key and value are both wildcards, a direct nickname-tag search when only the wildcards
 * are given, or FrontUTFunctions.filterUT for key and value matching under the current branch.
 * Each menu toggle stores its flag with SetValue and expires the solution, so the next solve uses
 * the new filter.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

using Rhino;
using Rhino.DocObjects;

using System.Drawing;
using System.Windows.Forms;

using Grasshopper;

namespace Selreto.Obsolete
{
    /// <summary>
    /// Exposure hides this component from the toolbar. Both fields are rewritten at the start of
    /// every solve, so only the last nickname read survives between iterations.
    /// </summary>
    public class RefNick2_OBSOLETE : GH_Component
    {
        /// <summary>
        /// Collects IDs for the flat-list output; it is replaced by a fresh list in the constructor
        /// and again at the start of each SolveInstance call.
        /// </summary>
        List<Guid> objIDList;
        /// <summary>
        /// Holds the trimmed Nickname input of the current solve, or "*" when no nickname arrived.
        /// </summary>
        string nickName;

        /// <summary>
        /// Hidden exposure keeps the component off the toolbar, while documents that already
        /// contain it can still load it through ComponentGuid.
        /// </summary>
        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.hidden;
            }
        }

        /// <summary>
        /// Only forwards to the base class; ExpireSolution(true) marks outputs stale and schedules
        /// a new solve.
        /// </summary>
        public override void ExpireSolution(bool recompute)
        {
            base.ExpireSolution(recompute);
        }

        /// <summary>
        /// Flips the stored OnlyVisible flag (false when it was never set) and recomputes, so the
        /// filter in SolveInstance and the Message from ValuesChanged both pick up the new value.
        /// </summary>
        private void onOnlyVisible(object sender, EventArgs e)
        {
            this.SetValue("OnlyVisible", !this.GetValue("OnlyVisible", false));
            this.ExpireSolution(true);
            return;
        }

        private void onOnlyReferenced(object sender, EventArgs e)
        {
            this.SetValue("OnlyReferenced", !this.GetValue("OnlyReferenced", false));
            this.ExpireSolution(true);
        }

        private void onMaintainStructure(object sender, EventArgs e)
        {
            this.SetValue("maintainStructure", !this.GetValue("maintainStructure", false));
            this.ExpireSolution(true);
        }

        /// <summary>
        /// Each checked state is read back from the stored values, so the ticks always match the
        /// filters the next solve will use.
        /// </summary>
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            var itemcompUpdate = GH_DocumentObject.Menu_AppendItem(menu, "Update Component", new EventHandler(this.ComponentUpdate));
            itemcompUpdate.ToolTipText = "Update component when the Rhino context has changed and you wish to re-reference the appropriate objects";

            // The two booleans after the handler are enabled and checked; checked mirrors the
            // stored flag.
            var itemOnlyVisible = GH_DocumentObject.Menu_AppendItem(menu, "Only visible objects", onOnlyVisible, true, this.GetValue("OnlyVisible", false));
            itemOnlyVisible.ToolTipText = "When checked, OnlyVisible objects will be referenced";

            var itemOnlyRef = GH_DocumentObject.Menu_AppendItem(menu, "Only referenced objects", onOnlyReferenced, true, this.GetValue("OnlyReferenced", false));
            itemOnlyRef.ToolTipText = "When checked, only objects from worksession files will be referenced";

            var itemMaintainTStructure = GH_DocumentObject.Menu_AppendItem(menu, "Maintain tree structure", onMaintainStructure, true, this.GetValue("maintainStructure", false));
            itemMaintainTStructure.ToolTipText = "When checked, the original data tree is preserved. Only works when key and val are not specified.";
        }

        /// <summary>
        /// Shows "Only Visible" under the component when that flag is set and clears the text
        /// otherwise; the other two flags show no message.
        /// </summary>
        protected override void ValuesChanged()
        {
            if (this.GetValue("OnlyVisible", false))
            {
                this.Message = "Only Visible";
                return;
            }
            this.Message = "";
        }

        /// <summary>
        /// Re-runs the search against the active Rhino document and redraws the canvas, for when
        /// Rhino objects changed without any Grasshopper input changing.
        /// </summary>
        private void ComponentUpdate(object sender, EventArgs e)
        {
            ExpireSolution(true);
            Instances.RedrawAll();
            return;
        }



        /// <summary>
        /// Initializes a new instance of the RefNick2_OBSOLETE class.
        /// </summary>
        public RefNick2_OBSOLETE()
          : base("Reference by Nickname", "RefNick",
              "Reference objects based on Nickname and User Attributes",
              "Selreto", "Z_Obsolete")
        {
            objIDList = new List<Guid>();
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Nickname", "N", "Name with which the objects were baked", GH_ParamAccess.item);
            pManager.AddTextParameter("Key", "K", "Key to match with referenced objects", GH_ParamAccess.item, "*");
            // Tree access hands the whole Val tree to each solve call, while Nickname and Key stay
            // per item; the "*" default makes an unconnected Val act as a wildcard.
            pManager.AddTextParameter("Val", "V", "Value to match with referenced objects", GH_ParamAccess.tree, "*");
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Guid", "ID", "ID of referenced object", GH_ParamAccess.list);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The active document is fetched on every solve, so results follow whichever Rhino
            // document is current.
            RhinoDoc _doc = RhinoDoc.ActiveDoc;
            objIDList = new List<Guid>();

            // A missing nickname becomes the wildcard "*".
            if (!DA.GetData(0, ref nickName))
                nickName = "*";
            nickName = nickName.Trim();

            // get key and val input
            string key = "*";
            DA.GetData(1, ref key);
            key = key.Trim();
            GH_Structure<GH_String> valTree = new GH_Structure<GH_String>();
            // Stops with no output when the Val tree can't be read.
            if (!DA.GetDataTree(2, out valTree))
                return;

            // val becomes "*" only when the flattened tree holds exactly one item whose trimmed
            // text is "*"; any other tree leaves it empty, which sends the search to the
            // key-and-value filter. The default single "*" gives val "*", while {"A","B"} leaves
            // val empty.
            string val = string.Empty;
            List<GH_String> valList = valTree.FlattenData();
            if (valList.Count.Equals(1))
            {
                // A lone null value ends the solve with no output.
                if (valList[0] == null)
                    return;
                if (valList[0].ToString().Trim().Equals("*"))
                    val = "*";
            }

            // if no key and val provided: maintain structure as specified
            if (GetValue("maintainStructure", false))
            {
                if (key.Equals("*") && val.Equals("*"))
                {
                    if (nickName.Equals("*"))
                        return;

                    if (nickName == null)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No cache name has been assigned");
                        return;
                    }

                    bool reference = true;
                    _doc = RhinoDoc.ActiveDoc;

                    // Always requests ID references (reference is true) and writes the rebuilt
                    // tree straight to the output.
                    DataTree<object> cacheDataT = geometryCache(nickName, reference, _doc);
                    DA.SetDataTree(0, cacheDataT);
                    return;
                }
            }


            // filter rhObjects
            RhinoObject[] rhObjects = null;

            // Shared by the searches below: OnlyReferenced drops active objects so only reference
            // (worksession) objects remain, and OnlyVisible both limits the search to visible
            // objects and excludes hidden ones.
            var enumSettings = new Rhino.DocObjects.ObjectEnumeratorSettings();
            enumSettings.ActiveObjects = !GetValue("OnlyReferenced", false);
            enumSettings.VisibleFilter = GetValue("OnlyVisible", false);
            enumSettings.HiddenObjects = !GetValue("OnlyVisible", false);
            enumSettings.ReferenceObjects = true;

            // filter by nickname
            string nick_UTkey = FrontUTFunctions.nickTag(nickName);

            // With both wildcards, every object carrying the nickname tag, with any value, is
            // returned as a flat list in the order the search yields them.
            if (key.Equals("*") && val.Equals("*"))
            {
                // The flags ask for a case-insensitive match on attribute user strings only, not
                // on geometry user strings.
                rhObjects = _doc.Objects.FindByUserString(nick_UTkey, "*", false, false, true, enumSettings);
                foreach (RhinoObject ob in rhObjects)
                    objIDList.Add(ob.Id);
                DA.SetDataList(0, objIDList);
                return;
            }

            // The candidate set is every object holding the Key user string when the nickname is
            // "*", and otherwise every object with the nickname tag; key and value are then
            // checked by filterUT.
            if (nickName.Equals("*"))
                rhObjects = _doc.Objects.FindByUserString(key, "*", false, false, true, enumSettings);
            else
                rhObjects = _doc.Objects.FindByUserString(nick_UTkey, "*", false, false, true, enumSettings);

            int candidateCount = rhObjects.Length;
            // No candidates means no output for this iteration.
            if (candidateCount.Equals(0))
                return;

            List<RhinoObject> valObjLists = new List<RhinoObject>(rhObjects);

            // check by gh path
            int iteration = DA.Iteration;
            GH_Path branchPath = FrontUTFunctions.getBranchPathByIteration(this, iteration);

            // filter by val + check by gh path
            DataTree<object> geoT = FrontUTFunctions.filterUT(valObjLists, key, valTree, iteration, branchPath);

            DA.SetDataTree(0, geoT);
        }

        /// <summary>
        /// Rebuilds a data tree from objects whose Cache(nickname) user string holds a path and an
        /// index, such as "{0;1}(3)". Here lb is 0, rb 4, lp 5 and rp 7, so strTree is "{0;1}" and
        /// strIndex is "3": branch {0;1} is padded with nulls to four items and slot 3 gets the
        /// object's ID. Strings missing a brace, a parenthesis or a parseable path and integer are
        /// skipped.
        /// </summary>
        public DataTree<object> geometryCache(string nickName, bool reference, RhinoDoc doc)
        {
            string rhDictName = null;
            RhinoObject[] rhObjects = null;

            // maintain structure
            var cacheDataTree = new DataTree<object>();

            var enumSettings = new ObjectEnumeratorSettings();
            // Hidden, locked and reference objects are all included, so cached items are found
            // whatever their display state.
            enumSettings.HiddenObjects = true;
            enumSettings.LockedObjects = true;
            enumSettings.ReferenceObjects = true;

            rhDictName = "Cache(" + nickName + ")";
            // Objects are found by this key with any value; the value is parsed below.
            rhObjects = doc.Objects.FindByUserString(rhDictName, "*", false, false, true, enumSettings);

            if (rhObjects != null)
            {
                for (int o = 0; o <= rhObjects.Length - 1; o++)
                {
                    RhinoObject rhobject = rhObjects[o];
                    // Any exception while reading one object is swallowed by the empty catch, so
                    // that object is skipped and the loop goes on.
                    try
                    {
                        string rhstring = rhobject.Attributes.GetUserString(rhDictName);
                        if (rhstring != null)
                        {
                            if (rhstring.Length != 0)
                            {
                                int lb = rhstring.IndexOf("{");
                                if (lb >= 0)
                                {
                                    int rb = rhstring.IndexOf("}", lb + 1);
                                    if (rb >= 0)
                                    {
                                        int lp = rhstring.IndexOf("(", rb + 1);
                                        // rp is searched before lp is checked, but it is used only
                                        // once both are non-negative.
                                        int rp = rhstring.IndexOf(")", lp + 1);
                                        if (lp >= 0)
                                        {
                                            if (rp >= 0)
                                            {
                                                string strTree = rhstring.Substring(lb, rb - lb + 1);
                                                string strIndex = rhstring.Substring(lp + 1, rp - lp - 1);
                                                GH_Path path = new GH_Path();
                                                int intIndex = 0;
                                                if (path.FromString(strTree)
                                                    && int.TryParse(strIndex, out intIndex))
                                                {
                                                    if (reference)
                                                    {
                                                        var geo = GH_Convert.ToGeometricGoo(rhobject.Id);
                                                    }
                                                    else
                                                    {
                                                        var geo = GH_Convert.ToGeometricGoo(rhobject.Geometry);
                                                    }
                                                    // The ID is set at that exact index, so item
                                                    // positions are kept whatever order the objects come
                                                    // back in.
                                                    List<object> cacheBranch = cacheDataTree.EnsurePath(path);
                                                    // Padding with null keeps the earlier slots open:
                                                    // objects with indices 0 and 2 give a branch of
                                                    // three items with a null in the middle.
                                                    while (cacheBranch.Count <= intIndex)
                                                        cacheBranch.Add(null);
                                                    cacheBranch[intIndex] = rhobject.Id;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }

            // An empty tree is returned when no object has a usable cache string.
            return cacheDataTree;
        }




        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Selreto.Properties.Resources.RefNick;
            }
        }

        public override Guid ComponentGuid
        {
            // This fixed GUID is how saved documents find the component, so changing it would
            // break their loading.
            get { return new Guid("{7caec0d1-a590-4de8-b34c-3f484aba85ab}"); }
        }
    }
}
