/*
 * A Grasshopper component that exports Rhino objects to one file by running the scripted _-Export
 * command. It runs only when the button fires or the Export toggle is true. Each object is copied
 * with a transform from its plane to WorldXY, and only those copies are selected and exported with
 * the quoted path and an optional scheme. After the script finishes, the copies are deleted, the
 * undo and redo records are cleared, and status lines are written to the Message output.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.Documentation;

using System.IO;
using WinForms = System.Windows.Forms;

namespace Selreto
{
    public class exportDWG4_OBSOLETE : EF_ButtonComponent
    {

        /// <summary>
        /// The quote wraps the file path and the scheme in the command string, so spaces inside
        /// them don't split the command-line arguments.
        /// </summary>
        private const String quote = "\""; // The double quote character
        /// <summary>
        /// Each implementation of GH_Component must provide a public
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear, 
        /// Subcategory the panel. If you use non-existing tab or panel names, 
        /// new tabs/panels will automatically be created.
        /// </summary>
        /// 
        /// 
        public override GH_Exposure Exposure => GH_Exposure.hidden | GH_Exposure.obscure;
        /// <summary>
        /// The base arguments are name, nickname, description, tab "Selreto" and panel
        /// "Annotations".
        /// </summary>
        public exportDWG4_OBSOLETE()
          : base("Export objects", "Export",
              "Export Objects from Rhino. Each tree branch will be output as one file. Objects have to be in the active Rhino model and can not be from a " +
              "referenced model",
              "Selreto", "Annotations")
        { }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Folder Path", "F", "Folder to save exported objects", GH_ParamAccess.item);
            pManager.AddTextParameter("File Name", "N", "Exported file name.", GH_ParamAccess.item);
            pManager.AddTextParameter("File Extension", "E", "Extension of file will determine the output file format", GH_ParamAccess.item, ".3dm");
            AddParameter<Param_Guid>(pManager, "Rhino Objects", "ID", "Rhino objects to export", GH_ParamAccess.list);
            pManager.AddPlaneParameter("Axis System", "P", "Plane that defines Axis System. If omitted, worldXY will be used", GH_ParamAccess.list, Plane.WorldXY);
            pManager.AddTextParameter("Export Scheme", "S", "Export Scheme. If omitted, the last used scheme will be used", GH_ParamAccess.item);

            pManager.AddBooleanParameter("Export", "A", "Activate component. Do not use a button but rather a toggle for this input", GH_ParamAccess.item, false);
            // Marking ids, planes and scheme optional only stops Grasshopper flagging them, and
            // SolveInstance still returns when no ids arrive.
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;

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
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Without a button press the Export input must be true, otherwise the solve returns
            // and writes no output.
            if (!ButtonActivate())
            {
                Boolean active = false;
                if (!DA.GetData("Export", ref active)) { return; }
                if (!active) { return; }
            }


            RhinoDoc actDoc = RhinoDoc.ActiveDoc;
            List<string> out_Names = new List<string>();




            string folderPath = null;
            if (!DA.GetData("Folder Path", ref folderPath)) return;
            string fileName = null;
            if (!DA.GetData("File Name", ref fileName)) return;
            string fileExtension = ".3dm";
            if (!DA.GetData("File Extension", ref fileExtension)) return;


            // When no scheme is supplied, the S option is left out of the script so the last used
            // scheme applies.
            string exportScheme = null;
            // A missing or empty scheme sets hasScheme to false, so the S option is left out of
            // the script.
            bool hasScheme = DA.GetData("Export Scheme", ref exportScheme) && !string.IsNullOrEmpty(exportScheme);

            List<Guid> idList = new List<Guid>();
            if (!DA.GetDataList("Rhino Objects", idList)) return;


            List<GH_Plane> planeList = new List<GH_Plane>();
            DA.GetDataList("Axis System", planeList);


            // An empty id list is reported on the Message output and stops the export before any
            // object is copied.
            if (idList.Count.Equals(0))
            {
                out_Names.Add("No objecs were found");
                DA.SetDataList(0, out_Names);
                return;
            }


            List<Guid> exportIDs = new List<Guid>();

            List<Guid> createdObjIDs = new List<Guid>();

            for (int i = 0; i <= idList.Count - 1; i++)
            {
                // Planes are used in turn by index, so three ids with one plane all use that
                // plane, and with two planes the third id reuses the first.
                Plane activePlane = planeList[i % planeList.Count].Value;


                // The transform is called without deleting the original, so it makes a new object
                // and returns its id. Only these copies are exported and later deleted.
                Guid transformedID = orientToWorldXY(idList[i], activePlane, ref actDoc);
                exportIDs.Add(transformedID);


                createdObjIDs.Add(transformedID);
            }



            string writePath = folderPath;
            // A backslash is appended, so the folder and the name join directly, and the name is
            // used with whatever extension it already has.
            writePath = writePath + "\\";

            String fileName_noExtension = Path.ChangeExtension(fileName, null);
            out_Names.Add("name is: " + fileName);


            //add the point
            fileExtension = fileExtension.Replace(".", "");
            // Stripping every dot and then adding one makes "dwg" and ".dwg" both become ".dwg",
            // and the extension picks the export format.
            fileExtension = "." + fileExtension;
            string fileNameFull = writePath + fileName + fileExtension;


            if (!string.IsNullOrEmpty(writePath))
            {
                // A missing folder is created, and a failure is reported as a message and a
                // warning before the solve ends.
                if (!Directory.Exists(writePath))
                {
                    try
                    {
                        Directory.CreateDirectory(writePath);
                    }
                    catch
                    {
                        string message = "folder " + writePath + " could not be created. Try setting a local folder.";
                        out_Names.Add(message);
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, message);

                        DA.SetDataList(0, out_Names);
                        return;
                    }
                }
            }


            // Clearing the selection first makes the export hold only the copies selected next.
            actDoc.Objects.UnselectAll();



            // Embedded quotes are removed before wrapping, so a quote in the input can't end the
            // quoted argument early.
            exportScheme = quote + (exportScheme ?? string.Empty).Replace(quote, "") + quote;
            string quotedFileName = quote + fileNameFull.Replace(quote, "") + quote;

            // Select returns how many objects were selected, and zero sends control to the branch
            // that only deletes the copies.
            if (actDoc.Objects.Select(exportIDs) > 0)
            {
                // Echo is off, and the final Enter accepts the export options so the command
                // completes without waiting for input.
                RhinoApp.RunScript(
                    " _-Export " + quotedFileName + (hasScheme ? " S " + exportScheme : "") + " Enter ",
                    false);

                while (Rhino.Commands.Command.InScriptRunnerCommand()) { };



                // After the busy wait for the script runner, the copies are removed and the undo
                // and redo records are cleared, so neither the copies nor their deletion stay in
                // history.
                actDoc.Objects.UnselectAll();
                actDoc.Objects.Delete(createdObjIDs, true);
                actDoc.ClearUndoRecords(true);
                actDoc.ClearRedoRecords();


                // Existence is read before IsFileLocked because that check opens with OpenOrCreate
                // and would create a missing file.
                var fileExisted = File.Exists(fileNameFull);

                // A locked file raises only a warning and adds no line to the Message output.
                if (IsFileLocked(fileNameFull))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "File Export Error. The file: " +
                        fileNameFull + " is locked or in use.");
                }
                else if (fileExisted)
                {
                    out_Names.Add("File was successfully saved to: " + fileNameFull);
                }
                else
                {
                    out_Names.Add("Error saving file: " + fileNameFull + " it may be open in another application");
                }


            }
            else
            {
                out_Names.Add("No objects could be found for this export. Make sure they are selectable in Rhino before you export them");
                // Each copy is looked up and deleted quietly with modes ignored, so locked or
                // hidden copies are removed as well.
                foreach (Guid createdID in createdObjIDs)
                {
                    RhinoObject createdObj = actDoc.Objects.FindId(createdID);
                    if (createdObj != null) actDoc.Objects.Delete(createdObj, true, true);
                }


            }


            DA.SetDataList(0, out_Names);
            RhinoApp.WriteLine("Passed");


        }


        /// <summary>
        /// An exclusive read-write open is attempted, and any exception, such as a sharing
        /// conflict, denied access or a bad path, counts as locked. A missing file is created by
        /// the open.
        /// </summary>
        public Boolean IsFileLocked(string filename)
        {
            Boolean locked = false;
            try
            {
                FileStream fs = File.Open(filename, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                fs.Close();
            }
            catch
            {
                locked = true;
            }
            return locked;
        }

        /// <summary>
        /// PlaneToPlane maps orPln onto WorldXY, so geometry drawn in that plane's frame ends up in
        /// world coordinates, and the id of the transformed copy is returned.
        /// </summary>
        private Guid orientToWorldXY(Guid objID, Plane orPln, ref RhinoDoc doc)
        {
            var worldXY = Plane.WorldXY;

            var xform = Transform.PlaneToPlane(orPln, worldXY);
            return doc.Objects.Transform(objID, xform, false);



        }


        /// <summary>
        /// This does the same as orientToWorldXY and also gives the copy the original's attributes,
        /// with its layer index set to 1, before committing. If the original is not found, the copy
        /// gets default attributes.
        /// </summary>
        private Guid orientToWorldXYAtt(Guid objID, Plane orPln, ref RhinoDoc doc)
        {
            var worldXY = Plane.WorldXY;

            var xform = Transform.PlaneToPlane(orPln, worldXY);

            Guid newObjID = doc.Objects.Transform(objID, xform, false);




            //add attribute to new and delete old
            ObjectAttributes currAtts = new ObjectAttributes();
            ObjectAttributes newAtts = new ObjectAttributes();

            //obtain all attributes before


            RhinoObject obj = doc.Objects.Find(objID);
            if (obj != null)
            {
                currAtts = obj.Attributes.Duplicate();
            }

            RhinoObject newObj = doc.Objects.Find(newObjID);
            if (newObj != null)
            {
                newAtts = currAtts.Duplicate();
                newAtts.LayerIndex = 1;
                newObj.Attributes = newAtts;

            }


            //commit new attributes
            if (newObj != null)
            {
                newObj.CommitChanges();
            }

            return newObjID;
        }


        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.exportDWG;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{F5108D4F-1AF4-44D6-A296-C0A7CCAFFE3B}"); }
        }
    }
}
