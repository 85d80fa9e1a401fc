/*
 * Bakes a geometry tree into the active Rhino document and pairs each item with attributes from a
 * second tree. When a bake name is given, each object is tagged with a bake-name user string, and
 * each branch can optionally be grouped. SolveInstance proceeds only when the button is active or
 * the Bake input is true. It turns off undo recording, collects objects from an earlier bake under
 * the same name, bakes every non-null item, then deletes those earlier objects. Both trees are
 * collapsed first, and attributes are matched by branch index and item index, each taken modulo
 * the attribute counts. Group mode is stored under the "groupObject" key and toggled from the
 * context menu.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;
using System.Windows.Forms;
using Grasshopper.Kernel.Special;
using System.Drawing;
using Rhino.Display;
using Grasshopper.Kernel.Parameters;
using System.Linq;

namespace Selreto
{
    public class Component_Bake2_OBSOLETE : EF_ButtonComponent
    {
        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }
        /// <summary>
        /// Extra user-string pairs written onto every baked object, used only when both lists have
        /// the same count; any pair with an empty key or value is skipped.
        /// </summary>
        public List<string> ExtKey = new List<string>();
        public List<string> ExtVal = new List<string>();

        public Component_Bake2_OBSOLETE() : base("Bake Objects", "Bake", "Bake objects to Rhino with Rhino attributes and user attributes", "Selreto", "06 Bake") { }

        /// <summary>
        /// Menu appendix
        /// </summary>
        /// <param name="menu"></param>
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            Menu_AppendSeparator(menu);
            // The checked state is read from the stored "groupObject" value, which defaults to
            // false.
            Menu_AppendItem(menu, "Group Objects in Same Branch", Group_Clicked, true, GetValue("groupObject", false));
        }
        private void Group_Clicked(Object sender, EventArgs e)
        {
            RecordUndoEvent("group mode");
            // The undo record precedes the flip, so undo restores the previous group mode before
            // the solution is recomputed.
            SetValue("groupObject", !GetValue("groupObject", false));
            ExpireSolution(true);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            this.AddParameter<Param_ExtendedGeometry>(pManager, "Geometry", "G", "Geometry to bake", GH_ParamAccess.tree);
            this.AddParameter<Param_Attributes2>(pManager, "Attributes", "A", "Attributes to assign to baked geometry", GH_ParamAccess.tree);

            // SolveInstance reads Geometry, Attributes and Bake by name, so renaming these
            // parameters breaks those lookups.
            pManager.AddTextParameter("BakeName", "N", "Specify this name for the component to be compatible with Grasshopper Geometry Cache. If specified, all objects that were previously baked with the same Bake Name will be deleted!", GH_ParamAccess.item); // 2
            pManager.AddBooleanParameter("Bake", "B", "Activate. Bake all objects to Rhino", GH_ParamAccess.item, false); // 3

            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Message", "S", "Status Message", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool groupObj = GetValue("groupObject", false);

            List<string> bakedGuids = new List<string>();
            // An active button bypasses the Bake input entirely; otherwise a missing or false Bake
            // input ends the solve with no output.
            if (!this.ButtonActivate())
            {
                bool bBake = false;
                if (!DA.GetData("Bake", ref bBake)) return; //just returns, the component won't solve again unless the bBake input is changed
                if (!bBake) return;
            }

            // Run only on the first iteration, so the overwrite setting is enabled once per
            // solution rather than once per data item.
            if (DA.Iteration == 0)
                EF_InstanceDefinitionTable.EnableOverwriteAllRh();


            bakedGuids = new List<string>();
           
            // Undo recording stays off for the whole bake; the finally block turns it back on even
            // when the returns inside the try or an exception leave early.
            RhinoDoc.ActiveDoc.UndoRecordingEnabled = false;
            try
            {
                SelretoAttributes att = new SelretoAttributes();
                var doc = RhinoDoc.ActiveDoc;

                GH_Structure<IGH_GeometricGoo> geoTree = new GH_Structure<IGH_GeometricGoo>();
                if (!DA.GetDataTree("Geometry", out geoTree)) return;

                GH_Structure<IEF_AttributeGoo> attTree = new GH_Structure<IEF_AttributeGoo>();
                // Attributes are optional: without them the tree is empty and every object goes to
                // the current layer. The mismatch check runs only when more than one attribute
                // item exists, so one attribute applied to everything raises no error.
                if (!DA.GetDataTree<IEF_AttributeGoo>("Attributes", out attTree))
                    attTree = new GH_Structure<IEF_AttributeGoo>();
                else if (attTree.DataCount > 1 && attTree.Branches.Count != geoTree.Branches.Count)
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, @"The Attribute Data Tree does not match the Objects Data Tree. Attributes are not assigned as expected");


                GH_String bakeName = new GH_String();
                DA.GetData<GH_String>(2, ref bakeName);
                string bkTag = bakeName.Value;
                bool deleteOldObject = false;

                // A missing or blank name disables deletion; otherwise surrounding whitespace is
                // trimmed so the tag matches earlier bakes.
                if (string.IsNullOrEmpty(bkTag))
                    deleteOldObject = false;
                else
                {
                    deleteOldObject = true;
                    bkTag = bkTag.Trim();
                }

                List<RhinoObject> delObjs = new List<RhinoObject>();
                // The flag is passed by reference and may be changed by the call; the deletion at
                // the end follows its final value. The list is gathered before any new object is
                // added.
                delObjs = FrontUTFunctions.getObjectsToBeDeleted(bkTag, ref deleteOldObject);


                // Collapsing both trees before pairing makes branch indices line up even when the
                // two inputs were built with different path depths.
                geoTree.Simplify(GH_SimplificationMode.CollapseAll);
                attTree.Simplify(GH_SimplificationMode.CollapseAll);

                if (geoTree.DataCount.Equals(0))
                    return;

                var paths = geoTree.Paths;
                for (int i = 0; i <= paths.Count - 1; ++i)
                {
                    List<Guid> bakedByBranch = new List<Guid>();
                    GH_Path path = paths[i];//Branch path

                    if (!geoTree.DataCount.Equals(0))
                    {
                        List<IGH_GeometricGoo> geoBranch = (List<IGH_GeometricGoo>)geoTree.get_Branch(path);
                        List<IEF_AttributeGoo> attBranch = new List<IEF_AttributeGoo>();
                        // Attribute branches repeat by index: with three geometry branches and two
                        // attribute branches, geometry branches 0, 1, 2 use attribute branches 0,
                        // 1, 0.
                        if (!attTree.DataCount.Equals(0))
                            attBranch = attTree.get_DataList(i % attTree.PathCount);

                        for (int j = 0; j <= geoBranch.Count - 1; ++j)
                        {
                            if ((geoBranch[j]) != null)
                            {
                                IGH_Goo data = geoBranch[j];

                                if (!attBranch.Count.Equals(0))
                                {
                                    // Attributes repeat within the branch as well: item 4 with
                                    // three attributes uses attribute 1. A null attribute leaves
                                    // att as it was for the previous item.
                                    if (attBranch[j % attBranch.Count] != null)
                                    {
                                        att = new SelretoAttributes(attBranch[j % attBranch.Count].Attribute);

                                        if (att.LayerIndex == -1)
                                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The layer(name) already exists as a reference. Please rename it");
                                        FrontUTFunctions.addMaterial(ref att, doc);
                                    }
                                }
                                else
                                {
                                    // With no attributes at all, the shared att object is placed
                                    // on the document's current layer.
                                    int currentLayerIndex = doc.Layers.CurrentLayerIndex;
                                    att.LayerIndex = currentLayerIndex;
                                }

                                string[] keys = att.GetUserStrings().AllKeys;
                                foreach (string key in keys)
                                {
                                    // Keys containing Cache( or BakeName( are blanked so tags
                                    // carried in from the source attributes do not survive next to
                                    // the new bake tag.
                                    if (key.Contains(@"Cache(") || key.Contains(@"BakeName("))
                                    {
                                        att.SetUserString(key, "");
                                    }
                                }
                                
                                if (!string.IsNullOrEmpty(bkTag))
                                {
                                    string key2 = FrontUTFunctions.bakeTag(bkTag);

                                    // The tag value records the branch path and item index; item 2
                                    // of path {0;1} gives "{0;1}(2)".
                                    string val = path.ToString() + "(" + j.ToString() + ")";
                                    if (!string.IsNullOrEmpty(key2) & !string.IsNullOrEmpty(val))
                                        att.SetUserString(key2, val);
                                }
                                if (ExtKey.Count == ExtVal.Count)
                                {
                                    for (int i2 = 0; i2 < ExtKey.Count; i2++)
                                    {
                                        if (!string.IsNullOrEmpty(ExtKey[i2]) & !string.IsNullOrEmpty(ExtVal[i2]))
                                        {
                                            att.SetUserString(ExtKey[i2], ExtVal[i2]);
                                        }
                                    }
                                }

                                //set the wire density to enable preview for /mesh
                                att.WireDensity = -1;

                                Guid objGuid;
                                var bd = EF_GH_Convert.InputToGeometricGoo(data) as IGH_BakeAwareData;
                                // The returned id is collected per branch so the whole branch can
                                // be grouped below.
                                bd.BakeGeometry(doc, att, out objGuid);
                                bakedByBranch.Add(objGuid);

                                FrontUTFunctions.dealWithGBSimplify(objGuid);
                            }
                        }
                        if (groupObj)
                        {
                            // With grouping on, each branch becomes its own group, including an
                            // empty group when every item in the branch was null.
                            doc.Groups.Add(bakedByBranch);
                        }

                    }
                }
                if(deleteOldObject) deleteObjects(delObjs, ref doc);
            }
            catch (MaterialException ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
            }
            catch (BlockException ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
            }
            catch (Exception)
            {
                // Any other failure stops the bake at the current item with a generic message; the
                // earlier objects are then left in place, because the delete step is skipped.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Something went wrong. Please double-triple check your data tree structures to see if they all line up");
            }
            finally
            {
                RhinoDoc.ActiveDoc.UndoRecordingEnabled = true;
            }

            RhinoDoc.ActiveDoc.UndoRecordingEnabled = true;

            DA.SetDataList(0, bakedGuids);
        }

        /// <summary>
        /// Each object is shown and unlocked before deletion so that hidden or locked objects from
        /// an earlier bake are removed as well; a null list does nothing.
        /// </summary>
        private static void deleteObjects(List<RhinoObject> delObjs, ref RhinoDoc doc)
        {
            if (delObjs != null)
            {
                foreach (var delObj in delObjs)
                {
                    doc.Objects.Show(delObj, true);
                    doc.Objects.Unlock(delObj, true);
                    doc.Objects.Delete(delObj, false);
                }
            }
        }
        /// <summary>
        /// Returns true whenever both attribute sets hold the same number of user-string keys; key
        /// names and values are not compared.
        /// </summary>
        private bool compareAttributesUT(ObjectAttributes att, ObjectAttributes bakeAtt)
        {
            var currentStrs = bakeAtt.GetUserStrings();
            var attStrs = att.GetUserStrings();
            
            if (currentStrs.Keys.Count != attStrs.Keys.Count)
                return false;

            return true;
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Selreto.Properties.Resources.BakeAtt; }
        }
        public override Guid ComponentGuid
        {
            get { return new Guid("12f31381-bbfb-4b1a-9f63-4d5a83cbbfa8"); }
        }
    }
}
