/*
 * Writes Grasshopper geometry, with attributes for each object, into a File3dm that is saved to
 * disk rather than added to the active Rhino document. SolveInstance checks whether baking is
 * requested, then walks the simplified geometry tree branch by branch. It pairs each item with an
 * attribute item by wrapping the branch and item indexes, and tags the item with user strings.
 * Each object's document layer index is renumbered to a compact file layer index through
 * outLayerMap. AddLayersToFile3dm then copies those layers and their parents into the file in the
 * same order before the write. Layers created in the active document only to obtain an index are
 * deleted again after writing.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Collections;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.FileIO;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Selreto.Component.Attributes
{
    /// <summary>
    /// Provides a Grasshopper Component for baking Rhino geometry to an external file with attributes. 
    /// </summary>
    public class BakeToFile : EF_ButtonComponent
    {
        /// <summary>
        /// Override Hide feature to allow for a new tool to be hidden from GH menu. 
        /// </summary>
        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.hidden;
            }
        }
        /// <summary>
        /// Extra user-string pairs written onto every baked object. Pairs are used only when both
        /// lists have the same length, and a pair is skipped when its key or value is empty.
        /// </summary>
        public List<string> ExtKey = new List<string>() { };
        public List<string> ExtVal = new List<string>() { };

        /// Constructor. 
        public BakeToFile() :
            base(
                "Bake to File (R6)",
                "BakeToFile (R6)",
                "Bake objects to external Rhino file",
                "Selreto (R6)",
                "06 Bake"
                )
        {
        }
        /// <summary>
        /// Adds a checkable menu item whose tick mirrors the stored "groupObject" value, which
        /// defaults to false.
        /// </summary>
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            GH_DocumentObject.Menu_AppendSeparator(menu);

            GH_DocumentObject.Menu_AppendItem(menu, "Group Objects in Same Branch", Group_Clicked, true, GetValue("groupObject", false));
        }
        /// <summary>
        /// The undo event is recorded before the stored value is flipped, so the toggle can be
        /// undone. Expiring the solution then makes the component recompute with the new setting.
        /// </summary>
        private void Group_Clicked(Object sender, EventArgs e)
        {
            RecordUndoEvent("group mode");
            SetValue("groupObject", !GetValue("groupObject", false));
            this.ExpireSolution(true);
        }
        /// <summary>
        /// SolveInstance reads every input by name except BakeName, which it reads by index 2, so
        /// reordering these registrations changes what that read returns. Geometry and Bake stay
        /// required, and Bake defaults to false.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Geometry", "G", "Geometry to bake", GH_ParamAccess.tree);
            pManager.AddGenericParameter("Attributes", "A", "Attributes to assign to baked geometry", GH_ParamAccess.tree);
            pManager.AddTextParameter("BakeName", "N", "If specified, all objects that were previously baked with the same Bake Name will be deleted!", GH_ParamAccess.item);
            pManager.AddTextParameter("File Path", "F", "File Path to save exported objects. Must be a .3dm file.", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Bake", "B", "Activate. Bake all objects to Rhino", GH_ParamAccess.item, false);

            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Message", "S", "Status Message", GH_ParamAccess.list);
        }
        /// <summary>
        /// Returns early when baking is not requested or no file path arrives; those returns happen
        /// before undo recording is touched and leave the Message output unset. Returns inside the
        /// try block still pass through the finally clause, which switches undo recording back on.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            bool groupObjects = GetValue("groupObject", false);
            List<string> messages = new List<string>();

            //Bake Component =========================================
            bool bake = false;
            // When ButtonActivate() returns false, the Bake input decides, and a missing or false
            // value ends the solve.
            if (!ButtonActivate())
            {
                bake = false;
                if (!DA.GetData("Bake", ref bake))
                    return;
                if (bake == false)
                    return;
            }

            // Runs only on the first iteration of a solve, not once per data item.
            if (DA.Iteration == 0)
            {
                EF_InstanceDefinitionTable.EnableOverwriteAllRh();
            }

            File3dm file = new File3dm();

            string modelPath = null;
            if (!DA.GetData("File Path", ref modelPath))
                return;

            // A path with no extension gets ".3dm" appended, so "out/model" becomes
            // "out/model.3dm". The next comparison is case-sensitive, so "model.3DM" raises the
            // error, and the error does not stop the bake.
            if (string.IsNullOrEmpty(Path.GetExtension(modelPath)))
                modelPath += ".3dm";
            if (Path.GetExtension(modelPath) != ".3dm")
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The output path must be a .3dm file");

            // Layers are added to and deleted from the active document during the bake. Undo
            // recording is switched off for this and switched back on whenever the try block is
            // left.
            doc.UndoRecordingEnabled = false;
            try
            {
                // File.Open uses FileMode.OpenOrCreate, so a path that does not exist yet is
                // created as an empty file by this check.
                if (IsFileLocked(modelPath))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"File Export Error. The file: {modelPath} is locked or in use.");
                    return;
                }

                SelretoAttributes att = new SelretoAttributes();
                SelretoAttributes objAtt = new SelretoAttributes();
                GH_Structure<IGH_Goo> AttTree = new GH_Structure<IGH_Goo>();
                GH_Structure<IGH_Goo> GeomTree = new GH_Structure<IGH_Goo>();

                if (!DA.GetDataTree("Geometry", out GeomTree))
                {
                    return;
                }

                // The in-place Simplify below works on objsTree, the duplicate, and not on
                // GeomTree.
                var objsTree = GeomTree.Duplicate();

                // A missing Attributes input leaves an empty tree, which later sends every object
                // to the active document's current layer. The mismatch warning fires only with
                // more than one attribute item, since a single item wraps onto every object
                // anyway.
                if (!DA.GetDataTree("Attributes", out AttTree))
                {
                    AttTree = new GH_Structure<IGH_Goo>();
                }
                else if (AttTree.DataCount>1 &&
                    (AttTree.Branches.Count != objsTree.Branches.Count))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The Attribute Data Tree does not match the Objects Data Tree. Attributes are not assigned as expected");
                }

                // BakeName is read by input index 2; with no value the pre-constructed GH_String
                // is kept.
                GH_String BakeName = new GH_String();
                DA.GetData<GH_String>(2, ref BakeName);

                string UT_BakeName=BakeName.Value;
                bool FlagDelete = false;

                // A non-empty name is trimmed, so " A " is both matched and tagged as "A".
                // FlagDelete records whether a name was given before it is passed by reference.
                if (string.IsNullOrEmpty(UT_BakeName))
                {
                    FlagDelete = false;
                }
                else
                {
                    FlagDelete = true;
                    UT_BakeName = UT_BakeName.Trim();
                }
                FrontUTFunctions.getObjectsToBeDeleted(UT_BakeName, ref FlagDelete);

                // Branch index b is used on both trees, so both are simplified with the same mode.
                // After simplification, an empty geometry tree ends the solve without writing a
                // file.
                objsTree.Simplify(GH_SimplificationMode.CollapseAllOverlaps);
                AttTree.Simplify(GH_SimplificationMode.CollapseAllOverlaps);
                if (objsTree.DataCount.Equals(0))
                    return;

                var BranchList= objsTree.Paths;
                var listLayerIndex = new List<int>();
                // layerCount is the layer count before any layer is added during the bake, so
                // indexes at or above it mark layers created in this solve. outLayerMap maps a
                // document layer index to a file layer index in first-use order.
                int layerCount = doc.Layers.Count;
                var outLayerMap = new Dictionary<int, int>();

                for (int b=0; b<=BranchList.Count-1; b++)
                {
                    GH_Path BranchPath = BranchList[b];
                    if (!objsTree.DataCount.Equals(0))
                    {
                        List<IGH_Goo> objsList = (List<IGH_Goo>)objsTree.get_Branch(BranchPath);
                        List<IGH_Goo> attList = new List<IGH_Goo>();

                        if(!AttTree.DataCount.Equals(0))
                        {
                            // Attribute branches wrap by position, not by path. For example, with
                            // 5 object branches and 2 attribute branches, object branch 4 takes
                            // attribute branch 4 % 2 = 0.
                            attList= AttTree.get_DataList(b% AttTree.PathCount);
                        }

                        for (int o = 0; o <= objsList.Count - 1; o++)
                        {
                            // Null items are skipped but keep their index o, so later items still
                            // get their attribute by original position and a bake tag with their
                            // original index.
                            if (objsList[o] != null)
                            {
                                IGH_Goo obj_info = objsList[o];

                                int LayerIndex;
                                // START: check if the attribute tree is null then check if each item is null as well

                                if (!attList.Count.Equals(0))
                                {
                                    // Items wrap the same way, so one attribute in a branch
                                    // applies to every object in it. A null attribute item leaves
                                    // att holding the values copied for the previous object,
                                    // because att lives outside both loops; any other starts fresh.
                                    if (attList[o% attList.Count] != null)
                                    {
                                        // The edits below (layer index, user strings, wire
                                        // density) land on this new att, not on objAtt.
                                        attList[o % attList.Count].CastTo<SelretoAttributes>(out objAtt);
                                        att = new SelretoAttributes();
                                        att.CopyFromAttributes(objAtt);

                                        SelretoLayer newLayer = new SelretoLayer();
                                        newLayer.CopyFromEfLayer(objAtt.Layer);
                                        // A layer created in the active document only to obtain
                                        // an index is deleted again after the file is written; a
                                        // layer that was already there, or -1, is not tracked.
                                        int colorLayerIndex = FrontUTFunctions.addLayer(newLayer, doc, false);
                                        att.LayerIndex = colorLayerIndex;
                                        if(colorLayerIndex>=layerCount)
                                        listLayerIndex.Add(colorLayerIndex);
                                    }//if attList is null
                                }
                                else
                                {
                                    // With no attribute items at all, every object goes on the
                                    // document's current layer. att otherwise keeps whatever it
                                    // already holds, starting from a fresh SelretoAttributes.
                                    int currentLayerIndex= doc.Layers.CurrentLayerIndex;
                                    att.LayerIndex = currentLayerIndex;
                                }
                                //END   : check if the attribute tree is null then check if each item is null as well

                                string[] userStringList = att.GetUserStrings().AllKeys;
                                // Values under any key containing "Cache(", "BakeName(" or
                                // "@BakeName" are blanked, so tags copied from the input
                                // attributes are not carried into the file. The tag for the
                                // current bake is set after this loop.
                                for (int j = 0; j < userStringList.Length; j++)
                                {
                                    string atKey = userStringList[j];
                                    if (atKey.Contains("Cache(") || atKey.Contains("BakeName(")|| atKey.Contains("@BakeName"))
                                        att.SetUserString(atKey, "");
                                }

                                if (!string.IsNullOrEmpty(UT_BakeName))
                                {
                                    string BakeNameKey = FrontUTFunctions.bakeTag(UT_BakeName);
                                    // The tag value is the branch path plus the item index: item 2
                                    // of branch {0;1} gives "{0;1}(2)".
                                    string BakeNameVal = BranchPath.ToString() + "(" + o.ToString() + ")";
                                    if (!string.IsNullOrEmpty(BakeNameKey) && !string.IsNullOrEmpty(BakeNameVal))
                                        att.SetUserString(BakeNameKey, BakeNameVal);
                                }

                                if (ExtKey.Count == ExtVal.Count)
                                {
                                    for (int e = 0; e < ExtKey.Count; e++)
                                    {
                                        if (!string.IsNullOrEmpty(ExtKey[e]) && !string.IsNullOrEmpty(ExtVal[e]))
                                            att.SetUserString(ExtKey[e], ExtVal[e]);
                                    }
                                }

                                // Set on every object before writing, whatever the input
                                // attributes held.
                                att.WireDensity = -1;

                                var obj_geo = EF_GH_Convert.InputToGeometricGoo(obj_info);
                                // File layer indexes are handed out in first-use order: objects on
                                // document layers 7, 3, 7 get file layers 0, 1, 0, and the map
                                // becomes {7:0, 3:1}. The document index is restored after writing
                                // because the map is keyed by document index and att can be reused
                                // for the next object.
                                if (!outLayerMap.ContainsKey(att.LayerIndex))
                                    outLayerMap.Add(att.LayerIndex, outLayerMap.Count);
                                int docLayerIndex = att.LayerIndex;
                                att.LayerIndex = outLayerMap[att.LayerIndex];
                                AddGooObjectToFile(obj_geo, att, file);
                                att.LayerIndex = docLayerIndex;
                            }
                        }
                    }
                }

                // Keys are passed in the map's insertion order. That order must match the numbers
                // written on the objects above, since file layer i has to be document layer
                // keys[i].
                AddLayersToFile3dm(file, outLayerMap.Keys.ToArray());

                string exportMessage = string.Empty;
                // WriteWithLog writes version 5 and puts its log in exportMessage. The temporary
                // layers are deleted only after this call, because AddLayersToFile3dm read them
                // from the active document.
                file.WriteWithLog(modelPath, 5, out exportMessage);

                foreach(int index in listLayerIndex)
                {
                    doc.Layers.Delete(index, true);
                }
            }
            catch (Exception ex)
            {
                // SelretoException carries a specific reason, such as unsupported blocks or
                // angular dimensions, and is shown as an error.
                if (ex is SelretoException elexEx)
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, elexEx.Message);
                else
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    "Something went wrong. Please double-triple check your data tree structures to see if they all line up");
            }
            finally
            {
                doc.UndoRecordingEnabled = true;
            }
            DA.SetDataList(0, messages);
        }
        /// <summary>
        /// Rewrites each file object's layer index through map. An index missing from map throws
        /// KeyNotFoundException, so map must cover every layer used in the file.
        /// </summary>
        public void ReassignLayerIndex(File3dm file, Dictionary<int, int> map)
        {
            foreach (var c in file.Objects)
            {
                int originalLayerIndex = c.Attributes.LayerIndex;
                int mappedLayer = map[originalLayerIndex];
                var att = c.Attributes;
                att.LayerIndex = mappedLayer;
            }
        }
        /// <summary>
        /// Returns true whenever the file cannot be opened for exclusive read-write access, for any
        /// reason, including a missing folder or denied permission, not only a lock held by another
        /// process.
        /// </summary>
        public bool IsFileLocked(string filename)
        {
            bool Locked = false;
            try
            {
                FileStream fs =
                    File.Open(filename, FileMode.OpenOrCreate,
                    FileAccess.ReadWrite, FileShare.None);
                fs.Close();
            }
            catch (Exception)
            {
                Locked = true;
            }
            return Locked;
        }
        /// <summary>
        /// Returns an empty string when the folder exists or can be created and the extension is
        /// exactly ".3dm". Otherwise it returns a message, and the extension message replaces any
        /// folder message.
        /// </summary>
        private string EnsureFilePath(string filePath)
        {
            string message = "";
            // Ensure directory
            string directory = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                try
                {
                    Directory.CreateDirectory(directory);
                }
                catch
                {
                    message = "folder " + directory + " could not be created. Try setting a local folder.";
                }
            }

            //validate extension 
            if (Path.GetExtension(filePath) != ".3dm")
                message = "File extension should be 3dm. Make sure the file name end with .3dm";
            return message;
        }
        /// <summary>
        /// Copies the given document layers and all their ancestors into the file. The set starts
        /// with the passed layers in their given order, so they take file indexes 0 to n-1,
        /// matching SolveInstance; ancestors not already passed follow. For "A::B::C" the loop adds
        /// "A" and "A::B", and the last level is skipped because it is the layer itself.
        /// </summary>
        private Dictionary<int, int> AddLayersToFile3dm(File3dm file, int[] layers)
        {
            Dictionary<int, int> outLayerMap = new Dictionary<int, int>();

            HashSet<int> allLayersIndex = new HashSet<int>();
            foreach (int layer in layers)
                allLayersIndex.Add(layer);

            foreach (int layer in layers)
            {
                string[] hierarchyNames = RhinoDoc.ActiveDoc.Layers[layer].FullPath.Split(new string[1] { "::" }, StringSplitOptions.RemoveEmptyEntries);
                if (hierarchyNames.Length != 0)
                {
                    string FPath = string.Empty;
                    FPath = hierarchyNames[0];
                    // For a one-level path this finds the layer itself, and the set ignores it as
                    // a duplicate.
                    allLayersIndex.Add(RhinoDoc.ActiveDoc.Layers.FindByFullPath(FPath, -1));
                    for (int i = 1; i < hierarchyNames.Length; i++)
                    {
                        FPath = FPath + "::" + hierarchyNames[i];
                        if (i != hierarchyNames.Length - 1)
                        {
                            allLayersIndex.Add(RhinoDoc.ActiveDoc.Layers.FindByFullPath(FPath, -1));
                        }
                    }
                }
            }

            int lc = 0;
            foreach (int ind in allLayersIndex)
            {
                file.AllLayers.Add(RhinoDoc.ActiveDoc.Layers[ind]);
                outLayerMap.Add(ind, lc);
                lc++;
            }
            return outLayerMap;

        }
        /// <summary>
        /// Calls Delete again on every layer in the table that is flagged IsDeleted.
        /// </summary>
        private void CleanLayerTable(RhinoDoc doc)
        {
            var layers=doc.Layers;
            foreach (var l in layers)
            {
                if (l.IsDeleted)
                    doc.Layers.Delete(l.Index, true);
            }

        }
        /// <summary>
        /// Dispatches by the full runtime type name, for example "Rhino.Geometry.Leader". Any name
        /// containing "Leader" goes to AddLeader together with the original goo.
        /// </summary>
        private Guid AddGooObjectToFile(IGH_Goo goo, ObjectAttributes att, File3dm file)
        {
            
            GeometryBase geo = EF_GH_Convert.ToGeometryBase(goo);
            string type = geo.GetType().ToString();
            Guid guid= Guid.Empty;

            // Leaders are handled separately because their points come from the SelretoLeader
            // goo, not from the geometry.
            if (type.Contains("Leader"))
            {
                guid = AddLeader(goo, att, file);
            }else
                guid = AddObjectToFile(geo, att, file );

            return guid;
        }
        /// <summary>
        /// Bold and italic are passed as false, so only the face name carries over from the text's
        /// font.
        /// </summary>
        private Guid AddTextEntity(GeometryBase geo, ObjectAttributes att, File3dm file)
        {
            TextEntity txt= geo as TextEntity;
            var guid=file.Objects.AddText(txt.PlainText, txt.Plane, txt.TextHeight, txt.Font.FaceName,false,false, txt.Justification,att);
            return guid;
        }
        /// <summary>
        /// Each SelretoLeader point is remapped into the leader plane's coordinates and only X and
        /// Y are kept, so a point's offset along the plane normal is dropped. A goo that does not
        /// convert to a Leader yields Guid.Empty, and nothing is written.
        /// </summary>
        private Guid AddLeader(IGH_Goo goo, ObjectAttributes att, File3dm file)
        {
            SelretoLeader efLeader = goo as SelretoLeader;
            Leader leader = EF_GH_Convert.ToGeometryBase(goo) as Leader;
            if (leader == null)
                return Guid.Empty;
            Point2d[] pts2d = new Point2d[efLeader.pts.Length];

            for (int i = 0; i < efLeader.pts.Length; i++)
            {
                Point3d pt2d;
                leader.Plane.RemapToPlaneSpace(efLeader.pts[i], out pt2d);
                pts2d[i] = new Point2d(pt2d.X, pt2d.Y);
            }
            Guid guid = file.Objects.AddLeader(leader.PlainText, leader.Plane, pts2d, att);
            return guid;
        }
        /// <summary>
        /// Branch order matters because matching is by substring of the full type name.
        /// "NurbsCurve" matches "Curve" and "PlaneSurface" matches "Surface"; the "Point" test
        /// excludes "PointCloud", so point clouds reach their own branch further down. Angular
        /// dimensions and instance references throw SelretoException, which SolveInstance reports
        /// as an error, and unmatched types return Guid.Empty.
        /// </summary>
        private Guid AddObjectToFile(GeometryBase geo, ObjectAttributes att, File3dm file)
        {
            string type = geo.GetType().ToString();
            Guid guid= Guid.Empty;

            if (type.Contains("Curve"))
                guid =  file.Objects.AddCurve(geo as Curve, att);

            else if (type.Contains("Brep"))
                guid = file.Objects.AddBrep(geo as Brep, att);

            else if (type.Contains("Surface"))
                guid = file.Objects.AddSurface(geo as Surface, att);

            else if (type.Contains("Point") && !type.Contains("PointCloud"))
                guid = file.Objects.AddPoint((geo as Rhino.Geometry.Point).Location, att);

            else if (type.Contains("LinearDimension"))
                guid = file.Objects.AddLinearDimension(geo as LinearDimension, att);

            else if (type.Contains("AngularDimension"))
                throw new SelretoException("Adding Angular Dimensions is not available for file3dm class. Use Export component.");

            else if (type.Contains("Mesh"))
                guid = file.Objects.AddMesh(geo as Mesh, att);

            else if (type.Contains("TextDot"))
                guid = file.Objects.AddTextDot(geo as TextDot, att);

            else if (type.Contains("PointCloud"))
                guid = file.Objects.AddPointCloud(geo as PointCloud, att);

            else if (type.Contains("Hatch"))
                guid = file.Objects.AddHatch(geo as Hatch, att);

            else if (type.Contains("Extrusion"))
                guid = file.Objects.AddExtrusion(geo as Extrusion, att);
            else if (type.Contains("Instance"))
                throw new SelretoException("Adding Blocks is not available in file3dm class. Use Export component.");
            else if (type.Contains("TextEntity"))
                guid = AddTextEntity(geo, att, file);


            else
                return Guid.Empty;

            return guid;
        }
        /// <summary>
        /// Compares only how many user-string keys the two attribute sets hold, so {a:1} and {b:2}
        /// count as equal.
        /// </summary>
        private bool compareAttributesUT(ObjectAttributes att, ObjectAttributes bakeAtt)
        {
            var bakeUT = bakeAtt.GetUserStrings();
            var objUT = att.GetUserStrings();
            if (bakeUT.Keys.Count != objUT.Keys.Count)
                return false;

            return true;
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.BakeToFile;
            }
        }

        /// <summary>
        /// Grasshopper identifies this component in saved definitions by this value, so changing it
        /// stops existing files from finding the component.
        /// </summary>
        public override Guid ComponentGuid
        {
            get
            {
                return new Guid("{afd4f1ea-d9a7-43e5-b245-6dc4cc7558a7}");
            }
        }

    }
}
