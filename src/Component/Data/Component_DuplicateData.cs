/*
 * Duplicates each secondary input list once per item of the primary source list, so the secondary
 * data lines up item for item with the source. A stored "Clean Tree" flag, which defaults to true,
 * decides whether null source items are skipped. The context menu, the Message label and document
 * loading all read that one flag. The variable-parameter methods keep one output at the same index
 * as each input and mirror the input names onto it. Before each solve, an output takes the
 * nickname of an upstream "EF_Data" source when one is connected.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using GH_IO.Serialization;
using Grasshopper.Kernel.Parameters;

using Selreto.Properties;

namespace Selreto.Component.Data
{
	public class Component_DuplicateData : GH_Component, IGH_VariableParameterComponent
	{
		public Component_DuplicateData( )
		: base( "Duplicate Data Match (R6)", "Dup (R6)", "Duplicate data based on source data tree", "Selreto (R6)", "07 Data" )
		{
			// GetValue returns true for a component that has never stored the flag, so a new
			// component starts in clean mode.
			if ( GetValue( "Clean Tree", true ) == true )
			{
				Message = "Clean";
			}
			else
			{
				Message = "No Clean";
			}
		}

		public override Guid ComponentGuid { get { return new Guid( "{1630bf92-7fdf-48b0-90f5-8e151014db7b}" ); } }

		public override void AppendAdditionalMenuItems( ToolStripDropDown menu )
		{
			base.AppendAdditionalMenuItems( menu );
			// Both menu entries read the same stored flag, so only one of them shows a check mark.
			var cleanTreeMenuItem = Menu_AppendItem( menu, "Clean Tree", Menu_Clicked, true, GetValue( "Clean Tree", true ) );
			cleanTreeMenuItem.ToolTipText = "When checked, null items will be removed from the tree";
			var dontCleanTreeMenuItem = Menu_AppendItem( menu, "Don't Clean Tree", Menu_Clicked, true, GetValue( "Clean Tree", true ) == false );
		}

		private void Menu_Clicked( object sender, EventArgs e )
		{
			// ToolStripItem.ToString returns the item's text, so the text of the clicked entry
			// picks the mode; any other text counts as "don't clean".
			int selectedValue = ( sender.ToString() == "Clean Tree" ) ? 1 : 0;

			// Clicking the entry that is already checked returns here, so no undo record is made
			// and no recompute happens.
			if ( this.GetValue( "Clean Tree", true ) == ( selectedValue == 1 ) == true ) { return; }

			// The undo record is taken before the flag changes, so undoing restores the previous
			// mode.
			RecordUndoEvent( "clean mode" );

			// A plain toggle is enough because the early return guarantees that the requested mode
			// differs from the current one.
			this.SetValue( "Clean Tree", !GetValue( "Clean Tree", true ) );

			if ( GetValue( "Clean Tree", true ) == true )
			{
				Message = "Clean Tree";
			}
			else
			{
				Message = "No Clean";
			}

			ExpireSolution( true );
		}

		protected override void BeforeSolveInstance()
		{
			SetOutPutName();
		}

		private void SetOutPutName()
		{
			// Only the first source with type name "EF_Data" is used; when none matches, the
			// output keeps its current name.
			foreach ( IGH_Param item in Params.Input[0].Sources )
			{
				if ( item.TypeName == "EF_Data" )
				{
					Params.Output[0].Name = item.NickName;
					break;
				}
			}

			// This relies on an output existing at every input index, which the parameter
			// maintenance keeps true.
			for ( int i = 1; i < Params.Input.Count; i++ )
			{
				foreach ( IGH_Param item in Params.Input[i].Sources )
				{
					if ( item.TypeName == "EF_Data" )
					{
						Params.Output[i].Name = item.NickName;
						break;
					}
				}
			}
		}

		public override bool Read( GH_IReader reader )
		{
			// base.Read restores the stored values first, so the flag read afterwards matches the
			// loaded document.
			bool state = base.Read( reader );

			if ( GetValue( "Clean Tree", true ) == true )
			{
				Message = "Clean Tree";
			}
			else
			{
				Message = "No Clean";
			}

			return state;
		}

		protected override void RegisterInputParams( GH_InputParamManager pManager )
		{
			pManager.AddGenericParameter( "Source Data Tree", "S", "Source data tree to match", GH_ParamAccess.tree );
			pManager.AddGenericParameter( "Secondary Data", "1", "Optional list of items to duplicate", GH_ParamAccess.tree );

			pManager[1].Optional = true;
		}

		protected override void RegisterOutputParams( GH_OutputParamManager pManager )
		{
			pManager.AddGenericParameter( "Source Data", "S", "Primary data stream", GH_ParamAccess.tree );
			pManager.AddGenericParameter( "Secondary Data", "1", "Synchronous data in 1", GH_ParamAccess.tree );
		}

		protected override void SolveInstance( IGH_DataAccess DA )
		{
			List<IGH_Goo> sourceData = new List<IGH_Goo>();
			List<IGH_Goo> secondaryData = new List<IGH_Goo>();

			bool cleanTree = GetValue( "Clean Tree", true );

			// Primary Data
			if ( DA.GetDataList( 0, sourceData ) == false ) { return; }

			// Don't do anything if no data exists
			if ( sourceData.Count == 0 ) { return; }

			// Input 0 is the source, so the loop covers only the secondary inputs.
			for ( int j = 1; j <= Params.Input.Count - 1; j++ )
			{
				List<IGH_Goo> inputData = new List<IGH_Goo>();
				List<IGH_Goo> outputData = new List<IGH_Goo>();

				// Secondary Input
				if ( DA.GetDataList( j, inputData ) == false ) { continue; }

				// For example, source [a, null, b] with input [x, y] gives [x, y, x, y] in clean
				// mode and [x, y, x, y, x, y] without it.
				foreach ( IGH_Goo item in sourceData )
				{
					// A null skipped here only shortens the secondary outputs; the primary output
					// still receives the unfiltered source list.
					if ( item == null && cleanTree == true ) { continue; }

					secondaryData.Add( item );
					outputData.AddRange( inputData );
				}

				DA.SetDataList( j, outputData );
			}

			// The source list is written back as read, so primary and secondary outputs come from
			// the same solve.
			DA.SetDataList( 0, sourceData );
		}

		#region Implementations of IGH_VariableParameterMethods

		public bool CanInsertParameter( GH_ParameterSide side, int index )
		{
			if ( side == GH_ParameterSide.Output ) { return false; }

			if ( index == 0 ) { return false; }

			// New inputs can only go after the source input, and at most 10 inputs are allowed.
			return ( Params.Input.Count < 10 );
		}

		public bool CanRemoveParameter( GH_ParameterSide side, int index )
		{
			if ( side == GH_ParameterSide.Output ) { return false; }

			// At least the source and one secondary input always remain.
			return ( Params.Input.Count > 2 ) && index != 0;
		}

		public IGH_Param CreateParameter( GH_ParameterSide side, int index )
		{
			// Adding an output at the same index keeps input i paired with output i.
			Params.RegisterOutputParam( new Param_GenericObject(), index );

			// The empty nickname tells VariableParameterMaintenance to invent a digit nickname for
			// this input.
			var param = new Param_GenericObject { NickName = String.Empty };
			return param;
		}

		public bool DestroyParameter( GH_ParameterSide side, int index )
		{
			// Removing the output at the same index keeps the pairing intact after an input is
			// deleted.
			Params.UnregisterOutputParameter( Params.Output[index] );

			return true;
		}

		public void VariableParameterMaintenance()
		{
			for ( int i = 1; i < Params.Input.Count; i++ )
			{
				var source = Params.Input[i];

				if ( source.NickName == String.Empty )
				{
					// This picks an unused character from "123456789"; with the cap of 10 inputs,
					// there are always enough for the 9 secondary inputs.
					source.NickName = GH_ComponentParamServer.InventUniqueNickname( "123456789", Params.Input );
				}

				source.Name = String.Format( "Secondary Data {0}", source.NickName );
				source.Description = "Optional list of data to duplicate synchronously";

				source.Access = GH_ParamAccess.tree;

				source.Optional = true;
			}

			// Outputs can get out of step with inputs, for example after loading a document, so
			// they are rebuilt before the names are copied.
			if ( Params.Output.Count != Params.Input.Count )
			{
				RepairParameterMatching();
			}

			for ( int j = 1; j < Params.Input.Count; j++ )
			{
				Params.Output[j].Name = Params.Input[j].Name;
				Params.Output[j].NickName = Params.Input[j].NickName;
				Params.Output[j].Description = String.Format( "Synchronous data in {0}", Params.Output[j].NickName );
				Params.Output[j].Access = GH_ParamAccess.tree;
			}

			UpdateNickname();
		}

		private void UpdateNickname()
		{
			int count = Params.Input.Count;

			// With only the source and one secondary input, this is the shortest nickname.
			if ( count <= 2 )
			{
				NickName = "Dup";
				return;
			}

			if ( count == 3 || count == 4 )
			{
				NickName = "Duplicate";
				return;
			}

			if ( count > 4 )
			{
				NickName = "Duplicate Data";
				return;
			}
		}

		private void RepairParameterMatching()
		{
			if ( Params.Output.Count == Params.Input.Count )
			{
				return;
			}

			// Outputs are added or removed only at the end until the counts match.
			while ( Params.Output.Count != Params.Input.Count )
			{
				if ( Params.Output.Count < Params.Input.Count )
				{
					Params.RegisterOutputParam( new Param_GenericObject() );
				}
				else
				{
					Params.UnregisterOutputParameter( Params.Output[Params.Output.Count - 1] );
				}
			}

			// The counts now match, so this call does not reach the repair step again and the
			// recursion ends.
			VariableParameterMaintenance();
		}

		#endregion

		protected override System.Drawing.Bitmap Icon
		{
			get { return Resources.Selreto_DuplicateData; }
		}
	}
}
