/*
 * Exports chosen Rhino objects to a .3dm file and can insert that file back as a block, but only
 * while the Activate toggle is true. SolveInstance reads one point, folder and name per branch,
 * makes the name unique within the current solution, and makes sure the folder ends in a
 * backslash. It then calls RhCommandGeoExporter, which selects the objects and runs the scripted
 * -ExportWithOrigin command. importBlockFromFile runs only when an export path comes back and
 * import mode is on. The two menu toggles, importBlocks and deleteImport, are fields read during
 * solving, and the messages from both steps go to the single output list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

using Grasshopper.Kernel.Parameters;
using System.Drawing;
using Rhino;

namespace Selreto.Block
{
    public class BlockDefinitionExport : EF_Component
    {

        /// <summary>
        /// Counts how often each block name has been used in the current solution. It is cleared on
        /// iteration 0, so numbering restarts on every solve. For example, three branches all named
        /// "Wall" produce "Wall", "Wall 001" and "Wall 002".
        /// </summary>
        private Dictionary<string, int> increment = new Dictionary<string, int>();

        public BlockDefinitionExport()
            : base("Export as External Block (R6)", "ExBlock (R6)", "Export geometry as external linked block", "Selreto (R6)", "05 Block")
        {
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            AddParameter<Param_Guid>(pManager, "Rhino Objects", "ID", "Rhino objects to export", GH_ParamAccess.list);
            pManager.AddPointParameter("Insert Point", "P", "Oreintation Plane for each Block", GH_ParamAccess.list, Point3d.Origin);
            pManager.AddTextParameter("Directory", "D", "Path of the directory to store the blocks", GH_ParamAccess.list);
            pManager.AddTextParameter("Name", "N", "Name of the block to be created. If not specified, default block name will be used.", GH_ParamAccess.list);
            pManager.AddBooleanParameter("Activate", "A", "Activate component. Do not use a button but rather a toggle for this input", GH_ParamAccess.item, false);
            // Only the Name input can be left empty. When it gives nothing, SolveInstance falls
            // back to the name "Block".
            pManager[3].Optional = true;
        }

        #region Properties
        public override GH_Exposure Exposure
        {
            // Hidden exposure keeps the component off the toolbar panel. Existing instances still
            // work.
            get { return GH_Exposure.hidden; }
        }
        #endregion


        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Message", "M", "Message from this component", GH_ParamAccess.list);
        }


        #region Menu
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            Menu_AppendItem(menu, "Import Block to Rhino", Import_Clicked, true, importBlocks);
            Menu_AppendItem(menu, "Deleted Imported Block", Delete_Clicked, true, deleteImport);
        }

        /// <summary>
        /// Both modes start on. They are shown as checked menu items, and SolveInstance and
        /// importBlockFromFile read them on the next solve.
        /// </summary>
        bool importBlocks = true;
        bool deleteImport = true;
        /// <summary>
        /// Records an undo step, flips the mode, then re-solves at once. If Activate is on, the
        /// re-solve exports and imports again.
        /// </summary>
        private void Delete_Clicked(object sender, EventArgs e)
        {
            RecordUndoEvent("delete mode");
            deleteImport = !deleteImport;
            ExpireSolution(true);
        }
        private void Import_Clicked(object sender, EventArgs e)
        {
            RecordUndoEvent("import mode");
            importBlocks = !importBlocks;
            ExpireSolution(true);
        }



        #endregion

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Iteration 0 is the first branch of a solve, so name numbering is per solve and not
            // per session.
            if (DA.Iteration == 0)
            {
                increment.Clear();
            }

            bool activate = false;
            // Nothing happens unless the Activate value can be read and is true. That is why a
            // held toggle works where a momentary button would not.
            if (!DA.GetData(4, ref activate))
                return;
            if (!activate) return;

            List<Guid> IDs = new List<Guid>();
            if (!DA.GetDataList(0, IDs)) return;

            // The point, folder and name inputs are list inputs, but each must hold exactly one
            // item per branch. getSingleInput returns null for none or for more than one.
            GH_Point iPointG = getSingleInput<GH_Point>(DA, 1);
            string fPath = getSingleInput<string>(DA, 2);
            string fName = getSingleInput<string>(DA, 3);

            // A missing point or folder ends this branch with no output. The only error shown is
            // the one getSingleInput may have added.
            if (iPointG == null || fPath == null) return;

            if (fName == null)
            {
                fName = "Block";
            }

            // The first use of a name is stored as 0 and leaves it unchanged. Each later use adds
            // one and gets that count as its suffix.
            int nameUseCount = 0;
            if(increment.ContainsKey(fName))
            {
                increment[fName] += 1;
                nameUseCount = increment[fName];
            }
            else
            {
                increment.Add(fName, 0);
            }

            if (nameUseCount != 0)
            {
                // The format string becomes "{0:000}", which pads the count to three digits. For
                // example, count 7 gives " 007", and 1000 prints as " 1000".
                fName += " " + string.Format("{0:" + new string('0', 3) + "}", nameUseCount);
            }
            
            // The last character is checked so that a backslash can be added. RhCommandGeoExporter
            // then joins folder and file name by plain concatenation, so "D:\Out" becomes
            // "D:\Out\".
            if(fPath.ToCharArray(fPath.Length - 1,1)[0] != '\\')
            {
                fPath += "\\";
            }


            List<string> allOutputMessage = new List<string>();

            string outFilePath = "";
            // outFilePath stays empty unless the export command actually ran. The import step
            // below uses that as its signal.
            string blockOutput = RhCommandGeoExporter(IDs, iPointG.Value, fPath, fName, ref outFilePath);
            if (blockOutput != "")
            {
                allOutputMessage.Add(blockOutput);
            }

            if(importBlocks && outFilePath != "")
            {
                blockOutput = importBlockFromFile(outFilePath);
                if (blockOutput != "")
                {
                    allOutputMessage.Add(blockOutput);
                }
            }
            DA.SetDataList(0, allOutputMessage);
        }

        /// <summary>
        /// Returns the only item of a list input. It returns null when the list can't be read or is
        /// empty. With two or more items it also adds an error naming the input and still returns
        /// null.
        /// </summary>
        T getSingleInput<T>(IGH_DataAccess DA,int index) where T : class
        {
            List<T> inputs = new List<T>();
            T return_T = null;
            if (!DA.GetDataList(index, inputs))
                return null;
            if (inputs.Count == 0)
                return null;
            else if (inputs.Count == 1)
                return_T = inputs[0];
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Only one "+ Params.Input[index].Name +" is allowed for each branch.");
            }
            return return_T;
        }

        /// <summary>
        /// Drives Rhino through scripted commands. -Insert places the file as a block at 0,0,0 with
        /// scale 1 and rotation 0. The placed instance can then be deleted. Last, a -Blockmanager
        /// script runs on the definition named after the file. The message is returned whether or
        /// not the commands succeeded.
        /// </summary>
        string importBlockFromFile(string filePath)
        {
            //get file name with quote
            string f = "\"" + filePath + "\"";
            // The quoted file name without its extension names the definition in the block manager
            // script. It matches the name reported in the return message.
            string n = "\"" + System.IO.Path.GetFileNameWithoutExtension(filePath) + "\"";

            //insert block
            RhinoApp.RunScript(" -Insert " + f + " B 0,0,0 1 0",true);

            string returnMessage = filePath + " imported as block: " + System.IO.Path.GetFileNameWithoutExtension(filePath);
            //delete inserted block
            if (deleteImport)
            {
                // Clearing the selection first means Delete acts only on what SelLast selects, the
                // instance just inserted.
                Rhino.RhinoDoc.ActiveDoc.Objects.UnselectAll();
                RhinoApp.RunScript(" SelLast ",true);
                RhinoApp.RunScript( " Delete ",true);
            }
            RhinoApp.RunScript(" -Blockmanager  P " + n + " P  i  U " + f + " P  i  enter  enter ", true);
            return returnMessage;
        }
        /// <summary>
        /// Builds folder plus name plus ".3dm", creates the folder if it is missing, and selects
        /// the given IDs. If at least one is selected, it exports them with the given origin.
        /// outputName is set only on a successful run. The method returns an error text, a success
        /// text, or "" when nothing could be selected.
        /// </summary>
        public static string RhCommandGeoExporter(List<Guid> IDs, Point3d origin, string folderPath, string fileName,ref string outputName)
        {
            string outputMesssage = "";
            RhinoDoc doc = RhinoDoc.ActiveDoc;

            fileName = fileName + ".3dm";
            string savedPath = folderPath + fileName;


            // If CreateDirectory fails, the error text is returned and outputName is left
            // untouched, so the caller skips the import.
            if (!string.IsNullOrEmpty(folderPath) && !System.IO.Directory.Exists(folderPath))
            {
                try
                {
                    System.IO.Directory.CreateDirectory(folderPath);
                }
                catch
                {
                    return "folder " + folderPath + " could not be created. Try setting a local folder.";
                }
            }
            string f = "\"" + savedPath + "\"";
            // Coordinates use invariant culture so that the decimal mark is always a period. The
            // commas can then separate X, Y and Z, so (1.5, 0, 2) becomes "1.5,0,2".
            string pString = origin.X.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + origin.Y.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + origin.Z.ToString(System.Globalization.CultureInfo.InvariantCulture);
            // Select returns how many objects it selected. Zero means none of the IDs could be
            // selected, so there is no export and the message is empty.
            if (doc.Objects.Select(IDs, true)>0)
            {
                Rhino.RhinoApp.RunScript(" -ExportWithOrigin " + pString + " S=Yes  G=Yes " + f, false);
                outputMesssage = "Geometry exported as " + savedPath;
                outputName = savedPath;
                // Clears the selection made for the export so it doesn't carry into the commands
                // that follow.
                doc.Objects.UnselectAll();
            }


            return outputMesssage;
        }

        protected override Bitmap Icon
        {
            get { return null; }
        }

        public override Guid ComponentGuid
        {
            // This fixed GUID identifies the component type in saved Grasshopper files, so it must
            // not change.
            get { return new Guid("{7a42605f-1022-4a8d-b951-6c5689085d2b}"); }
        }
    }
}
