/*
 * Lists the .3dm files directly inside a folder by name, without the extension, as block names.
 * Nothing is cached, so each solve reads the folder again. The Update Component menu item forces
 * that re-solve and a redraw on demand, which picks up files added or removed since the last
 * solve.
 */
using System;
using System.IO;
using System.Windows.Forms;

using Grasshopper.Kernel;
using Rhino;
using Rhino.Runtime;
using Rhino.Geometry;
using System.Collections.Generic;
using Grasshopper;
using Rhino.DocObjects;
using System.Drawing;

namespace Selreto.Block
{
    public class Component_ListBlockFolder : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the Component class.
        /// </summary>
        public Component_ListBlockFolder()
          : base("List Block Folder (R6)", "ListBlockF (R6)", "List all block names from the specified folder", "Selreto (R6)", "05 Block")
        {
        }

        #region Properties
        public override GH_Exposure Exposure
        {
            // Secondary exposure puts the component in the second group of its panel.
            get { return GH_Exposure.secondary; }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Path of Folder", "P", "Specify the folder path", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Name", "N", "Name of blocks", GH_ParamAccess.list);
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            GH_DocumentObject.Menu_AppendItem(menu, "Update Component", ComponentUpdate).ToolTipText = "Update component when the Rhino context has changed and you wish to re-reference the appropriate objects";
        }

        private void ComponentUpdate(object sender, EventArgs e)
        {
            // Expiring re-runs SolveInstance, which reads the folder again. RedrawAll then
            // refreshes the canvas.
            this.ExpireSolution(true);
            Instances.RedrawAll();
        }
        #endregion

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string path = "";
            if (!DA.GetData(0, ref path))
                return;

            // Only the top folder is searched, and a missing folder makes Directory.GetFiles
            // throw. The pattern keeps Rhino model files only.
            string[] allFilePaths = System.IO.Directory.GetFiles(path, "*.3dm");
            string[] allFileNames = new string[allFilePaths.Length];
            for (int i = 0; i < allFilePaths.Length; i++)
            {
                // The directory and extension are stripped, so "D:\Lib\Door.3dm" gives "Door".
                allFileNames[i] = System.IO.Path.GetFileNameWithoutExtension(allFilePaths[i]);
            }
            DA.SetDataList(0, allFileNames);
        }

        #region Properties
        protected override Bitmap Icon
        {
            get { return Properties.Resources.Selreto_ListBlockFolder; }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{3618d5bc-4715-4dac-9c21-1a80b99ed460}"); }
        }
        #endregion
    }
}
