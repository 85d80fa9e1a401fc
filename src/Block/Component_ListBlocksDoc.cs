/*
 * Grasshopper component with no inputs that outputs the name of every instance definition in the
 * active Rhino document that is not marked deleted. The useFullName flag, toggled from the context
 * menu, chooses between the stored definition name and what FrontUTFunctions.BlockShortName
 * returns for it. Each toggle records an undo step and expires the solution so the list is
 * rebuilt.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Attributes;
using Rhino.Geometry;

using Rhino;
using Rhino.DocObjects;
using Rhino.Runtime;
using Rhino.Display;

using GH_IO;
using GH_IO.Serialization;

using Grasshopper;
using Grasshopper.Kernel.Parameters;

namespace Selreto.Block
{
	public class Component_ListBlocksDoc : GH_Component
    {
        /// <summary>
        /// Starts false, so a new component outputs short names until Full Name is checked. The
        /// flag is a plain field rather than a value-table entry.
        /// </summary>
        private bool useFullName;

        public Component_ListBlocksDoc()
		  :base("List Block Document (R6)","ListBlockD (R6)","List all block names from the rhino document","Selreto (R6)","05 Block")
		{
		}
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.secondary; }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
        }


        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Name", "N", "Name of blocks", GH_ParamAccess.item);
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);

            Menu_AppendItem(menu, "Update Component", ComponentUpdate).ToolTipText = "Update component when the Rhino context has changed and you wish to re-reference the appropriate objects";

            Menu_AppendSeparator(menu);
            Menu_AppendItem(menu, "Full Name", Name_Clicked, true, useFullName);

        }

        /// <summary>
        /// Flips the flag whatever its state, so each click alternates the mode; the undo record is
        /// taken before the flip.
        /// </summary>
        private void Name_Clicked(Object sender, System.EventArgs e)
        {
            RecordUndoEvent("name mode");
            
            this.useFullName = !this.useFullName;
            
            this.ExpireSolution(true);
        }

        /// <summary>
        /// Rebuilds the list so that definitions added, renamed or deleted in Rhino since the last
        /// solution are reflected, then redraws.
        /// </summary>
        private void ComponentUpdate(Object sender, System.EventArgs e)
        {
            ExpireSolution(true);
            Instances.RedrawAll();
        }


        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Solution start
            List<string> names = new List<string>();

            //Only blocks which are not deleted.
            foreach (Rhino.DocObjects.InstanceDefinition block in Rhino.RhinoDoc.ActiveDoc.InstanceDefinitions)
            {
                // Definitions flagged as deleted are skipped; a document with none left gives an
                // empty output.
                if (!block.IsDeleted)
                {
                    if (useFullName)
                    {
                        names.Add(block.Name);
                    }
                    else
                    {
                        names.Add(FrontUTFunctions.BlockShortName(block.Name));
                    }
                }
            }
            
            // The output is registered with item access, but the whole list is set at once, so
            // each name becomes a separate item in one branch.
            DA.SetDataList(0, names);

            // Solution end
        }


        protected override System.Drawing.Bitmap Icon
        {
            get { return Selreto.Properties.Resources.Selreto_ListBlockDoc; }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{05b70815-5c3d-49f4-97e9-13928c383c70}"); }
        }
    }
}
