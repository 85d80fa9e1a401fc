/*
 * Exports chosen Rhino objects to a single file through Rhino's command line when the Export input
 * is true; the format follows the extension inside the given file name. Inputs become non-empty
 * GUIDs, and objects paired with a plane other than WorldXY are replaced by copies moved from that
 * plane onto WorldXY. All objects are selected and -Export is scripted with a quoted path and
 * scheme. After the script completes, the objects are deselected and the copies deleted. Status
 * messages are output on every solve, as an empty list when nothing is exported.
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
    public class exportDWG_OBSOLETE : GH_Component
    {
        /// <summary>
        /// Quotes keep paths and schemes that contain spaces together as single command-line
        /// tokens.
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
            get { return new Guid("{af9b16e2-5b0b-4a5a-8901-f000efe1e85f}"); }
        }

        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.hidden;
            }
        }
        
        public exportDWG_OBSOLETE()
            : base("Export objects [OBSOLETE]", "Export",
                "Export Objects from Rhino. Each tree branch will be output as one file",
                "Selreto", "Annotations")
        {

        }
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Folder Path", "F", "Path to save exported objects", GH_ParamAccess.item);
            // The name is used exactly as given, so plan.dwg is written as plan.dwg and its
            // extension sets the format.
            pManager.AddTextParameter("File Name", "N", "Exported file name. Extension determines the file format.", GH_ParamAccess.item);
            pManager.AddGenericParameter("Rhino Objects", "ID", "Rhino objects to export", GH_ParamAccess.list);
            // Planes pair with objects by index, and the list repeats when it is shorter than the
            // object list.
            pManager.AddPlaneParameter("Axis System", "P", "Plane that defines Axis System. If omitted, worldXY will be used", GH_ParamAccess.list, Plane.WorldXY);
            pManager.AddTextParameter("Export Scheme", "S", "Export Scheme. If omitted, the last used scheme will be used", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Export", "A", "Activate component. Do not use a button but rather a toggle for this input", GH_ParamAccess.item, false);
            // Indices 3 to 5 are the planes, the scheme and Export; the objects input stays
            // required.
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
            // The result is ignored; a missing value leaves export false.
            DA.GetData("Export", ref export);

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
                // Used when no scheme is supplied; a supplied scheme is quoted below before it
                // reaches the command line.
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
                    // IDs equal to Guid.Empty are dropped.
                    if (!id.Equals(Guid.Empty)) objIDs.Add(id);
                }
                if (objIDs.Count.Equals(0))
                {
                    msg.Add("No objecs were found");
                    DA.SetDataList(0, msg); return;
                }
                List<Guid> alignedIDS = new List<Guid>();
                List<Guid> IDdel = new List<Guid>();
                for (int i = 0; i <= objIDs.Count - 1; i++)
                {
                    Plane activePlane = new Plane();
                    // For example, 4 objects with 2 planes use planes 0, 1, 0 and 1.
                    activePlane = orientationPlanes[i % orientationPlanes.Count].Value;
                    // The comparison is exact, so only a plane identical to WorldXY leaves the
                    // original object in the export list.
                    if (!activePlane.Equals(Plane.WorldXY))
                    {
                        // The moved copy is exported instead of the original and recorded in IDdel
                        // for removal afterwards.
                        Guid alignedId = orientToWorldXY(objIDs[i], activePlane, ref doc);
                        alignedIDS.Add(alignedId);
                        IDdel.Add(alignedId);
                    }
                    else alignedIDS.Add(objIDs[i]);
                }
                //Extract the right title and folder names
                string folderName = filePath;
                // A backslash is always appended, so C:\Out and plan.dwg give C:\Out\plan.dwg.
                folderName = folderName + "\\";
                string fName = System.IO.Path.ChangeExtension(fileName, ".dwg");
                msg.Add("name is: " + fileName);
                string fullname = folderName + fileName;
                
                //New Folder
                if ((!string.IsNullOrEmpty(folderName) && !System.IO.Directory.Exists(folderName)))
                {
                    try
                    {

                        // A failure here, such as a path that cannot be created, lands in the
                        // catch below and stops before any export.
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
                // Embedded quotes are removed before the scheme is wrapped, e.g. a"b becomes "ab".
                if (hasScheme) scheme = quote + (scheme ?? string.Empty).Replace(quote, string.Empty) + quote;
                string target = quote + fullname.Replace(quote, string.Empty) + quote;
                // Select returns how many objects it selected; zero means there is nothing to
                // export.
                if (doc.Objects.Select(alignedIDS,true)>0)
                {
                    // The dash form of Export takes its answers from this text instead of a
                    // dialog, and false suppresses echoing the script.
                    RhinoApp.RunScript(" -Export " + target + " S " + scheme + " Enter " , false);
                    // Busy-waits until the script finishes, so the cleanup and the file check
                    // below happen after the export.
                    while (Command.InScriptRunnerCommand()) { }
                    doc.Objects.UnselectAll();
                    // IDdel holds only the temporary copies, so the original objects stay in the
                    // document.
                    doc.Objects.Delete(IDdel, true);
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
                    msg.Add("No objects could be found for this export");
                }
            }
            // This runs even when export is false, so the output then shows an empty list.
            DA.SetDataList(0, msg);
        }

        /// <summary>
        /// Maps orPln onto WorldXY; with false the original stays and the ID of the transformed
        /// copy is returned.
        /// </summary>
        private Guid orientToWorldXY(Guid objID, Plane orPln, ref RhinoDoc doc)
        {
            Transform xformPlaneToPlane = Transform.PlaneToPlane(orPln, Plane.WorldXY);
            Guid g = doc.Objects.Transform(objID, xformPlaneToPlane, false);
            return g;
        }
    }
}
