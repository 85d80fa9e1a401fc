/*
 * Outputs the IDs of Rhino document objects tagged with a nickname user string, optionally
 * filtered by a single key and value pair, or arranges them in a cached data tree. SolveInstance
 * chooses the route. With Maintain tree structure on and key and value both "*", it scans objects
 * for a Cache(nickname) user string and places each ID at the stored path and index. With only the
 * wildcards, it searches for the nickname tag. Otherwise it searches by key and value and, for a
 * named nickname, keeps only the objects IsRelevantObject accepts.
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
    public class RefNick_OBSOLETE : GH_Component
    {
        /// <summary>
        /// Collects IDs for the list outputs; it is replaced by a fresh list at the start of each
        /// solve.
        /// </summary>
        List<Guid> objIDList;
        /// <summary>
        /// IsRelevantObject reads this field, so SolveInstance must set it before that method runs.
        /// </summary>
        string nickName;

        /// <summary>
        /// Hidden exposure keeps the component off the toolbar, while saved documents can still
        /// load it by ComponentGuid.
        /// </summary>
        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.hidden;
            }
        }

        public override void ExpireSolution(bool recompute)
        {
            base.ExpireSolution(recompute);
        }

        /// <summary>
        /// Flips the stored OnlyVisible flag and recomputes, so both the search filter and the
        /// Message text follow the new value.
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
        /// Checked states are read back from the stored flags, so the menu ticks match the filters
        /// the next solve will apply.
        /// </summary>
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            var itemcompUpdate = GH_DocumentObject.Menu_AppendItem(menu, "Update Component", new EventHandler(this.ComponentUpdate));
            itemcompUpdate.ToolTipText = "Update component when the Rhino context has changed and you wish to re-reference the appropriate objects";

            var itemOnlyVisible = GH_DocumentObject.Menu_AppendItem(menu, "Only visible objects", onOnlyVisible, true, this.GetValue("OnlyVisible", false));
            itemOnlyVisible.ToolTipText = "When checked, OnlyVisible objects will be referenced";

            var itemOnlyRef = GH_DocumentObject.Menu_AppendItem(menu, "Only referenced objects", onOnlyReferenced, true, this.GetValue("OnlyReferenced", false));
            itemOnlyRef.ToolTipText = "When checked, only objects from worksession files will be referenced";

            var itemMaintainTStructure = GH_DocumentObject.Menu_AppendItem(menu, "Maintain tree structure", onMaintainStructure, true, this.GetValue("maintainStructure", false));
            itemMaintainTStructure.ToolTipText = "When checked, the original data tree is preserved. Only works when key and val are not specified.";
        }

        /// <summary>
        /// Only OnlyVisible produces a message; the other flags leave the text empty.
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
        /// Forces a re-run against the current Rhino document and redraws, for when objects changed
        /// but no input did.
        /// </summary>
        private void ComponentUpdate(object sender, EventArgs e)
        {
            ExpireSolution(true);
            Instances.RedrawAll();
            return;
        }



        /// <summary>
        /// Initializes a new instance of the RefNick_OBSOLETE class.
        /// </summary>
        public RefNick_OBSOLETE()
          : base("Reference by Nickname [OBSOLETE]", "RefNick",
              "Reference objects based on Nickname and User Text",
              "Selreto", "Attributes")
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
            // All three inputs use item access, so each solve call handles one nickname, key and
            // value; the "*" defaults act as wildcards.
            pManager.AddTextParameter("Val", "V", "Value to match with referenced objects", GH_ParamAccess.item, "*");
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

            // A missing nickname becomes "*".
            if (!DA.GetData(0, ref nickName))
                nickName = "*";
            nickName = nickName.Trim();

            // get key and val input
            string key = "*";
            DA.GetData(1, ref key);
            key = key.Trim();
            string val = "*";
            DA.GetData(2, ref val);
            val = val.Trim();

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

                    string rhDictName = null;
                    RhinoObject[] cacheRhObjects = null;

                    // maintain structure
                    var cacheDataTree = new DataTree<object>();

                    // Hidden, locked and reference objects are all included in the scan.
                    var cacheEnumSettings = new ObjectEnumeratorSettings();
                    cacheEnumSettings.HiddenObjects = true;
                    cacheEnumSettings.LockedObjects = true;
                    cacheEnumSettings.ReferenceObjects = true;

                    rhDictName = "Cache(" + nickName + ")";
                    // Every object passing the filter is read, and those without the
                    // Cache(nickname) key are dropped by the null check below.
                    cacheRhObjects = _doc.Objects.FindByFilter(cacheEnumSettings);

                    if (cacheRhObjects != null)
                    {
                        for (int o = 0; o <= cacheRhObjects.Length - 1; o++)
                        {
                            RhinoObject rhobject = cacheRhObjects[o];
                            // A failure on one object is swallowed by the empty catch, and the
                            // loop moves to the next object.
                            try
                            {
                                string rhstring = rhobject.Attributes.GetUserString(rhDictName);
                                if (rhstring != null)
                                {
                                    if (rhstring.Length != 0)
                                    {
                                        // For a value such as "{2}(0)", lb is 0, rb 2, lp 3 and rp
                                        // 5, which gives strTree "{2}" and strIndex "0".
                                        int lb = rhstring.IndexOf("{");
                                        if (lb >= 0)
                                        {
                                            int rb = rhstring.IndexOf("}", lb + 1);
                                            if (rb >= 0)
                                            {
                                                int lp = rhstring.IndexOf("(", rb + 1);
                                                // rp is found before lp is checked, but it is only
                                                // used after both pass their checks.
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
                                                            // Setting the exact index keeps the original
                                                            // item positions regardless of object order.
                                                            List<object> cacheBranch = cacheDataTree.EnsurePath(path);
                                                            // Padding with null reserves the lower slots, so
                                                            // indices 0 and 2 give three items with a null
                                                            // between them.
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

                    // The tree is empty when no object holds a parseable cache string.
                    DA.SetDataTree(0, cacheDataTree);
                    return;
                }
            }


            // filter rhObjects
            RhinoObject[] rhObjects = null;

            // OnlyReferenced drops active objects, leaving reference (worksession) objects;
            // OnlyVisible limits the search to visible objects and excludes hidden ones.
            var enumSettings = new Rhino.DocObjects.ObjectEnumeratorSettings();
            enumSettings.ActiveObjects = !GetValue("OnlyReferenced", false);
            enumSettings.VisibleFilter = GetValue("OnlyVisible", false);
            enumSettings.HiddenObjects = !GetValue("OnlyVisible", false);
            enumSettings.ReferenceObjects = true;

            // only find by user string key (nickName)
            if (key.Equals("*") && val.Equals("*"))
            {
                // key becomes the nickname tag and val stays "*", so the search returns every
                // object that carries that tag, whatever its value.
                key = FrontUTFunctions.nickTag(nickName);

                // The flags ask for a case-insensitive match on attribute user strings only, not
                // on geometry user strings.
                rhObjects = _doc.Objects.FindByUserString(key, val, false, false, true, enumSettings); 
                // No match means no output for this solve.
                if (rhObjects.Length.Equals(0))
                    return;

                for (int i = 0; i <= rhObjects.Length - 1; i++)
                {
                    RhinoObject rhObject = rhObjects[i];

                    objIDList.Add(rhObject.Id);
                }

                DA.SetDataList(0, objIDList);
                return;
            }

            // find by Key and Val
            rhObjects = _doc.Objects.FindByUserString(key, val, false, false, true, enumSettings);
            if (rhObjects.Length.Equals(0))
                return;

            for (int i = 0; i <= rhObjects.Length - 1; i++)
            {
                RhinoObject rhObject = rhObjects[i];

                // A "*" nickname accepts every match; otherwise an object is kept only if it also
                // carries the nickname tag. For key "Level", value "2" and nickname "A", an object
                // with Level=2 but no tag for "A" is dropped.
                if (!nickName.Equals("*"))
                {
                    if (IsRelevantObject(rhObject))
                        objIDList.Add(rhObject.Id);
                }
                else
                    objIDList.Add(rhObject.Id);
            }

            DA.SetDataList(0, objIDList);
        }

        // this method looks for the nick (full string tag)
        private bool IsRelevantObject(RhinoObject obj)
        {
            // List.Contains compares keys exactly and case-sensitively, unlike the
            // case-insensitive search that found the object. It uses the nickName field from the
            // current solve.
            var keys = new List<string>(obj.Attributes.GetUserStrings().AllKeys);
            if (keys.Contains(FrontUTFunctions.nickTag(nickName)))
                return true;

            return false;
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
            get { return new Guid("{51af5f79-e3b3-483d-b228-9f41341a7327}"); }
        }
    }
}
