/*
 * Grasshopper component that turns every .3dm file in a folder matching a name pattern into a
 * block definition and outputs one block per file. SolveInstance checks the inputs, then reads
 * each matching file with File3dm unless the shared EF_InstanceDefinitionTable already holds a
 * definition of that name for this document without its overwrite flag. Each object's geometry and
 * attributes are copied into index-aligned lists. Nested instance references become their own
 * definitions, wrapped as SelretoBlock. RemovedFromDocument later drops every table entry whose
 * creatorId matches this component's InstanceGuid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Selreto.Block
{
    public class Component_ImportBlock : EF_Component
    {
        /// <summary>
        /// Read only by importBlock, where it decides whether the freshly inserted instance is
        /// deleted after the -Insert command.
        /// </summary>
        private bool deleteImport = true;

        public Component_ImportBlock()
            : base("Import Linked Block (R6)", //Nickname
                "InLnkBlock (R6)", //Description
                "Import Linked Blocks by File Name. Output can be Tansformed using regular Grasshopper component and baked with Grasshopper Bake operation and Selreto Bake Component.", //TooltipDescription
                "Selreto (R6)", "05 Block")
        {
        }

        //Setup Input Parameters
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Path of Folder", "F", "Specify the folder path", GH_ParamAccess.item);
            // The "*" default becomes "*.3dm" further down, so an unconnected name input matches
            // every .3dm file in the folder.
            pManager.AddTextParameter("Block Name (File Name)", "N", "Specify the Block name", GH_ParamAccess.item, "*");
            // With the WorldXY default the PlaneToPlane transform applied to each output block is
            // the identity.
            pManager.AddPlaneParameter("Source Plane", "P", "Specify the target plane for orientation. Similar to B in Orient command.", GH_ParamAccess.item, Plane.WorldXY);
        }

        //Setup Output parameters
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            // List output with one entry per matched file; an entry is null where creating the
            // definition threw a BlockException.
            AddParameter<Param_Block>(pManager, "Block", "B", "Imported Block", GH_ParamAccess.list);
        }

        //This adds information to components drop down menu
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            Menu_AppendItem(menu, "Update Component", ComponentUpdate).ToolTipText = "Update component when the Rhino context has changed and you wish to re-reference the appropriate objects";
        }

        protected virtual void ComponentUpdate(object sender, EventArgs e)
        {
            // Expiring with recompute re-runs SolveInstance, which re-reads the table and files;
            // RedrawAll refreshes the canvas afterwards.
            ExpireSolution(true);
            Grasshopper.Instances.RedrawAll();
        }

        //Solver Code
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // set input variables
            string folderPath = "";
            // A missing input ends the solve here without setting any output, unlike the later
            // error cases, which set an empty list.
            if (!DA.GetData(0, ref folderPath)) return;
            string blockName = "";
            if (!DA.GetData(1, ref blockName)) return;
            Plane sourcePlane = new Plane();
            if (!DA.GetData(2, ref sourcePlane)) return;

            folderPath = folderPath.Trim();
            if (folderPath.Length > 0)
            {
                // Only one trailing backslash is removed, so "C:\Blocks\" becomes "C:\Blocks"; the
                // path is later passed on as folderPath plus a single backslash.
                char lastChar = folderPath.ToCharArray(folderPath.Length - 1, 1)[0];
                if (lastChar == '\\') folderPath = folderPath.Substring(0, folderPath.Length - 1);//cleaning folder path characters
            }

            List<SelretoBlock> blocks = new List<SelretoBlock>();
            // The test matches ".3dm" anywhere in the folder string, not only at its end.
            if (folderPath.Contains(".3dm"))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, string.Format("Folder name {0} should not include .3dm extension", folderPath));
                DA.SetDataList(0, blocks);
                return;
            }
            if (!Directory.Exists(folderPath))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, string.Format("Folder {0} does not exist",folderPath));
                DA.SetDataList(0, blocks);
                return;
            }
            // "Chair" becomes "Chair.3dm" and "*" becomes "*.3dm"; a name already containing
            // ".3dm" is used unchanged as the search pattern.
            if (!blockName.Contains(".3dm")) blockName = blockName + ".3dm";//adding .3dm if not present
            // The name is a wildcard pattern searched only in the folder itself, not in
            // subfolders.
            var filesInFolder = Directory.GetFiles(folderPath, blockName, SearchOption.TopDirectoryOnly);
            if (filesInFolder.Length == 0){
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, string.Format("Folder {0} contains no files that match file name {1}", folderPath, blockName));
                DA.SetDataList(0, blocks);
                return;
            }
            //after initial error checks set global install def overwrite to true for first iteration, to enable user to overwrite
            if (DA.Iteration == 0) EF_InstanceDefinitionTable.EnableOverwriteAll();
            foreach (var importPath in filesInFolder)
            {
                // Drops any returned path whose extension is not exactly ".3dm"; the comparison is
                // case-sensitive.
                if (Path.GetExtension(importPath) == ".3dm"){
                    string impName = Path.GetFileNameWithoutExtension(importPath);
                
                    GH_Document ghDocument = OnPingDocument();
                    // Lookup is keyed by file name and the owning Grasshopper document, so the
                    // same file can be cached separately per document.
                    EF_InstanceDefinition idef = EF_InstanceDefinitionTable.Find(impName,ghDocument.DocumentID); //get linked block 
                    List<IGH_GeometricGoo> objectsGoo = new List<IGH_GeometricGoo>(); //clean Rhin geometry expose
                    List<SelretoAttributes2> newObjectsAttr = new List<SelretoAttributes2>(); //clean rhinoobjectattributes

                    // When a cached definition exists without overwrite, reading is skipped and
                    // the empty lists are handed to AddInstanceDefinition below.
                    if (idef == null || idef.overwriteGhDef) /*if new definition or overwrite = true import objects*/
                    {
                        //Read 3dm
                        Rhino.FileIO.File3dm model = Rhino.FileIO.File3dm.Read(importPath); 
                        foreach (Rhino.FileIO.File3dmObject o in model.Objects)
                        {
                            // Objects that belong to a definition are not imported at top level;
                            // they are reached only through the nested-reference branch.
                            if (!o.Attributes.IsInstanceDefinitionObject){ /*cannot have nested definition table*/

                                var goo = o.Geometry.ToGeometricGoo(); /* convert geometry to Gh goo */
                                Rhino.DocObjects.ObjectAttributes att = o.Attributes;
                                SelretoAttributes2 attr = new SelretoAttributes2(); //convert rhino attributes to attributes exposible to GH
                                attr.ShallowCopyFromAttributes(att); // do a shall copy, this only does shal copy, layer attribute index reference to user created layers will be lost
                                
                                // The layer is looked up in the file's own layer table by the
                                // object's index and stored on the exposed attributes.
                                attr.Layer = new SelretoLayer(model.AllLayers.FindIndex(att.LayerIndex)); 
                                // Reset only after the layer has been captured into attr.Layer,
                                // which keeps the file's layer index out of the exposed
                                // attributes.
                                att.LayerIndex = -1; // to avoid exposed layer conflicts 
                                if (o.Geometry.ObjectType == Rhino.DocObjects.ObjectType.InstanceReference) //SUB BLOCKS
                                {
                                    //we found sub blocks
                                    Rhino.Geometry.InstanceReferenceGeometry ins = o.Geometry as Rhino.Geometry.InstanceReferenceGeometry;
                                    // Requires the referenced definition to be in the same file's
                                    // table; its member ids are then resolved back to file
                                    // objects.
                                    var insDef = model.AllInstanceDefinitions.First(a => a.Id == ins.ParentIdefId); //IDef of the Instance Reference we are importing
                                    var ids = insDef.GetObjectIds();    // collect IDs to reference objects
                                    List<IGH_GeometricGoo> goos = new List<IGH_GeometricGoo>();
                                    List<SelretoAttributes2> attrs = new List<SelretoAttributes2>();
                                    foreach (var id in ids) /*referencing each object by id because further references*/
                                    {
                                        var objRef = model.Objects.First(a => a.Attributes.ObjectId == id);
                                        goos.Add(objRef.Geometry.ToGeometricGoo());
                                        SelretoAttributes2 attr2 = new SelretoAttributes2();
                                        attr2.ShallowCopyFromAttributes(objRef.Attributes);
                                        attrs.Add(attr2);
                                        
                                    }

                                    // Registers the nested definition under its own name with this
                                    // component as creator, so RemovedFromDocument also clears it.
                                    idef =  EF_InstanceDefinitionTable.AddInstanceDefinition(goos,attrs,insDef.Name, Plane.WorldXY, InstanceGuid, ghDocument.DocumentID,folderPath + @"\");

                                    // The sub-block keeps the reference's own transform, so it
                                    // stays where it was placed inside the file.
                                    SelretoBlock b2 = new SelretoBlock(idef, ins.Xform, ins); 
                                    objectsGoo.Add(b2);
                                    
                                }
                                else
                                    objectsGoo.Add(o.Geometry.ToGeometricGoo());

                                // Added in both branches, so attributes stay index-aligned with
                                // objectsGoo.
                                newObjectsAttr.Add(attr); //converting to expose att
                            }
                        }
                    }
                    try
                    {
                        // The per-file definition is named after the file and based on WorldXY;
                        // the creator id ties it to this component instance.
                        idef = EF_InstanceDefinitionTable.AddInstanceDefinition(objectsGoo, newObjectsAttr, Path.GetFileNameWithoutExtension(importPath), Plane.WorldXY, InstanceGuid, ghDocument.DocumentID, folderPath + @"\");
                        idef.imported = true;
                        // For a source plane whose origin is (10,0,0) and whose axes match
                        // WorldXY, the block is moved 10 units along X.
                        blocks.Add(new SelretoBlock(idef, Transform.PlaneToPlane(Plane.WorldXY, sourcePlane)));
                    }
                    catch (BlockException ex)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, ex.Message);
                        // The null placeholder keeps the output count equal to the number of
                        // matched files.
                        blocks.Add(null);
                    }
                }
            }
            DA.SetDataList(0, blocks);
        }
       
        /// <summary>
        /// Drives Rhino's command line: it inserts the file as a block at the origin with scale 1
        /// and rotation 0, optionally selects and deletes that insertion, then updates the linked
        /// definition through -Blockmanager, and returns a text report.
        /// </summary>
        private string importBlock(string filePath)
        {
            string report = "";
            // Quotes are added so that paths and names containing spaces reach the command line as
            // one argument.
            string newPath  = "\"" + filePath + "\"";
            string blockName = "\"" + Path.GetFileNameWithoutExtension(filePath) + "\"";

            Rhino.RhinoApp.RunScript(" -Insert " + newPath + " B 0,0,0 1 0", true);
            report = filePath + " imported as block: " + Path.GetFileNameWithoutExtension(filePath);
            if (deleteImport)
            {
                Rhino.RhinoDoc.ActiveDoc.Objects.UnselectAll();
                Rhino.RhinoApp.RunScript(" SelLast ", true);
                Rhino.RhinoApp.RunScript(" Delete ", true);
            }
            Rhino.RhinoApp.RunScript(" -Blockmanager  P "+ blockName + " P  i  U " + newPath + " P  i  enter  enter " , true);

            return report;
        }

        //this remove from document function will remove instance defintion when component is removed from document
        public override void RemovedFromDocument(GH_Document document)
        {
            // Iterates backwards so that RemoveAt does not shift entries that have not been
            // visited yet.
            for (int i = EF_InstanceDefinitionTable.InstanceDefinitions.Count - 1; i >= 0; i--)
            {
                if (EF_InstanceDefinitionTable.InstanceDefinitions[i].creatorId == this.InstanceGuid)
                {
                    EF_InstanceDefinitionTable.InstanceDefinitions.RemoveAt(i);
                }
            }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.Selreto_ImportBlocks;
            }
        }

        public override Guid ComponentGuid
        {
            // A fixed id that identifies this component type in saved Grasshopper files; changing
            // it would stop existing files from finding the component.
            get { return new Guid("{44088360-bfb8-4431-bbab-3fd8275dd871}"); }
        }
    }
}
