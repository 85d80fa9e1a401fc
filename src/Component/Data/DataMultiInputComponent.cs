/*
 * Gives data components a fixed primary input and output plus up to nine optional secondary
 * inputs, each with an output at the same index. Subclasses supply the name, which drives the
 * secondary input descriptions and a component nickname that grows with the number of inputs.
 * Inserting or removing an input adds or removes the matching output. VariableParameterMaintenance
 * then renames the secondary parameters, repairs any mismatch in counts and mirrors input names
 * onto outputs.
 */
using System;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;

namespace Selreto.Component.Data
{
	public abstract class DataMultiInputComponent : GH_Component, IGH_VariableParameterComponent
	{
		public DataMultiInputComponent( string name, string nickname, string description, string category, string subCategory )
		: base( name, nickname, description, category, subCategory )
		{
			// The setter also builds the description text that maintenance applies to the
			// secondary inputs, so it must run before maintenance does.
			LocalNickName = Name;
			UpdateNickname();
		}

		private string m_localNickName;
		private string m_paramDescription;

		public string LocalNickName
		{
			get { return this.m_localNickName; }
			// For example, the value "Shortest List Clean (R6)" gives "Optional list of branches
			// to perform Shortest List Clean (R6) on".
			set { this.m_localNickName = value; m_paramDescription = "Optional list of branches to perform " + value + " on"; }
		}

		#region Inherited Component Methods

		protected override void RegisterInputParams( GH_Component.GH_InputParamManager pManager )
		{
			pManager.AddGenericParameter( "Primary Data", "P", "Primary data tree to perform " + Name + " on", GH_ParamAccess.tree );
			pManager.AddGenericParameter( "Secondary Data", "1", "Optional list of branches to perform " + Name + " on", GH_ParamAccess.tree );

			pManager[1].Optional = true;
		}

		protected override void RegisterOutputParams( GH_Component.GH_OutputParamManager pManager )
		{
			pManager.AddGenericParameter( "Primary Data", "P", "Processed primary data stream", GH_ParamAccess.tree );
			pManager.AddGenericParameter( "Secondary Data", "1", "Synchronous data in 1", GH_ParamAccess.tree );
		}

		#endregion

		#region Implementations of IGH_VariableParameterMethods

		public bool CanInsertParameter( GH_ParameterSide side, int index )
		{
			if ( side == GH_ParameterSide.Output )
			{
				return false;
			}

			if ( index == 0 )
			{
				return false;
			}

			// A limit of 10 inputs means one primary input and nine secondary inputs.
			return Params.Input.Count < 10;
		}

		public bool CanRemoveParameter( GH_ParameterSide side, int index )
		{
			if ( side == GH_ParameterSide.Output )
			{
				return false;
			}

			return ( Params.Input.Count > 2 ) && index != 0;
		}

		public IGH_Param CreateParameter( GH_ParameterSide side, int index )
		{
			// Registering the output at the insert index keeps input i paired with output i.
			Params.RegisterOutputParam( new Param_GenericObject(), index );

			// The empty nickname signals maintenance to assign the next free digit.
			var param = new Param_GenericObject { NickName = string.Empty };
			return param;
		}

		public bool DestroyParameter( GH_ParameterSide side, int index )
		{
			Params.UnregisterOutputParameter( Params.Output[index] );

			return true;
		}

		public void VariableParameterMaintenance()
		{
			for ( int i = 1; i < Params.Input.Count; i++ )
			{
				var source = Params.Input[i];

				if ( source.NickName == string.Empty )
				{
					// This picks an unused character from "123456789" among the current inputs.
					source.NickName = GH_ComponentParamServer.InventUniqueNickname( "123456789", Params.Input );
				}

				source.Name = string.Format( "Secondary Data {0}", source.NickName );
				source.Description = m_paramDescription;

				source.Access = GH_ParamAccess.tree;

				source.Optional = true;
			}

			// Counts can differ, for example after loading a document, so outputs are rebuilt
			// before names are copied across.
			if ( Params.Output.Count != Params.Input.Count )
			{
				RepairParameterMatching();
			}

			for ( int j = 1; j < Params.Input.Count; j++ )
			{
				Params.Output[j].Name = Params.Input[j].Name;
				Params.Output[j].NickName = Params.Input[j].NickName;
				Params.Output[j].Description = string.Format( "Synchronous data in {0}", Params.Output[j].NickName );
				Params.Output[j].Access = GH_ParamAccess.tree;
			}

			UpdateNickname();
		}

		/// <summary>
		/// The nickname grows with the number of inputs; for "Shortest List Clean (R6)" it is
		/// "Short" for up to 2 inputs and "Shortest" for 3 or 4.
		/// </summary>
		private void UpdateNickname()
		{
			int count = Params.Input.Count;

			// Primary + Secondary
			if ( count <= 2 )
			{
				// This takes the first five characters of LocalNickName.
				NickName = LocalNickName.Substring( 0, 5 );
				return;
			}

			if ( count == 3 || count == 4 )
			{
				string[] names = LocalNickName.Split( ' ' );

				NickName = names[0];
				return;
			}

			// Only a count of 5 reaches this branch, which gives the first two words, for example
			// "Shortest List".
			if ( count == 4 || count == 5 )
			{
				string[] names = LocalNickName.Split( ' ' );

				NickName = names[0] + " " + names[1];
				return;
			}

			// Six or more inputs show the full name.
			if ( count > 5 )
			{
				NickName = LocalNickName;
				return;
			}
		}

		private string TrimName( string Name, int length )
		{
			return Name.Substring( 0, length );
		}

		private void RepairParameterMatching()
		{
			if ( Params.Output.Count == Params.Input.Count )
			{
				return;
			}

			// Outputs are added or removed only at the end until the two counts are equal.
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

			// The counts now match, so the maintenance call skips the repair step and the
			// recursion stops after one level.
			VariableParameterMaintenance();
		}

		#endregion
	}
}
