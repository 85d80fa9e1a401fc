/*
 * Exports chosen Rhino objects to one file through Rhino's command line whenever the Export input
 * is true. The inputs are reduced to non-empty GUIDs, and any object paired with a plane other
 * than WorldXY is copied and moved from that plane onto WorldXY. All objects to export are
 * selected, and -Export runs as a script with a quoted path and scheme. The component waits for
 * the script, then deselects the objects and deletes the temporary copies. Status lines, including
 * whether a file now exists at the target path, go to the single output.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Rhino.Commands;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

using System.IO;

namespace Selreto.Obsolete
{
    public class exportDWG2_OBSOLETE : GH_Component
    {
        /// <summary>
        /// Quotes wrap the path and the scheme so that spaces inside them reach the command line as
        /// one token.
        /// </summary>
        private const string quote = "\"";
        protected override Bitmap Icon
        {
            get
            {
                return Selreto.Properties.Resources.exportDWG;
            }
        }
        public override Guid ComponentGuid
        {
            get { return new Guid("{621064b0-dad5-46b5-a337-c3a1550da93e}"); }
        }
        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.hidden;
            }
        }
        public exportDWG2_OBSOLETE()
            : base("Export objects", "Export",
                "Export Objects from Rhino. Each tree branch will be output as one file",
                "Selreto", "Z_Obsolete")
        {

        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Folder Path", "F", "Path to save exported objects", GH_ParamAccess.item);
            pManager.AddTextParameter("File Name", "N", "Exported file name.", GH_ParamAccess.item);
            // The leading dot is optional, because the extension is normalized further down.
            pManager.AddTextParameter("File Extension", "E", "Extension of file will determine the output file format", GH_ParamAccess.item, ".3dm");
            pManager.AddGenericParameter("Rhino Objects", "ID", "Rhino objects to export", GH_ParamAccess.list);
            // Planes pair with objects by index, and the list is reused cyclically when it is
            // shorter.
            pManager.AddPlaneParameter("Axis System", "P", "Plane that defines Axis System. If omitted, worldXY will be used", GH_ParamAccess.list, Plane.WorldXY);
            pManager.AddTextParameter("Export Scheme", "S", "Export Scheme. If omitted, the last used scheme will be used", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Export", "A", "Activate component. Do not use a button but rather a toggle for this input", GH_ParamAccess.item, false);

            // Indices 3 to 5 are the objects, planes and scheme; Export stays required but has a
            // default of false.
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;

        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Message", "S", "Status Message", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool export = false;
            // The result is ignored, so a missing value leaves export false and the solve ends
            // without output.
            DA.GetData("Export", ref export);

            // All lookups, copies and deletions act on the active document.
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            List<string> msg = new List<string>();
            if (export)
            {
                //Folder path
                string filePath = null;
                if (!DA.GetData("Folder Path", ref filePath)) return;
                //File name
                string fileName = null;
                if (!DA.GetData("File Name", ref fileName)) return;
                //Extension
                string extension = ".3dm";
                if (!DA.GetData("File Extension", ref extension)) return;
                // Used when no scheme is supplied; it is passed unquoted so it acts as an Enter
                // keystroke on the command line.
                string scheme = "enter ";
                bool hasScheme = DA.GetData("Export Scheme", ref scheme);
                // Rhino Objects
                List<object> objs = new List<object>();
                if (!DA.GetDataList("Rhino Objects", objs)) return;
                //OrientPlane
                List<GH_Plane> orientationPlanes = new List<GH_Plane>();
                DA.GetDataList("Axis System", orientationPlanes);

                //Filter valid GUIDs from the passed data
                List<Guid> objIDs = new List<Guid>();
                foreach (object obj in objs)
                {
                    Guid id = Guid.Empty;
                    id = FrontUTFunctions.get_id(obj);
                    // Inputs that resolve to Guid.Empty are dropped.
                    if (!id.Equals(Guid.Empty)) objIDs.Add(id);
                }
                if (objIDs.Count.Equals(0))
                {
                    msg.Add("No objecs were found");
                    DA.SetDataList(0, msg); return;
                }
                List<Guid> alignedIDS = new List<Guid>();
                List<Guid> idDel = new List<Guid>();
                for (int i = 0; i <= objIDs.Count - 1; i++)
                {
                    Plane activePlane = new Plane();
                    // For example, 3 objects with 2 planes use planes 0, 1 and 0.
                    activePlane = orientationPlanes[i % orientationPlanes.Count].Value;
                    // Plane equality is exact, so an object is exported in place without a copy
                    // only when its plane is identical to WorldXY.
                    if (!activePlane.Equals(Plane.WorldXY))
                    {
                        // The copy's ID takes the original's place in the export list and is
                        // queued for deletion after the export.
                        Guid alignedId = orientToWorldXY(objIDs[i], activePlane, ref doc);
                        alignedIDS.Add(alignedId); idDel.Add(alignedId); 
                    }
                    else alignedIDS.Add(objIDs[i]);
                }
                //Extract the right title and folder names
                string folderName = filePath;
                folderName = folderName + "\\";
                string fName = System.IO.Path.ChangeExtension(fileName, null);
                msg.Add("name is: " + fileName);
                extension = extension.Replace(".", "");
                // Every dot is removed before one is put back, so "dwg" and ".dwg" both give
                // ".dwg", and "tar.gz" gives ".targz".
                extension = "." + extension;
                // For example, folder C:\Out, name plan and extension dwg give C:\Out\plan.dwg.
                string fullname = folderName + fileName + extension;

                //New Folder
                if ((!string.IsNullOrEmpty(folderName) && !System.IO.Directory.Exists(folderName)))
                {
                    try
                    {

                        // CreateDirectory also creates any missing parent folders.
                        System.IO.Directory.CreateDirectory(folderName);
                    }
                    catch (Exception)
                    {

                        string errtitle = "folder " + folderName + " could not be created. Try setting a local folder.";
                        msg.Add(errtitle);
                        this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, errtitle);
                        DA.SetDataList(0, msg);
                        return;
                    }

                }
                //Main export code, forcing a Command Window text similar to the command line
                doc.Objects.UnselectAll();
                // Embedded quotes are stripped before wrapping, so My "A" scheme becomes "My A
                // scheme". Without a scheme, the unquoted default is passed instead.
                if (hasScheme) scheme = quote + (scheme ?? string.Empty).Replace(quote, string.Empty) + quote;
                string target = quote + fullname.Replace(quote, string.Empty) + quote;
                // Select returns how many objects it selected; a count of zero skips the export.
                if (doc.Objects.Select(alignedIDS, true) > 0)
                {
                    // The dash form runs Export without its dialog, feeding the path, the S token,
                    // the scheme and a final Enter as typed input. Passing false keeps the script
                    // from being echoed.
                    RhinoApp.RunScript(" -Export " + target + " S " + scheme + " Enter " , false);
                    // Spins until the scripted command ends, so the copies are deleted and the
                    // file is checked only after the export has finished.
                    while (Command.InScriptRunnerCommand()) { }
                    doc.Objects.UnselectAll();
                    // Only the temporary copies are in this list, so the original objects stay in
                    // the document.
                    doc.Objects.Delete(idDel,true);
                    //confirmation message
                    if (File.Exists(fullname))
                    {
                        msg.Add("File was successfully saved to: "+ fullname);
                    }
                    else
                    {
                        msg.Add("Error saving file: " + fullname + " it may be open in another application");
                    }
                }
                else
                {
                    msg.Add("No objects could be found for this export. Make sure they are selectable in Rhino before you export them");
                }
                // The message output is set only inside the export branch.
                DA.SetDataList(0, msg);
            }
            if (!export) return;
            // Reached only when the export branch runs to its end; the text is written to Rhino's
            // command line.
            RhinoApp.WriteLine("Passed");
        }
        /// <summary>
        /// PlaneToPlane maps orPln onto WorldXY, so a point at orPln's origin lands at the world
        /// origin. Passing false keeps the original and returns the new copy's ID.
        /// </summary>
        private Guid orientToWorldXY(Guid objID, Plane orPln, ref RhinoDoc doc)
        {
            Transform xformPlaneToPlane = Transform.PlaneToPlane(orPln, Plane.WorldXY);
            Guid g=doc.Objects.Transform(objID, xformPlaneToPlane, false);
            return g;
        }
    }
}
