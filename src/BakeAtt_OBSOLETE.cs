/*
 * Bakes each item of a geometry tree into the active Rhino document, pairing it with an item from
 * an attribute tree. It can also group each branch and remove objects from an earlier bake that
 * share the same bake name. Baking runs only when the component's button fires or the Bake input
 * is true. For each item, the attributes supply the layer, material and user strings. Cache and
 * bake-name keys are then cleared, a bake tag and the ExtKey/ExtVal pairs are added, and the item
 * is converted to bake-aware geometry and baked. Objects found under the bake name are collected
 * before baking and deleted only after all new objects exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using System.Windows.Forms;

namespace Selreto
{
    public class BakeAtt_OBSOLETE : EF_ButtonComponent
    {

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        /// <summary>
        /// Extra user strings written onto every baked object; entries pair by index, and both
        /// lists are ignored unless they have the same length.
        /// </summary>
        public List<string> ExtKey = new List<string>();
        public List<string> ExtVal = new List<string>();

        public BakeAtt_OBSOLETE() : base("Bake Objects", "Bake",
                    "Bake objects to Rhino with Rhino attributes and user attributes", "Selreto", "06 Bake")
        { }

       

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);

            GH_DocumentObject.Menu_AppendSeparator(menu);
            // The grouping flag lives in the component's stored values under "groupObject" rather
            // than in a field, and SolveInstance reads it back on every solve.
            GH_DocumentObject.Menu_AppendItem(menu, "Group Objects in Same Branch", Group_Clicked, true, this.GetValue("groupObject", false));
        }

        private void Group_Clicked(System.Object sender, System.EventArgs e)
        {
            RecordUndoEvent("group mode");

            // The stored flag is toggled after the undo record, and the component then re-solves
            // so the new mode applies to the next bake.
            this.SetValue("groupObject", !this.GetValue("groupObject", false));
            ExpireSolution(true);
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Geometry", "G", "Geometry to bake", GH_ParamAccess.tree);
            pManager.AddGenericParameter("Attributes", "A", "Attributes to assign to baked geometry", GH_ParamAccess.tree);
            pManager.AddTextParameter("BakeName", "N", "If specified, all objects that were previously baked with the same Bake Name will be deleted!", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Bake", "B", "Activate. Bake all objects to Rhino", GH_ParamAccess.item, false);
            pManager[1].Optional = true; //attributes is optional
            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Message", "S", "Status Message", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            
            bool groupObjectMode = this.GetValue("groupObject", false);

            // A button press bakes regardless of the Bake input; otherwise an unconnected or false
            // Bake input stops the solve before anything is read or deleted.
            if (!ButtonActivate())
            {
                bool Switch = false;  // Is passed through - do not remove!
                if (!DA.GetData("Bake", ref Switch)) return;
                if (!Switch) return;
            }

            // Runs once per solution, on the first iteration only, not on every data iteration.
            if (DA.Iteration == 0)
            {
                Selreto.EF_InstanceDefinitionTable.EnableOverwriteAllRh();
            }

            List<string> Messages = new List<string>();

            try
            {
                
                //1. Inputs
                SelretoAttributes efAttributes = new SelretoAttributes();
                // finAtt is created once and reused for every item, so an item whose attribute
                // entry is null is baked with the settings left by the previous item.
                SelretoAttributes finAtt = new SelretoAttributes();
                RhinoDoc doc = RhinoDoc.ActiveDoc;
                Grasshopper.Kernel.Data.GH_Structure<IGH_Goo> objCol = new Grasshopper.Kernel.Data.GH_Structure<IGH_Goo>();
                if (!DA.GetDataTree("Geometry", out objCol)) 
                    return;
                Grasshopper.Kernel.Data.GH_Structure<IGH_Goo> objData = objCol.Duplicate();

                GH_Structure<IGH_Goo> TTree = new GH_Structure<IGH_Goo>();

                // A missing attribute tree is replaced by an empty one. A warning is raised when
                // there is more than one attribute item and the branch counts differ, but baking
                // still proceeds with the index wrapping below.
                if (!DA.GetDataTree<IGH_Goo>("Attributes", out TTree))
                    TTree = new GH_Structure<IGH_Goo>();
                else if (TTree.DataCount > 1 && TTree.Branches.Count != objData.Branches.Count)
                {
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The Attribute Data Tree does not match the Objects Data Tree. Attributes are not assigned as expected");                    
                }

                GH_String btName = new GH_String();
                DA.GetData(2, ref btName);
                string bakeName = btName.Value;
                bool NameFound = false;

                if (String.IsNullOrEmpty(bakeName))
                    NameFound = false;
                else
                {
                    // A non-empty bake name marks that earlier objects may need deleting;
                    // NameFound is then passed by ref to getObjectsToBeDeleted, which may change
                    // it.
                    NameFound = true;
                    bakeName = bakeName.Trim();
                }

                
                // The list of old objects is taken before any baking, so objects created in this
                // solve are never part of it.
                List<RhinoObject> delObjects = new List<RhinoObject>();
                // By asking for bakeName - this is popped up at comp creation time
                delObjects = FrontUTFunctions.getObjectsToBeDeleted(bakeName, ref NameFound);

                // simplify down the trees
                objData.Simplify(GH_SimplificationMode.CollapseAllOverlaps);
                // Both trees are simplified the same way to strip shared leading path indices
                // before their branches are paired by position.
                TTree.Simplify(GH_SimplificationMode.CollapseAllOverlaps);

                //2. Main algorithm

                // iterate through all branches. If a branch is empty - we carry an empty list
                var allPaths = objData.Paths;
                // An empty geometry tree returns here, before the deletion step and before the
                // message output is set.
                if (objData.DataCount.Equals(0))
                    return;
                for (int j = 0; j < allPaths.Count; j++)
                {
                    // unless grouping - prepare object IDs to be grouped
                    List<Guid> groupIds = new List<Guid>();
                    var branchPath = allPaths[j];

                    if (objData.DataCount.Equals(0))
                        continue;
                    var objList = (List<IGH_Goo>)objData.get_Branch(branchPath);
                    List<IGH_Goo> TTList = new List<IGH_Goo>();
                    // Attribute branches are matched by index and wrap around: with 2 attribute
                    // branches and 5 geometry branches, geometry branches 0 to 4 take attribute
                    // branches 0, 1, 0, 1, 0.
                    if (TTree.DataCount.Equals(0))
                        TTList = new List<IGH_Goo>();
                    else
                        TTList = TTree.get_DataList(j % TTree.PathCount);// matching the same branchPathIndex

                    for (int i = 0; i < objList.Count; i++)
                    {
                        if (objList[i] != null)
                        {
                            Grasshopper.Kernel.Types.IGH_Goo obj = objList[i];
   
                            if (TTList.Count != 0)
                            {
                                // Items wrap the same way inside a branch: three attribute items
                                // for five objects give indices 0, 1, 2, 0, 1.
                                if (TTList[i % TTList.Count] != null)
                                {
                                    efAttributes = FrontUTFunctions.GetEfAttFromTrueGoo(TTList[i % TTList.Count]);

                                    // assign attributes to attributes that will be baked
                                    finAtt.CopyFromAttributes(efAttributes);
                                    finAtt.Layer.isFullName = true;                                    

                                    Selreto.SelretoLayer efLayer = new Selreto.SelretoLayer();
                                    efLayer.CopyFromEfLayer(efAttributes.Layer);
                                    // Now look to see if the layer exists in Rhino:
                                    int lIndex = FrontUTFunctions.addLayerFromAtt(finAtt, doc);
                                    // A layer index of -1 from addLayerFromAtt only raises a
                                    // warning; the item is still baked with that index.
                                    finAtt.LayerIndex = lIndex;
                                    
                                    if (finAtt.LayerIndex == -1)
                                    {
                                        this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The layer(name) already exists as a reference. Please rename it");
                                    }
                                    // Add unavailable material to the material table

                                    FrontUTFunctions.addMaterial(ref finAtt, doc);
                                }                               
                            }
                            else
                            {
                                // With no attribute items at all, each object goes onto the
                                // document's current layer and keeps whatever else finAtt holds.
                                int currentLayer = doc.Layers.CurrentLayerIndex;
                                finAtt.LayerIndex = currentLayer;
                            }

                            string[] KeyArray = finAtt.GetUserStrings().AllKeys;

                            // Clean cache - whether we are grouping objects or not - it doesn't matter
                            // because cache keys are always flushed out
                            for (int k = 0; k < KeyArray.Length; k++)
                            {
                                var key = KeyArray[k];
                                // Any key containing Cache(, BakeName( or @BakeName is cleared, so
                                // tags copied in from earlier bakes do not carry over to the new
                                // object.
                                if (key.Contains("Cache(") || key.Contains("BakeName(") || key.Contains("@BakeName"))
                                {
                                    finAtt.SetUserString(key, "");
                                }
                            }
                                          
                            if (!String.IsNullOrEmpty(bakeName))
                            {
                                string bkName = FrontUTFunctions.bakeTag(bakeName);
                                // The tag value records the branch path and item index; for
                                // example, item 2 in branch {0;1} gives "{0;1}(2)", stored under
                                // the key that bakeTag builds from the trimmed bake name.
                                string bkValue = branchPath.ToString() + "(" + i.ToString() + ")"; // as we want to check paths too later
                                if (!String.IsNullOrEmpty(bkName) & !String.IsNullOrEmpty(bkValue))
                                    finAtt.SetUserString(bkName, bkValue);
                            }
                            
                        

                            if (ExtKey.Count == ExtVal.Count)
                            {
                                for (int l = 0; l < ExtKey.Count; l++)
                                {
                                    if (!String.IsNullOrEmpty(ExtKey[l]) & !String.IsNullOrEmpty(ExtVal[l]))
                                        finAtt.SetUserString(ExtKey[l], ExtVal[l]);
                                }
                            }
                            finAtt.WireDensity = -1;


                            // id is filled in by BakeGeometry and is then collected for grouping
                            // and passed to dealWithGBSimplify.
                            Guid id = new Guid();

                            // Each item is converted by InputToGeometricGoo and baked through the
                            // IGH_BakeAwareData interface with the prepared attributes.
                            var geom = Selreto.EF_GH_Convert.InputToGeometricGoo(obj) as IGH_BakeAwareData;

                            geom.BakeGeometry(doc, finAtt, out id);
                            groupIds.Add(id);

                            Selreto.FrontUTFunctions.dealWithGBSimplify(id);

                        }
                    }

                    // Grouping is per branch: groupIds is rebuilt for each path, so every branch
                    // becomes its own Rhino group.
                    if (groupObjectMode)
                        doc.Groups.Add(groupIds);
                }

                // Old objects are removed only after every new object has been baked, and only
                // when NameFound is true.
                if (NameFound)
                    deleteObjects(delObjects, ref doc);

            }

            catch (Exception e)
            {
                
                // Put UndoRecording back on!
                RhinoDoc.ActiveDoc.UndoRecordingEnabled = true;

                // A BlockException message is shown as an error, and any other failure gives a
                // generic warning; undo recording is switched back on both here and on the normal
                // path.
                if (e is BlockException ex)
                {
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
                }


                else
                {
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Something went wrong. Please double-triple check your data tree structures to see if they all line up");
                }
                    
                
            }
            
            // Put UndoRecording back on!
            RhinoDoc.ActiveDoc.UndoRecordingEnabled = true;

            DA.SetDataList(0, Messages);
        }
        
        /// <summary>
        /// Each object is shown and unlocked before deletion so that a hidden or locked state does
        /// not keep it in the document; a null list does nothing.
        /// </summary>
        private static void deleteObjects(List<RhinoObject> delObjs, ref RhinoDoc doc)
        {
            if (delObjs != null)
            {
                foreach (RhinoObject ro in delObjs)
                {
                    doc.Objects.Show(ro, true);
                    doc.Objects.Unlock(ro, true);
                    doc.Objects.Delete(ro, false);
                }
            }
            else
                return;
                       
        }

        private bool compareAttributesUT(ObjectAttributes att, ObjectAttributes bakeAtt)
        {
            var userAtt = att.GetUserStrings();
            var bakeUserAtt = att.GetUserStrings();
            if (userAtt.Keys.Count != bakeUserAtt.Keys.Count)
                return false;
            return true;
        }
        
        protected override System.Drawing.Bitmap Icon => Properties.Resources.BakeAtt;

        public override Guid ComponentGuid => new Guid("{e2b49016-d957-4bc9-9503-9f5c47fc7af4}");
    }
}
