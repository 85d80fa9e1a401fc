/*
 * Abstract base for Grasshopper components that, besides leaving parameter registration, solving
 * and the Guid to subclasses, repopulates the GH_ValueList objects wired into one of their string
 * inputs. The fill methods gather candidate strings from Rhino layers, from user-string keys or
 * values of objects found by bake name or passed in as goo, or from another string input. Except
 * for the layer fill, they dedupe and sort them in a SortedSet and wrap each as a quoted
 * value-list item, and every fill hands its items to UpdateValList. UpdateValList rewrites each
 * connected value list, restores its selection by name and re-expires it. Most fills first bail
 * out when the component is locked, the list input has no sources, or no connected value list is
 * unlocked and in the Computed phase. AlignValListInputs separately moves all connected value
 * lists to the left of the component.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Rhino.Collections;
using Rhino.DocObjects;
using Rhino.FileIO;
using System.Drawing;

namespace Selreto {
    /// <summary>
    /// Subclasses must supply parameter registration, SolveInstance and a fixed ComponentGuid. The
    /// protected helpers below cast the chosen list input to Param_String and object inputs to
    /// Param_GenericObject before reading their sources and data.
    /// </summary>
    public abstract class EF_Component : GH_Component {
        public EF_Component(string name, string nickname, string description, string category, string subCategory) : base(name, nickname, description, category, subCategory) { }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected abstract override void RegisterInputParams(GH_Component.GH_InputParamManager pManager);

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected abstract override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager);

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected abstract override void SolveInstance(IGH_DataAccess DA);

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override abstract Guid ComponentGuid { get; }

        /// <summary>
        /// Creates a parameter of type T, sets its names and access, and adds it through whichever
        /// manager was passed, returning the index that manager reports. A null or empty nickname
        /// becomes the name, and so does a null or empty description, so
        /// AddParameter&lt;Param_String&gt;(pManager, "Layer", null, null, GH_ParamAccess.item)
        /// yields nickname "Layer" and description "Layer".
        /// </summary>
        protected int AddParameter<T>(GH_ParamManager pManager, string name, string nickname, string description, GH_ParamAccess access) where T : IGH_Param, new() {
            T item = new T();

            if (item == null)
                Grasshopper.Tracing.Assert(new Guid("{976FD532-DAF5-4a39-8E8F-221583D6C9AF}"), "param is a null reference.");

            // A parameter without attributes gets linked attributes tied to this component's
            // attributes, so it is drawn as part of the component.
            if (item.Attributes == null)
                item.Attributes = new Grasshopper.Kernel.Attributes.GH_LinkedParamAttributes(item, this.Attributes);

            item.Name = name;

            if (String.IsNullOrEmpty(nickname)) nickname = name;
            item.NickName = nickname;

            if (description == null) description = "";
            if (description.Length == 0) description = name;
            item.Description = description;

            item.Access = access;            

            // The input manager is tried first, then the output manager; any other GH_ParamManager
            // subtype reaches the exception below.
            if (pManager is GH_InputParamManager)
                return ((GH_InputParamManager)pManager).AddParameter(item);

            if (pManager is GH_OutputParamManager)
                return ((GH_OutputParamManager)pManager).AddParameter(item);
            throw new Exception("pmanager casting error");
        }

        /// <summary>
        /// Returns true when at least one source of the given input is a GH_ValueList that is
        /// unlocked and in the Computed phase; a locked component always yields false. The fill
        /// methods use this as their gate, so a list that is locked or not yet computed is not
        /// rewritten.
        /// </summary>
        protected bool ContainsVolatileValList(int listInput) {
            bool containsVolatile = false;
            if (this.Locked)
                return false;
            foreach (IGH_Param p in (base.Params.Input[listInput] as Param_String).Sources) {
                if (p is GH_ValueList && !p.Locked && p.Phase == GH_SolutionPhase.Computed) {
                    containsVolatile = true;
                }
            }
            return containsVolatile;
        }

        /// <summary>
        /// Lists every non-deleted layer of the active Rhino document in the document's own layer
        /// order, without sorting. Each item uses the full layer path as its displayed name and the
        /// same path in double quotes as its value, e.g. Parent::Child and "Parent::Child". A layer
        /// that throws while being read is skipped by the empty catch. This method applies no lock
        /// or volatility check of its own before calling UpdateValList.
        /// </summary>
        protected void FillLayerList(int listInput) {
            List<GH_ValueListItem> valListItems = new List<GH_ValueListItem>();
            foreach (Layer o in Rhino.RhinoDoc.ActiveDoc.Layers) {
                try {
                    if (!o.IsDeleted) {
                        string layerPath = o.FullPath;
                        string valString = "\"" + layerPath + "\"";
                        var layerListItem = new GH_ValueListItem(layerPath, valString);
                        valListItems.Add(layerListItem);
                    }
                }
                catch { }
            }
            UpdateValList(listInput, valListItems);
        }

        /// <summary>
        /// This overload works for components that have a bakename component input
        /// It collects the user string keys of the objects found by the input BakeNames.
        /// </summary>
        /// <param name="bakeNameInput"></param>
        /// <param name="listInput"></param>
        protected void FillKeyListParam(int bakeNameInput, int listInput, ObjectEnumeratorSettings filterSettings) {
            // Returning early on a locked component, on a list input with no sources, or when no
            // connected value list is live keeps the bake-name search from running when nothing
            // would be updated.
            if (this.Locked) {
                return;
            }
            if (this.Params.Input[listInput].SourceCount == 0) {
                return;
            }

            if (!ContainsVolatileValList(listInput)) {
                return;
            }
            List<string> bakeNames = GetBakeNames(bakeNameInput);
            // The stored "ignoreCase" setting defaults to true, so lookups are case-insensitive
            // unless that value has been set to false.
            bool caseSensitive = !GetValue("ignoreCase", true);

            SortedSet<string> finalValList = new SortedSet<string>();

            // Keys come only from the first non-null object found for each bake name, because of
            // the break after its keys are read; a bake name with no matches contributes nothing.
            foreach (string bakeName in bakeNames) {

                foreach (RhinoObject obj in FrontUTFunctions.FindNickNameObj(bakeName, caseSensitive, filterSettings)) {
                    if (obj != null) {
                        ObjectAttributes att = obj.Attributes;
                        // A null attributes object ends the whole method here, leaving the value
                        // list as it was.
                        if (att == null) { return; }
                        foreach (string key in att.GetUserStrings().AllKeys) {
                            // Keys containing "Cache(" or "BakeName(" are excluded; every other
                            // key is added once, and the SortedSet keeps them in sorted order
                            // regardless of which object supplied them.
                            if (!key.Contains("Cache(") && !key.Contains("BakeName(")) {
                                finalValList.Add(key);
                                        
                            }
                        }
                        break;
                    }
                }
            }
            var valListItems = new List<GH_ValueListItem>();
            // An empty result is replaced by a single placeholder item, so UpdateValList always
            // receives at least one entry from this method.
            if (finalValList.Count == 0) {
                finalValList.Add("No valid keys found");
            }
            foreach (string key in finalValList) {
                // Each item shows the raw key as its name and carries the key wrapped in double
                // quotes as its value, so the value list outputs it as a string literal.
                string valString = "\"" + key + "\"";
                var layerListItem = new GH_ValueListItem(key, valString);
                valListItems.Add(layerListItem);
            }
            UpdateValList(listInput, valListItems);
        }

        /// <summary>
        /// This overload works for components that have a object input
        /// It creates a sorted set from objects contained in the input.
        /// useful for things like block instance definition keys, object att keys, etc.
        /// </summary>
        /// <param name="attInput"></param>
        /// <param name="listInput"></param>
        protected void FillKeyListParam(int attInput, int listInput) {
            // Besides the shared checks, this overload needs a source on the object input and
            // non-empty volatile data there, which is read as a tree of IGH_Goo.
            if (this.Locked) {
                return;
            }
            if (this.Params.Input[attInput].SourceCount == 0) {
                return;
            }
            if (this.Params.Input[listInput].SourceCount == 0) {
                return;
            }
            if (!ContainsVolatileValList(listInput)) {
                return;
            }
            var objTree = (this.Params.Input[attInput] as Param_GenericObject).VolatileData as GH_Structure<IGH_Goo>;
            if (objTree.IsEmpty) {
                return;
            }
            SortedSet<string> objKeyList = new SortedSet<string>();
            // Only one object is sampled: empty branches are skipped, the first non-null goo in
            // the first non-empty branch supplies the keys, and the outer break then ends the path
            // loop even if that branch held only nulls. An exception while reading a branch moves
            // on to the next path instead.
            foreach (GH_Path path in objTree.Paths) {
                try {
                    int objCount = objTree.get_Branch(path).Count;
                    if (objCount.Equals(0)) {
                        continue;
                    }
                    foreach (IGH_Goo goo in objTree.get_Branch(path)) {
                        if (goo != null) {
                            // FrontUTFunctions.GetObjAttFromTrueGoo turns the goo into object
                            // attributes; a null result ends the method without touching the value
                            // list.
                            ObjectAttributes att = FrontUTFunctions.GetObjAttFromTrueGoo(goo);
                            if (att == null) { return; }
                            foreach (string key in att.GetUserStrings().AllKeys) {
                                if (!key.Contains("Cache(") && !key.Contains("BakeName(")) {
                                    objKeyList.Add(key);
                                    
                                }
                            }
                            break;
                        }
                    }
                    break;
                }                
                catch (Exception) {
                    continue;
                }                
            }
            var valListItems = new List<GH_ValueListItem>();      
            if (objKeyList.Count == 0) {
                objKeyList.Add("No valid keys found");
            }
            foreach (string key in objKeyList) {
                string valString = "\"" + key + "\"";
                var layerListItem = new GH_ValueListItem(key, valString);
                valListItems.Add(layerListItem);
            }
            UpdateValList(listInput, valListItems);
        }

        /// <summary>
        /// for getting a list based on object keys and bake names
        /// that works with get value components
        /// </summary>
        /// <param name="bakeNameInput"></param>
        /// <param name="valInput"></param>
        /// <param name="listInput"></param>
        /// <param name="filterSettings"></param>
        protected void FillValListParam(int bakeNameInput, int valInput, int listInput, ObjectEnumeratorSettings filterSettings) {
            // This overload lists user-string values rather than keys: the value input supplies
            // key names, and each is looked up on every object found for every bake name. The
            // value input must hold data, and the same lock, source and volatility checks apply.
            if (this.Locked) {
                return;
            }
            var valTree = (this.Params.Input[valInput] as Param_String).VolatileData as GH_Structure<GH_String>;
            if (valTree.IsEmpty) {
                return;
            }
            if (this.Params.Input[listInput].SourceCount == 0) {
                return;
            }

            if (!ContainsVolatileValList(listInput)) {
                return;
            }
            List<string> bakeNames = GetBakeNames(bakeNameInput);
            bool caseSensitive = !GetValue("ignoreCase", true);

            SortedSet<string> finalValList = new SortedSet<string>();

            // Unlike the key overload there is no break, so every matched object contributes. Keys
            // containing "Cache(" or "BakeName(" are never looked up and null or empty values are
            // dropped; e.g. keys "Type" and "Cache(x)" on two objects whose Type is "Wall" and
            // "Door" give the list Door, Wall.
            foreach (string bakeName in bakeNames) {

                foreach (RhinoObject obj in FrontUTFunctions.FindNickNameObj(bakeName, caseSensitive, filterSettings)) {
                    if (obj != null) {
                        ObjectAttributes att = obj.Attributes;
                        // Returns without updating the value list, even if earlier objects already
                        // produced values.
                        if (att == null) { return; }
                        foreach(GH_String val in valTree) {
                            string cleanKey = val.Value;
                            if (!cleanKey.Contains("Cache(") && !cleanKey.Contains("BakeName(")) {
                                string finalVal = att.GetUserString(cleanKey);
                                if (!string.IsNullOrEmpty(finalVal)) {
                                    finalValList.Add(finalVal); 
                                }
                                
                            }
                        }
                    }
                }
            }
            var valListItems = new List<GH_ValueListItem>();
            // The placeholder here reads "No valid values found" rather than the key message.
            if (finalValList.Count == 0) {
                finalValList.Add("No valid values found");
            }
            foreach (string value in finalValList) {
                string valString = "\"" + value + "\"";
                var layerListItem = new GH_ValueListItem(value, valString);
                valListItems.Add(layerListItem);
            }
            UpdateValList(listInput, valListItems);
        }

        /// <summary>
        /// for getting a list based on object attributes and keys
        /// that works with get value components
        /// </summary>
        /// <param name="attInput"></param>
        /// <param name="listInput"></param>
        protected void FillValListParam(int attInput, int valInput, int listInput) {
            // For each key string in the value input, every non-null goo in every branch of the
            // object input is converted to attributes and its value for that key collected, so
            // values are pooled across all objects and all keys.
            if (this.Locked) {
                return;
            }
            var valTree = (this.Params.Input[valInput] as Param_String).VolatileData as GH_Structure<GH_String>;
            if (valTree.IsEmpty) {
                return;
            }
            if (this.Params.Input[attInput].SourceCount == 0) {
                return;
            }
            if (this.Params.Input[listInput].SourceCount == 0) {
                return;
            }

            if (!ContainsVolatileValList(listInput)) {
                return;
            }
            var objTree = (this.Params.Input[attInput] as Param_GenericObject).VolatileData as GH_Structure<IGH_Goo>;
            if (objTree.IsEmpty) {
                return;
            }
            SortedSet<string> objKeyList = new SortedSet<string>();
            foreach (GH_String val in valTree) {
                // An exception while handling one key skips to the next key; values already
                // gathered for earlier keys are kept.
                try {
                    string cleanKey = val.Value;
                    foreach (GH_Path path in objTree.Paths) {
                        int objCount = objTree.get_Branch(path).Count;
                        if (objCount.Equals(0)) {
                            continue;
                        }
                        foreach (IGH_Goo goo in objTree.get_Branch(path)) {
                            if (goo != null) {
                                ObjectAttributes att = FrontUTFunctions.GetObjAttFromTrueGoo(goo);
                                // A goo that yields no attributes ends the whole method, leaving
                                // the value list untouched even when other keys were already
                                // processed.
                                if (att == null) { return; }
                                if (!cleanKey.Contains("Cache(") && !cleanKey.Contains("BakeName(")) {
                                    string finalVal = att.GetUserString(cleanKey);
                                    if (!string.IsNullOrEmpty(finalVal)) {
                                        objKeyList.Add(finalVal);

                                    }

                                }
                            }
                        }
                    }
                }
                catch (Exception) {
                    continue;
                }
            }
            var valListItems = new List<GH_ValueListItem>();
            if (objKeyList.Count == 0) {
                objKeyList.Add("No valid values found");
            }
            foreach (string key in objKeyList) {
                string valString = "\"" + key + "\"";
                var layerListItem = new GH_ValueListItem(key, valString);
                valListItems.Add(layerListItem);
            }
            UpdateValList(listInput, valListItems);
        }

        /// <summary>
        /// Rewrites every GH_ValueList source of the list input with the given items; other kinds
        /// of sources are left alone. At most 100 items are shown: with 150 items the first 100 are
        /// kept and a "Too Many Results" entry is appended after reselection, giving 101 entries.
        /// With no items, a single "No values found" placeholder is used.
        /// </summary>
        protected void UpdateValList(int listInput, List<GH_ValueListItem > ValListItems) {
            if (this.Params.Input[listInput].SourceCount == 0) {
                return;
            }
            int max = 100;
            var trimmedList = new List<GH_ValueListItem>();
            if (ValListItems.Count > max) {
                trimmedList = ValListItems.GetRange(0, max);
            }
            else if (ValListItems.Count == 0) {
                trimmedList.Add(new GH_ValueListItem("No values found", "\"No values found\""));
            }
            else {
                trimmedList = ValListItems;
            }
            var valListSources = new List<GH_ValueList>();
            foreach (IGH_Param p in this.Params.Input[listInput].Sources) {
                if (p is GH_ValueList) {
                    GH_ValueList valListSource = p as GH_ValueList;
                    valListSources.Add(valListSource);
                }
            }
            foreach (GH_ValueList source in valListSources) {
                // The selection is captured before the clear and restored by item name: each
                // previously selected name still present is toggled back on, and names no longer
                // offered lose their selection.
                List<GH_ValueListItem> prevSelected = source.SelectedItems;
                source.ListItems.Clear();

                
                foreach (GH_ValueListItem item in trimmedList) {
                    // Items whose value text is empty are not added to the list.
                    if (!item.Value.ToString().Equals(string.Empty)) {
                        source.ListItems.Add(item);
                    }
                    
                }
                for (int i = 0; i < prevSelected.Count; i++) {
                    GH_ValueListItem selectedItem = prevSelected[i];
                    int index = source.ListItems.FindIndex(item => item.Name.Equals(selectedItem.Name));
                    if (index != -1) {
                        source.ToggleItem(index);
                    }
                }
                if (ValListItems.Count > max) {
                    source.ListItems.Add(new GH_ValueListItem("Too Many Results", "\"Too Many Results\""));
                }
                // After relayout the pivot moves left by however much the list grew, keeping its
                // right edge fixed beside the component; a width change from 120 to 160 shifts the
                // pivot X 40 units left, and a shrink moves it right.
                float oldWidth = source.Attributes.Bounds.Width;
                source.Attributes.ExpireLayout();
                source.Attributes.PerformLayout();
                float width = source.Attributes.Bounds.Width;
                PointF pivot = source.Attributes.Pivot;
                pivot = new PointF(pivot.X - (width - oldWidth), pivot.Y);
                source.Attributes.Pivot = pivot;
                // ExpireSolution(true) makes the value list recompute and push its restored
                // selection downstream.
                source.ExpireSolution(true);

            }            
        }

        /// <summary>
        /// Copies the strings of the value input into the list, deduplicated and sorted by the
        /// SortedSet, each as a quoted item. Its check is stricter than ContainsVolatileValList:
        /// any value-list source that is locked or not in the Computed phase aborts the fill, and
        /// at least one value list must be present.
        /// </summary>
        protected void FillFolderListParam(int valInput, int listInput, string extension = "*.3dm") {
            if (this.Locked) {
                return;
            }
            Param_String valParam = this.Params.Input[valInput] as Param_String;
            var valTree = valParam.VolatileData as GH_Structure<GH_String>;
            if (valTree.IsEmpty) {
                return;
            }
            if (this.Params.Input[listInput].SourceCount == 0) {
                return;
            }
            Param_String listParam = this.Params.Input[listInput] as Param_String;
            var listSources = new List<GH_ValueList>();
            foreach (IGH_Param p in listParam.Sources) {
                if (p is GH_ValueList) { 
                if (p.Locked) {
                        return;
                }
                if (p.Phase != GH_SolutionPhase.Computed) {
                    return;
                }
                    GH_ValueList valListSource = p as GH_ValueList;
                    listSources.Add(valListSource);
                }
            }
            if (listSources.Count.Equals(0)) {
                return;
            }

            SortedSet<string> finalValList = new SortedSet<string>();
            foreach (GH_String val in valTree) {
                string cleanKey = val.Value;
                finalValList.Add(cleanKey);

                
            }
            var valListItems = new List<GH_ValueListItem>();
            foreach (string text in finalValList) {
                string valString = "\"" + text + "\"";
                var layerListItem = new GH_ValueListItem(text, valString);
                valListItems.Add(layerListItem);
            }
            UpdateValList(listInput, valListItems);
        }

        /// <summary>
        /// Flattens the bake-name input branch by branch into one list, keeping duplicates and
        /// order; the fill methods query objects once per entry, so a repeated name is searched
        /// again, though the SortedSet removes repeated results.
        /// </summary>
        protected List<string> GetBakeNames(int bakeNameInput) {
            var bakeNames = new List<string>();
            var valTree = (this.Params.Input[bakeNameInput] as Param_String).VolatileData as GH_Structure<GH_String>;
            foreach (var branch in valTree.Branches) {
                foreach (var val in branch) {
                    bakeNames.Add(val.Value);
                }
            }
            return bakeNames;
        }



        /// <summary>
        /// Automatically aligns all value list inputs to the left 
        /// of the component when the solution is expired.
        /// Is NECESSARY to call BEFORE getting input data
        /// </summary>
        protected void AlignValListInputs(int offset = -30) {
            // Every value list feeding any input is moved, not only those on the list inputs used
            // by the fill methods.
            foreach (IGH_Param p in this.Params.Input) {
                foreach (IGH_Param p2 in p.Sources) {
                    if (p2 is GH_ValueList) {
                        GH_ValueList valueList = p2 as GH_ValueList;
                        // The list's layout is refreshed before its bounds are read.
                        valueList.Attributes.ExpireLayout();
                        valueList.Attributes.PerformLayout();
                        // The X pivot becomes the component's left edge minus the list width minus
                        // offset; with the default -30, a left edge of 500 and a list width of 120
                        // give 500 - 120 + 30 = 410, while the Y position is kept.
                        valueList.Attributes.Pivot = new PointF(this.Attributes.Bounds.Left - valueList.Attributes.Bounds.Width - offset, valueList.Attributes.Pivot.Y);
                    }
                }
                
            }            
        }

        /// <summary>
        /// Maps a justification name ("BottomLeft" … "TopRight") to Rhino's alignments: the
        /// vertical part from the start of the name, the horizontal part from its end. A part
        /// that is not named falls back to Bottom or Left.
        /// </summary>
        protected static void MapJustification(string justification, out TextVerticalAlignment vertical, out TextHorizontalAlignment horizontal) {
            // For example "MiddleCenter" gives Middle and Center, while "Center" alone gives
            // Bottom and Center, since nothing at its start names a vertical part.
            vertical = justification.StartsWith("Top") ? TextVerticalAlignment.Top : justification.StartsWith("Middle") ? TextVerticalAlignment.Middle : TextVerticalAlignment.Bottom;
            horizontal = justification.EndsWith("Right") ? TextHorizontalAlignment.Right : justification.EndsWith("Center") ? TextHorizontalAlignment.Center : TextHorizontalAlignment.Left;
        }

    }
}
