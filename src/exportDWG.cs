/*
 * Exports Rhino objects to one file per solve once activated by the base button or the Export
 * toggle. Each object id is copied into world XY by mapping its matched plane there. The copies
 * are selected and handed to Rhino's scripted -Export command with a quoted path and optional
 * scheme, and the code waits for that command to end. The copies are then re-tagged, deleted and
 * cleared from undo history. Finally the file is checked for existence and locking to build the
 * status messages.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino.DocObjects;
using System.IO;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino;

namespace Selreto
{
    public class exportDWG : EF_ButtonComponent
    {
        /// <summary>
        /// Wraps the file path and scheme so that spaces inside them survive the scripted command
        /// line.
        /// </summary>
        private const string quote = "\"";

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.tertiary; }
        }
        public exportDWG()
            : base("Export objects (R6)","Export (R6)","Export Objects from Rhino. Each tree branch will be output as one file. Objects have to be in the active Rhino model and can not be from a referenced model","Selreto (R6)", "04 Annotations")
        {
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Folder Path", "F", "Folder to save exported objects", GH_ParamAccess.item);
            pManager.AddTextParameter("File Name", "N", "Exported file name.", GH_ParamAccess.item);
            pManager.AddTextParameter("File Extension", "E", "Extension of file will determine the output file format", GH_ParamAccess.item, ".3dm");
            AddParameter<Param_Guid>(pManager, "Rhino Objects", "ID", "Rhino objects to export", GH_ParamAccess.list);
            pManager.AddPlaneParameter("Axis System", "P", "Plane that defines Axis System. If omitted, worldXY will be used", GH_ParamAccess.list, Plane.WorldXY);
            pManager.AddTextParameter("Export Scheme", "S", "Export Scheme. If omitted, the last used scheme will be used",GH_ParamAccess.item);
            pManager.AddBooleanParameter("Export", "A", "Activate component. Do not use a button but rather a toggle for this input", GH_ParamAccess.item, false);
            // Counting from the end marks the last three inputs optional: Axis System, Export
            // Scheme and Export.
            pManager[pManager.ParamCount - 3].Optional = true;
            pManager[pManager.ParamCount - 2].Optional = true;
            pManager[pManager.ParamCount - 1].Optional = true;

        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Message", "S", "Status Message", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // When ButtonActivate() returns false, the run goes ahead only if the Export toggle
            // has a value and it is true.
            if (!ButtonActivate())
            {
                bool activate = false;
                if (!DA.GetData("Export", ref activate)) return;
                if (!activate) return;
            }
            var doc = RhinoDoc.ActiveDoc;
            List<string> Info = new List<string>();
            string folderpath = null;
            if (!DA.GetData("Folder Path", ref folderpath)) return;
            string filename = null;
            if (!DA.GetData("File Name", ref filename)) return;
            string extension = ".3dm";
            if (!DA.GetData("File Extension", ref extension)) return;
            // Stays as this literal when no scheme is supplied and is then placed into the script
            // unchanged.
            string exportscheme = "enter ";
            bool hasScheme = DA.GetData("Export Scheme", ref exportscheme);

            List<Guid> items = new List<Guid>();
            if (!DA.GetDataList("Rhino Objects", items)) return;
            List<GH_Plane> orientationPlane = new List<GH_Plane>();
            DA.GetDataList("Axis System", orientationPlane);

            // An empty id list is reported and ends the run before any copies are made.
            if (items.Count.Equals(0))
            {
                Info.Add("No objecs were found");
                DA.SetDataList(0, Info);
                return;
            }
            var movedobjects = new List<Guid>();
            var temporaryNewObjects = new List<Guid>();
            // Planes are reused in a cycle by index: three objects with two planes use planes 0,
            // 1, 0.
            for (int i = 0; i <= items.Count - 1; i++)
            {
                Plane orPln = orientationPlane[i % orientationPlane.Count].Value;
                var newObj = orientToWorldXY(items[i], orPln, ref doc);
                movedobjects.Add(newObj);
                temporaryNewObjects.Add(newObj);
            }

            string fullpath = folderpath;
            fullpath += @"\";
            // The path is the folder, a backslash, the name without its extension, and the
            // extension with all dots removed and one put back: folder C:\out, name plan.dwg and
            // extension dwg give C:\out\plan.dwg.
            string saveFileName = Path.ChangeExtension(filename, null);
            Info.Add("name is: " + filename);
            extension = extension.Replace(".", "");
            extension = "." + extension;
            string fullname = fullpath + saveFileName + extension;
            if (!string.IsNullOrEmpty(fullpath))
            {
                if (!Directory.Exists(fullpath))
                {
                    try
                    {
                        Directory.CreateDirectory(fullpath);
                    }
                    catch
                    {
                        // When the folder cannot be created, the copies already added to the
                        // document are deleted before returning, so the failed run leaves no extra
                        // objects.
                        string info = "folder " + fullpath + " could not be created. Try setting a local folder.";
                        Info.Add(info);
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, info);
                        doc.Objects.Delete(temporaryNewObjects, true);
                        DA.SetDataList(0, Info);
                        return;
                    }
                }
            }
            // Clearing the selection first means only the copies end up selected, and the export
            // command acts on the selection.
            doc.Objects.UnselectAll();
            if (hasScheme) exportscheme = quote + (exportscheme ?? string.Empty).Replace(quote, string.Empty) + quote;
            string fnameQuote = quote + fullname.Replace(quote, string.Empty) + quote;
            doc.Objects.Select(movedobjects);
            if (movedobjects.Count > 0)
            {
                foreach (var ID in movedobjects)
                {
                    // The marker user string is removed from each copy before exporting and
                    // written back before the copies are deleted.
                    doc.Objects.FindId(ID).Attributes.DeleteUserString("Do_Not_Trigger_Update");
                }
                // STEP exports send two Enter keystrokes after the scheme where the other formats
                // send one.
                if (extension.Contains("stp"))
                {
                    RhinoApp.RunScript(" _-Export " + fnameQuote + " S " + exportscheme + " Enter  Enter ", false);
                }
                else if (extension.Contains("dwg"))
                {
                    RhinoApp.RunScript(" _-Export " + fnameQuote + " S " + exportscheme + " Enter ", false);
                }
                else
                {
                    RhinoApp.RunScript(" _-Export " + fnameQuote + " S " + exportscheme + " Enter ", false);
                }

                // Spins until Rhino reports no scripted command running, so cleanup and the file
                // checks start only after the export command has ended.
                while (Rhino.Commands.Command.InScriptRunnerCommand()) { }

                doc.Objects.UnselectAll();
                foreach (var ID in temporaryNewObjects)
                {
                    var obj = doc.Objects.FindId(ID);
                    doc.Objects.Unlock(ID, true);
                    doc.Objects.Show(ID, true);
                    obj.Attributes.SetUserString("Do_Not_Trigger_Update", "True");
                }
                doc.Objects.Delete(temporaryNewObjects, true);
                // Wipes the document's whole undo and redo history, which also drops the records
                // of the temporary copies.
                doc.ClearUndoRecords( true );
                doc.ClearRedoRecords();
                // Existence is read before IsFileLocked runs, because that check opens the path
                // with OpenOrCreate and would create an empty file where none was written.
                bool fileExists = File.Exists(fullname);
                if (IsFileLocked(fullname))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "File Export Error. The file: " + fullname + " is locked or in use.");
                }
                else if (fileExists)
                {
                    Info.Add("File was successfully saved to: " + fullname);
                }
                else
                {
                    Info.Add("Error saving file: " + fullname + " it may be open in another application");
                }
            }
            else
            {
                Info.Add("No objects could be found for this export. Make sure they are selectable in Rhino before you export them");
            }
            DA.SetDataList(0, Info);
            RhinoApp.WriteLine("Passed");
        }

        public bool IsFileLocked(string filename)
        {
            // Tries an exclusive read-write open; any exception, including a missing folder or
            // denied access, counts as locked, while a missing file is created empty rather than
            // reported.
            bool isLocked = false;
            try
            {
                FileStream fs =
                    File.Open(filename,FileMode.OpenOrCreate,
                    FileAccess.ReadWrite, FileShare.None);
                fs.Close();
            }
            catch
            {
                isLocked = true;
            }
            return isLocked;
        }

        private Guid orientToWorldXY(Guid objID, Plane orPln, ref RhinoDoc doc)
        {
            Plane worldXY = Plane.WorldXY;
            // Maps the given plane onto world XY, so geometry keeps the same position relative to
            // world XY that it had relative to that plane.
            Transform toWorldXY = Transform.PlaneToPlane(orPln, worldXY);
            RhinoObject obj = doc.Objects.FindId(objID);
            // The marker is set on the original only while the copy is made and removed right
            // after; passing false to Transform keeps the original and returns the id of a new
            // transformed copy.
            obj.Attributes.SetUserString("Do_Not_Trigger_Update", "True");
            var newobj = doc.Objects.Transform(objID, toWorldXY, false);
            doc.Objects.FindId(newobj).Attributes.GetUserString("Do_Not_Trigger_Update");
            obj.Attributes.DeleteUserString("Do_Not_Trigger_Update");
            return newobj;
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.exportDWG;
            }
        }
        public override Guid ComponentGuid
        {
            get { return new Guid("{f5f98487-4400-4a5d-9c5f-f4c95963d1a2}"); }
        }
    }
}
