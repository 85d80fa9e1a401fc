/*
 * Grasshopper component that takes one SelretoBlock and outputs a name, an insertion plane and the
 * block's exploded geometry. Two settings, "recursive" and "nameType", live in the component's
 * value table. Each context menu handler records an undo step, stores the new value and expires
 * the solution, so SolveInstance reruns with it. The Message label under the component mirrors the
 * recursion setting. It is refreshed in the constructor, after a recursion click and after the
 * file is read, since each of those can change or reveal the stored value.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Rhino.Display;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Runtime;

using GH_IO;
using GH_IO.Serialization;

using Selreto.Block;

namespace Selreto.Block
{
    public class Component_DeconstructBlock : GH_Component
    {
        /// <summary>
        /// Values are stored as ints under "nameType". fullName (1) is the default wherever the
        /// setting is read, so a component with no saved choice outputs the definition name
        /// unchanged.
        /// </summary>
        private enum nameMode
        {
            shortName = 0,
            fullName = 1,
            fullPath = 2
        }

        public Component_DeconstructBlock()
          : base("Deconstruct Block (R6)", "DeBlock (R6)", "Deconstruct Blocks into constituent parts, plane and block name", "Selreto (R6)", "05 Block")
        {
            // At construction the value table holds no saved setting yet, so this shows the
            // default "Recursive"; Read refreshes the label once stored values are loaded.
            Message = GetValue("recursive", true) ? "Recursive" : "OneLevel";
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            AddBlockParameter(pManager, "Block", "B", "Block to deconstruct", GH_ParamAccess.item);
        }

        /// <summary>
        /// Builds the block input from a Param_Block rather than a stock parameter. An empty
        /// nickname falls back to the name, and a null or empty description also falls back to the
        /// name, so "Block" with an empty description gets the description "Block".
        /// </summary>
        private int AddBlockParameter(
            GH_Component.GH_InputParamManager pManager,
            string name,
            string nickname,
            string description,
            GH_ParamAccess access)
        {
            Param_Block param = new Param_Block();
            if (param == null)
            {
                Tracing.Assert(
                    new Guid("{976FD532-DAF5-4a39-8E8F-221583D6C9AF}"),
                    "param is a null reference."
                );
            }
            // When the parameter has no attributes of its own, they are linked to this component's
            // attributes so the parameter is drawn as part of the component.
            if (param.Attributes == null)
            {
                param.Attributes = new Grasshopper.Kernel.Attributes.GH_LinkedParamAttributes(param, this.Attributes);
            }
            param.Name = name;
            if (string.IsNullOrEmpty(nickname))
            {
                nickname = name;
            }
            param.NickName = nickname;
            if (description == null)
            {
                description = "";
            }
            if (description.Length == 0)
            {
                description = name;
            }
            param.Description = description;
            param.Access = access;
            return pManager.AddParameter(param);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "N", "Name of the Block", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Plane", "P", "Base Plane for the Block", GH_ParamAccess.item);
            AddExtGeometryParameter(pManager, "Geometry", "G", "Deconstructed Block Geometry", GH_ParamAccess.list);
        }

        /// <summary>
        /// Same setup as AddBlockParameter, but it uses a Param_ExtendedGeometry and serves the
        /// list-access Geometry output.
        /// </summary>
        private int AddExtGeometryParameter(
            GH_Component.GH_OutputParamManager pManager,
            string name,
            string nickname,
            string description,
            GH_ParamAccess access)
        {
            Param_ExtendedGeometry param = new Param_ExtendedGeometry();
            if (param == null)
            {
                Tracing.Assert(
                    new Guid("{5a66f1a8-454e-4925-82c3-87671433a89b}"),
                    "param is a null reference."
                );
            }
            if (param.Attributes == null)
            {
                param.Attributes = new Grasshopper.Kernel.Attributes.GH_LinkedParamAttributes(param, this.Attributes);
            }
            param.Name = name;
            if (string.IsNullOrEmpty(nickname))
            {
                nickname = name;
            }
            param.NickName = nickname;
            if (description == null)
            {
                description = "";
            }
            if (description.Length == 0)
            {
                description = name;
            }
            param.Description = description;
            param.Access = access;
            return pManager.AddParameter(param);
        }

        //Additional Menu Items
        public override void AppendAdditionalMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);

            Menu_AppendItem(menu, "Update Component", ComponentUpdate).ToolTipText = "Update component when the Rhino context has changed and you wish to re-reference the appropriate objects";

            Menu_AppendSeparator(menu);
           
            // Each check item compares the stored mode to its own value, so exactly one of the
            // three shows checked; the default of 1 checks Full Name.
            Menu_AppendItem(menu, "Short Name", ShortName_Clicked, true, GetValue("nameType", (int)nameMode.fullName) == (int)nameMode.shortName);
            Menu_AppendItem(menu, "Full Name", FullName_Clicked, true, GetValue("nameType", (int)nameMode.fullName) == (int)nameMode.fullName);
            Menu_AppendItem(menu, "Full Path", FullPath_Clicked, true, GetValue("nameType", (int)nameMode.fullName) == (int)nameMode.fullPath);
            
            Menu_AppendSeparator(menu);
            
            // Both recursion items share Menu_Clicked, which tells them apart by their text.
            Menu_AppendItem(menu, "Recursive", Menu_Clicked, true, GetValue("recursive", true));
            Menu_AppendItem(menu, "OneLevel", Menu_Clicked, true, !GetValue("recursive", true));
        }

        private void Menu_Clicked(Object sender, System.EventArgs e)
        {
            // A ToolStripMenuItem's ToString returns its text, so "Recursive" maps to 1 and
            // "OneLevel" to 0.
            int senderValue = sender.ToString() == "Recursive" ? 1 : 0;
            bool currValue = GetValue("recursive", true);

            // Clicking the mode that is already active returns before recording undo, so no empty
            // undo step or recompute happens. For example, when recursive is true and "Recursive"
            // is clicked, the check is 1 == 1.
            if (senderValue == (currValue ? 1 : 0))
            { return; }

            // The undo record is taken before SetValue so that undo restores the old setting.
            RecordUndoEvent("explode mode");

            SetValue("recursive", !currValue);

            Message = GetValue("recursive", true) ? "Recursive" : "OneLevel";

            this.ExpireSolution(true);
        }

        private void ShortName_Clicked(Object sender, System.EventArgs e)
        {
            RecordUndoEvent("name mode");

            SetValue("nameType", (int)nameMode.shortName);

            this.ExpireSolution(true);
        }

        private void FullName_Clicked(Object sender, System.EventArgs e)
        {
            RecordUndoEvent("name mode");

            SetValue("nameType", (int)nameMode.fullName);

            this.ExpireSolution(true);
        }

        private void FullPath_Clicked(Object sender, System.EventArgs e)
        {
            RecordUndoEvent("name mode");

            SetValue("nameType", (int)nameMode.fullPath);

            this.ExpireSolution(true);
        }

        /// <summary>
        /// Forces a recompute without changing any setting, so the block is processed again against
        /// the current Rhino context, then redraws.
        /// </summary>
        private void ComponentUpdate(Object sender, System.EventArgs e)
        {
            ExpireSolution(true);
            Instances.RedrawAll();
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            object goo = null;

            // When there is no input data, all three outputs stay empty.
            if (!DA.GetData(0, ref goo)) return;

            SelretoBlock block = goo as SelretoBlock;

            // Input that is not an SelretoBlock also leaves the outputs empty, with no message.
            if (block == null) return;

            //DefName
            string blockName = block.DefName;

            int mode = GetValue("nameType", (int)nameMode.fullName);

            if (mode == (int)nameMode.shortName)
            {
                // BlockShortName is given the definition name taken from the block itself.
                blockName = FrontUTFunctions.BlockShortName(block.DefName);
            }
            else if (mode == (int)nameMode.fullPath)
            {
                // Full Path prefers a non-empty source archive of instanceDef. Otherwise a linked
                // efInstanceDef gives Folder + Name + ".3dm" with no separator added, so Folder
                // "lib\\" and Name "Door" give "lib\\Door.3dm". If neither case applies, the name
                // stays DefName.
                if (block.instanceDef != null && block.instanceDef.SourceArchive != null && block.instanceDef.SourceArchive != "")
                {
                    blockName = block.instanceDef.SourceArchive;
                }
                else if (block.efInstanceDef != null && block.efInstanceDef.IsLinked)
                {
                   blockName = block.efInstanceDef.Folder + block.efInstanceDef.Name + ".3dm";
                }
            }
                                        
            //Plane            
            Rhino.Geometry.Plane insPlane = Plane.WorldXY;
            // Transforming world XY by the block's transform gives its insertion plane: a pure
            // move by (10,0,0) yields a plane at (10,0,0) with world axes.
            insPlane.Transform(block.xform);
            
            //Deconstruct Block
            bool recursive = GetValue("recursive", true);
            // ExplodeBlock receives the stored recursion mode, and its result fills the Geometry
            // list.
            IEnumerable<IGH_GeometricGoo> geo = block.ExplodeBlock(recursive);
            
            DA.SetDataList("Geometry", geo);
            // Name and Plane are item outputs; SetDataList by parameter name with one-element
            // arrays still yields one item each.
            DA.SetDataList("Name", new string[] { blockName });
            DA.SetDataList("Plane", new Plane[] { insPlane });
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            bool result = base.Read(reader);

            // base.Read restores the value table, so the label is recomputed here. Without this
            // step, a loaded OneLevel component would still show "Recursive" from the constructor.
            Message = GetValue("recursive", true) ? "Recursive" : "OneLevel";

            return result;
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Properties.Resources.Selreto_DeconstructBlock; }
        }
        public override Guid ComponentGuid
        {
            get { return new Guid("{4ce65b8a-ef44-4b3d-96cc-c3d9aaf73b29}"); }
        }
    }
}
