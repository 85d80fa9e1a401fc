/*
 * Grasshopper component that bakes a tree of geometry into the active Rhino document, giving each
 * item attributes, a layer, a material and user strings taken from a matching attribute tree.
 * SolveInstance runs only when the button is clicked, the Bake input is true or ExternalActivate
 * is set. It gathers the objects tagged with the given bake name before baking anything, then
 * walks the object branches, pairing attributes cyclically, and can group each branch. When a bake
 * name is given, a solution is scheduled whose callback deletes the earlier objects. That callback
 * reads the _delObjs and _rhinoDoc fields left by the last SolveInstance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;
using System.Windows.Forms;
using System.Drawing;

using Grasshopper.Kernel;

using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

using Grasshopper.Kernel.Types;
using System.Linq.Expressions;
using Rhino.DocObjects.Tables;
using Rhino.DocObjects.Custom;

using Grasshopper.Kernel.Data;

namespace Selreto.Component.Attributes
{
    /// <summary>
    /// Button-driven bake component; ExtKey and ExtVal can be filled from outside to add user
    /// strings to every baked object.
    /// </summary>
    public class BakeAtt : EF_ButtonComponent
    {
        /// <summary>
        /// Backing flag for ExternalActivate; SolveInstance sets it back to false at the end, so
        /// one external trigger yields one bake.
        /// </summary>
        private bool _externalActivate;

        /// <summary>
        /// Bool value to activate component from outside the component body
        /// </summary>
        public bool ExternalActivate
        {
            get { return _externalActivate; }
            set 
            { 
                // The flag is stored before ExpireSolution so that the solution it starts already
                // sees true; setting false only stores the value and does not expire.
                _externalActivate = value;
                if (value)
                    ExpireSolution(true);
            }
        }
        public override GH_Exposure Exposure
        {
            get
            {
                // Places the component in the first, primary section of its panel.
                return GH_Exposure.primary;
            }
        }
        /// <summary>
        /// Simulate a button click to run this component
        /// </summary>
        public void RunThisComponent()
        {
            
        }

        /// <summary>
        /// This is the collection of objects that will be deleted on solution end
        /// </summary>
        private List<RhinoObject> _delObjs;
        /// <summary>
        /// Set to the active document in each SolveInstance and read again later by
        /// RemoveObjectsCallBack, which runs after the solve has returned.
        /// </summary>
        private RhinoDoc _rhinoDoc;



      
        private bool compareAttributesUT(ObjectAttributes att, ObjectAttributes bakeAtt)
        {

            NameValueCollection u1 = att.GetUserStrings();
            NameValueCollection u2 = att.GetUserStrings();

            if (u1.Keys.Count != u2.Keys.Count)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Parallel key and value lists written as user strings onto every baked object; they are
        /// applied only when both lists have the same count, and pairs with an empty key or value
        /// are skipped.
        /// </summary>
        public List<string> ExtKey = new List<string>();
        public List<string> ExtVal = new List<string>();


        /// <summary>
        /// Initializes a new instance of the Bake_Objects class.
        /// </summary>
        public BakeAtt()
            : base("Bake Objects (R6)", "Bake (R6)",
            "Bake objects to Rhino with Rhino attributes and user attributes",
            "Selreto (R6)", "06 Bake")
        {
          
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            // Keeps the base menu items, then adds a checked toggle whose state comes from the
            // stored "groupObject" value, which defaults to false.
            base.AppendAdditionalMenuItems(menu);
            GH_DocumentObject.Menu_AppendSeparator(menu);
            GH_DocumentObject.Menu_AppendItem(menu, "Group Objects in Same Branch", Group_Clicked, true, this.GetValue("groupObject", false));

        }

        private void Group_Clicked(object sender, EventArgs e)
        {
            // The undo record is taken before the value flips, so undo restores the previous
            // grouping mode.
            RecordUndoEvent("group mode");
            SetValue("groupObject", !GetValue("groupObject", false));
            // Re-solving only rebakes if the Bake gate in SolveInstance is open; otherwise the new
            // mode applies at the next bake.
            ExpireSolution(true);
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Geometry is the only required input; the attribute tree, bake name and Bake toggle
            // are optional, and Bake defaults to false.
            pManager.AddGenericParameter("Geometry", "G", "Geometry to bake", GH_ParamAccess.tree);
            pManager.AddGenericParameter("Attributes", "A", "Attributes to assign to baked geometry", GH_ParamAccess.tree);
            pManager.AddTextParameter("BakeName", "N", "If specified, all objects that were previously baked with the same Bake Name will be deleted! Only supports single item input. Do not assign different Bake Names to different branches. Use Key/Value pair to assign different attributes to each branch.", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Bake", "B", "Activate. Bake all objects to Rhino", GH_ParamAccess.item, false);
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
           
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Message", "S", "Status Message", GH_ParamAccess.list);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {

            // Read once per solve and used after each branch to decide whether its baked objects
            // become one group.
            var groupObjects = GetValue("groupObject", false);

            // A button click skips the Bake input check; without it the solve goes on only when
            // Bake is true or ExternalActivate is set.
            if (!ButtonActivate())
            {
                var bRun = false;
                if (!DA.GetData("Bake", ref bRun))
                    return;
                else if (!bRun && !ExternalActivate)
                    return;
            }

            // Iteration 0 limits this call to once per solution, even if the component runs
            // several iterations.
            if (DA.Iteration == 0)
            {
                EF_InstanceDefinitionTable.EnableOverwriteAllRh();
            }
            List<string> messages = new List<string>();

            try
            {

                // Reused across items: an item whose attribute entry is null keeps the attributes
                // of the previous item, and with no attribute input the same instance is baked
                // with only its layer index set.
                SelretoAttributes2 defaultAtt = new SelretoAttributes2();
                _rhinoDoc = RhinoDoc.ActiveDoc;
                var dataObjectInternal = new GH_Structure<IGH_Goo>();
                if (!DA.GetDataTree<IGH_Goo>(0, out dataObjectInternal)) return;
                // Works on a duplicate so the Simplify calls below do not change the tree held by
                // the input parameter.
                var dataObject = dataObjectInternal.Duplicate() as GH_Structure<IGH_Goo>;

                GH_Structure<IGH_Goo> dataAttributeInternal = new GH_Structure<IGH_Goo>();
                if (!DA.GetDataTree<IGH_Goo>(1, out dataAttributeInternal))
                {
                    dataAttributeInternal = new GH_Structure<IGH_Goo>();
                }
                else
                {
                    // A single attribute is meant to apply to everything, so the warning appears
                    // only when there is more than one attribute and the branch counts differ.
                    if (dataAttributeInternal.DataCount > 1 && dataAttributeInternal.Branches.Count != dataObject.Branches.Count)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The Attribute Data Tree does not match the Objects Data Tree. Attributes are not assigned as expected");
                    }
                }
                GH_String bakeName = new GH_String();
                DA.GetData(2, ref bakeName);
                string bakename = bakeName.Value;

                bool overwrite = false;
                // An empty bake name means no tagging and no deletion of earlier bakes; otherwise
                // the name is trimmed before use.
                if (string.IsNullOrEmpty(bakename))
                {
                    overwrite = false;
                }
                else
                {
                    overwrite = true;
                    bakename = bakename.Trim();
                }

                // The list of objects to delete is gathered before any baking; overwrite is passed
                // by reference, so the final decision to delete uses whatever value the call
                // leaves.
                _delObjs = FrontUTFunctions.getObjectsToBeDeleted(bakename, ref overwrite);

      
                // Both trees are simplified the same way, so that object branch i and attribute
                // branch i refer to corresponding data.
                dataObject.Simplify(GH_SimplificationMode.CollapseAllOverlaps);
                dataAttributeInternal.Simplify(GH_SimplificationMode.CollapseAllOverlaps);
                int count = dataObject.DataCount;
                if (count.Equals(0))
                    return;
                var paths = dataObject.Paths;
                HashSet<string> createdLayers = new HashSet<string>();
                for (int i = 0; i < paths.Count; i++)
                {
                    List<Guid> bakedGroup = new List<Guid>();
                    GH_Path path = paths[i];
                    var branch = dataObject.get_Branch(path) as List<IGH_Goo>;

                    count = dataObject.DataCount;
                    if (count.Equals(0))
                        return;

                    var attList = new List<IGH_Goo>();
                    // Attribute branches are reused cyclically: with 5 object branches and 2
                    // attribute branches, branch 4 takes attribute branch 4 % 2 = 0.
                    count = dataAttributeInternal.DataCount;
                    if (!count.Equals(0))
                        attList = dataAttributeInternal.get_DataList(i % dataAttributeInternal.PathCount);

                    for (int j = 0; j < branch.Count; j++)
                    {
                        
                        if (branch[j] is IGH_Goo)
                        {


                            var goo = branch[j];
                            count = attList.Count;
                            if (!count.Equals(0))
                            {
                                // Items within a branch also cycle: with 3 attributes, item 4 uses
                                // attribute 4 % 3 = 1.
                                if (attList[j % attList.Count] != null)
                                {
                                    defaultAtt = new SelretoAttributes2(FrontUTFunctions.GetEfAtt2FromTrueGoo(attList[j % attList.Count]));
                                    var efLayer = new SelretoLayer();

                                    if (defaultAtt.Layer != null)
                                    {
                                        efLayer.CopyFromEfLayer(defaultAtt.Layer);
                                    }
                                    else
                                    {

                                        // Without a layer in the attributes, the layer of the
                                        // document's default object attributes is used.
                                        efLayer = new SelretoLayer(Rhino.RhinoDoc.ActiveDoc.Layers[Rhino.RhinoDoc.ActiveDoc.CreateDefaultAttributes().LayerIndex]);
                                    }


                                    int newLayerIndex = -1;

                                    // Only the first use of each layer name in this solve calls
                                    // addLayer with true; later items with the same name pass
                                    // false.
                                    if (createdLayers.Contains(efLayer.Name))
                                    {
                                        newLayerIndex = FrontUTFunctions.addLayer(efLayer, _rhinoDoc, false);
                                    }
                                    else
                                    {
                                        createdLayers.Add(efLayer.Name);
                                        newLayerIndex = FrontUTFunctions.addLayer(efLayer, _rhinoDoc, true);
                                    }

                                    // try apply layer name
                                    defaultAtt.Attributes.LayerIndex =newLayerIndex;
                                    // An index of -1 means addLayer returned no usable layer; the
                                    // object is still baked with that index.
                                    if (defaultAtt.Attributes.LayerIndex == -1)
                                    {
                                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                                            "The layer(name) already exists as a reference. Please rename it");
                                    }

                                    // try material applied
                                    defaultAtt.Attributes.MaterialIndex = FrontUTFunctions.findMaterialIndex(defaultAtt.Material, _rhinoDoc);
                                    // The material source becomes per-object only when a matching
                                    // material index was found; otherwise the existing source is
                                    // kept.
                                    if (defaultAtt.Attributes.MaterialIndex > -1)
                                        defaultAtt.Attributes.MaterialSource = ObjectMaterialSource.MaterialFromObject;
                                }
                            }
                            else
                            {
                                // With no attribute entries for this branch, the item goes to the
                                // document's current layer.
                                var layerIndex = _rhinoDoc.Layers.CurrentLayerIndex;

                                defaultAtt.Attributes.LayerIndex = layerIndex;
                            }


                            // Remove caches and bake names in order to overwrite potential ReBakes

                            string[] userTextKeys = defaultAtt.Attributes.GetUserStrings().AllKeys;
                            // Attributes copied from an earlier bake may carry cache or bake-name
                            // keys; setting each one to an empty string keeps old tags from
                            // marking the new object.
                            for (int k = 0; k < userTextKeys.Length; k++)
                            {
                                var userTextKey = userTextKeys[k];

                                // delete previous cache flag & name
                                if (userTextKey.Contains("Cache(") || userTextKey.Contains("BakeName(") || userTextKey.Contains("@BakeName"))
                                {
                                    defaultAtt.Attributes.SetUserString(userTextKey, "");
                                    continue;
                                }
                            }


                            if (!string.IsNullOrEmpty(bakename))
                            {
                                var nameKey = FrontUTFunctions.bakeTag(bakename);

                                // The tag value records where the item came from; for path {0;2}
                                // and item 3 it is "{0;2}(3)".
                                string nameValue = (path.ToString()) + "(" + j.ToString() + ")";


                                if (!string.IsNullOrEmpty(nameKey) & !string.IsNullOrEmpty(nameValue))
                                {
                                    defaultAtt.Attributes.SetUserString(nameKey, nameValue);


                                }

                            }

                            if (ExtKey.Count == ExtVal.Count)
                            {
                                for (int k = 0; k < ExtKey.Count; k++)
                                {
                                    if (!string.IsNullOrEmpty(ExtKey[k]) & !string.IsNullOrEmpty(ExtVal[k]))
                                        defaultAtt.Attributes.SetUserString(ExtKey[k], ExtVal[k]);
                                }
                            }
                            // Sets WireDensity to -1 on every baked object, whatever the supplied
                            // attributes held.
                            defaultAtt.Attributes.WireDensity = -1;


                            // Try to bake everything.
                            IGH_BakeAwareData data = EF_GH_Convert.InputToGeometricGoo(goo) as IGH_BakeAwareData;
                            Guid guidOut;
                         

                            data.BakeGeometry(_rhinoDoc, defaultAtt.Attributes, out guidOut);
               

                            // Ids are collected per branch so that, in group mode, each branch
                            // becomes its own group.
                            bakedGroup.Add(guidOut);
                            FrontUTFunctions.dealWithGBSimplify(guidOut);

                            continue;
                        }

                    }
                    if (groupObjects)
                    {
                        // One group is added for each branch that has been baked.
                        _rhinoDoc.Groups.Add(bakedGroup);
                    }
                }

                if (overwrite)
                {
                    // Deletion of earlier objects is not done here but scheduled to run after this
                    // solution.
                    RemovePreviousObjectsFromModel();
                }
            }
            catch (Exception e)
            {
                // A BlockException shows its own message as an error; any other exception becomes
                // a general warning and ends the bake at that item.
                var bexc = e as BlockException;
                if (bexc != null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, bexc.Message);
                }
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Something went wrong. Please double-triple check your data tree structures to see if they all line up");
                }

            }

            // Cleared after each run, success or failure, so the next solve needs a new trigger.
            ExternalActivate = false;
            // The Message output is always written, even after an exception.
            DA.SetDataList(0, messages);



        }

        #region nearestNeighborMatching

        private void RemovePreviousObjectsFromModel()
        {
            // Schedules a solution 5 milliseconds later with RemoveObjectsCallBack, which uses
            // _delObjs and _rhinoDoc as they are when it runs.
            var doc = Grasshopper.Instances.ActiveCanvas.Document;
            doc.ScheduleSolution(5, RemoveObjectsCallBack);
        }

        private void RemoveObjectsCallBack(GH_Document doc)
        {
            deleteObjects(_delObjs, ref _rhinoDoc);
        }

        private static void deleteObjects(List<RhinoObject> delObjs, ref RhinoDoc doc)
        {
            if (delObjs != null)
            {
                foreach (var r in delObjs)
                {
                    // Each object is shown and unlocked before Delete, so that hidden or locked
                    // objects from the earlier bake are removed as well.
                    doc.Objects.Show(r, true);
                    doc.Objects.Unlock(r, true);
                    doc.Objects.Delete(r, false);
                }
                delObjs = new List<RhinoObject>();
            }
         }

        #endregion
        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                // Icon taken from the project's embedded resources.
                return Selreto.Properties.Resources.BakeAtt;
            }
        }

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid
        {
            // Fixed id used to find this component in saved files.
            get { return new Guid("{772378d0-45f9-40a5-875a-8dff08bfe315}"); }
        }
    }
}
