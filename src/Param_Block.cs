/*
 * Defines a hidden Grasshopper parameter that holds SelretoBlock values on top of
 * EF_PersistentGeometryParam. Incoming GH_Guid data and blocks picked in Rhino both go through
 * EF_GH_Convert.IDToBlock. That method returns a block only when the id is found in the active
 * document and belongs to an instance object. The overrides for the Manage Collection and
 * Internalise Data menu entries have empty bodies, so the base class items are not added.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.DocObjects;
using Rhino.Input;
using System;
using System.Collections.Generic;

namespace Selreto
{
	/// <summary>
	/// Required by Grasshopper
	/// </summary>
	public class Param_Block : EF_PersistentGeometryParam<SelretoBlock>
	{
		public Param_Block() : base(new GH_InstanceDescription("Block (R6)", "Block (R6)", "Block Parameter (R6)", "Selreto (R6)", "08 Params"))
		{
		}
		
		public override Guid ComponentGuid
		{
			get
			{
				return new Guid("495b23ce-3dde-4803-afb5-d9c182855988");
			}
		}

		/// <summary>
		/// Supplies the empty block the base parameter uses as a starting value.
		/// </summary>
		protected override SelretoBlock InstantiateT()
		{
			return new SelretoBlock();
		}

		/// <summary>
		/// Only GH_Guid input is converted; any other data gives null here.
		/// </summary>
		protected override SelretoBlock PreferredCast(object data)
		{
			GH_Guid ghGuid = data as GH_Guid;
			if (ghGuid == null)
			{
				return null;
			}
			else
			{
				return EF_GH_Convert.IDToBlock(ghGuid.Value);
			}
		}

		#region UI methods

        /// <summary>
        /// Prompts the user to select a single block.
        /// </summary>
        /// <param name="value">The selected block.</param>
        protected override GH_GetterResult Prompt_Singular(ref SelretoBlock value)
        {
			// GetBlock returns null both when the user cancels and when the picked id is not a
			// block, and either case is reported as cancel.
			value = GetBlock();
            if (value == null)
            {
                return GH_GetterResult.cancel;
            }

            return GH_GetterResult.success;
			
        }

        /// <summary>
        /// Prompts the user to select multiple blocks.
        /// </summary>
        /// <param name="values">The selected blocks.</param>
        protected override GH_GetterResult Prompt_Plural(ref List<SelretoBlock> values)
        {
            values = GetBlocks();
            if (values == null || values.Count == 0)
            {
                return GH_GetterResult.cancel;
            }

			return GH_GetterResult.success;
        }

        ///  select a block
        private SelretoBlock GetBlock()
        {
			ObjRef objref = null;

            // Any result other than Success returns null. Only instance references can be picked.
            if (Rhino.Commands.Result.Success != RhinoGet.GetOneObject("Select Block", true, ObjectType.InstanceReference, out objref))
            {
                return null;
            }

            if (objref == null)
            {
                return null;
            }
			
			return EF_GH_Convert.IDToBlock(objref.ObjectId);
        }

        /// select multiple blocks
        private List<SelretoBlock> GetBlocks()
        {
            List<SelretoBlock> blocks = new List<SelretoBlock>();

            ObjRef[] objrefs = null;
            // The same filter and rule apply to multiple picks; an empty selection is reported as
            // cancel by Prompt_Plural.
            if (Rhino.Commands.Result.Success != RhinoGet.GetMultipleObjects("Select Block", true, ObjectType.InstanceReference, out objrefs))
            {
                return null;
            }

            if (objrefs == null)
            {
                return null;
            }

            for (int i = 0; i < objrefs.Length; i++)
            {
				// Each picked reference is resolved by id, the same route PreferredCast uses.
				blocks.Add(EF_GH_Convert.IDToBlock(objrefs[i].ObjectId));
            }

            return blocks;
        }

        #endregion

		#region Param Viewer Menu Construction
		/// <summary>
		/// The empty body leaves the base Manage Collection items out of the menu.
		/// </summary>
		protected override void Menu_AppendManageCollection(System.Windows.Forms.ToolStripDropDown menu)
		{

		}
		/// <summary>
		/// The empty body likewise leaves out the Internalise Data items.
		/// </summary>
		protected override void Menu_AppendInternaliseData(System.Windows.Forms.ToolStripDropDown menu)
		{

		}
		protected override System.Drawing.Bitmap Icon
		{
			get
			{
				return Properties.Resources.Selreto_ParamBlock;
			}
		}

		/// <summary>
		/// Hidden exposure keeps the parameter off the Grasshopper toolbar.
		/// </summary>
		public override GH_Exposure Exposure {
            get{ return GH_Exposure.hidden;}
        }

		#endregion
	}
}
