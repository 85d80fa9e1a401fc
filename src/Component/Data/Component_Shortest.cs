/*
 * Trims every connected input list to the length of the shortest connected list and writes each
 * trimmed list to the output with the same index. The input and output handling comes from
 * DataMultiInputComponent. Before each solve, outputs are renamed from upstream "EF_Data" sources,
 * as in the duplicate component.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

using Rhino.Geometry;

namespace Selreto.Component.Data
{
	public class Component_Shortest : DataMultiInputComponent
	{
		public Component_Shortest()
		: base( "Shortest List Clean (R6)", "Shortest (R6)", "Shrink a collection of lists to the shortest length amongst them. Empty lists have length 0", "Selreto (R6)", "07 Data" )
		{
		}

		protected override void BeforeSolveInstance()
		{
			SetOutPutName();
		}

		private void SetOutPutName()
		{
			foreach ( IGH_Param item in Params.Input[0].Sources )
			{
				if ( item.TypeName == "EF_Data" )
				{
					Params.Output[0].Name = item.NickName;
					break;
				}
			}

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

		protected override void SolveInstance( IGH_DataAccess DA )
		{
			List<List<IGH_Goo>> branches = new List<List<IGH_Goo>>();
			List<int> indices = new List<int>();
			int shortestCount = int.MaxValue;

			// Inputs with no wires are skipped entirely, so they neither shorten the others nor
			// receive output.
			for ( int i = 0; i < Params.Input.Count; i++ )
			{
				if ( Params.Input[i].SourceCount == 0 )
				{
					continue;
				}

				List<IGH_Goo> branch = new List<IGH_Goo>();

				DA.GetDataList( i, branch );

				branches.Add( branch );
				// indices maps each collected list back to its parameter index, because skipped
				// inputs make the two positions differ.
				indices.Add( i );

				// For example, connected lengths 5, 3 and 0 give a shortest count of 0, so every
				// list is emptied.
				shortestCount = Math.Min( shortestCount, branch.Count );
			}

			for ( int j = 0; j < branches.Count; j++ )
			{
				List<IGH_Goo> branch = branches[j];

				if ( branch.Count > shortestCount )
				{
					// This keeps the first shortestCount items and drops the rest; with no
					// connected input, shortestCount stays int.MaxValue and nothing is written.
					branch.RemoveRange( shortestCount, branch.Count - shortestCount );

					DA.SetDataList( indices[j], branch );
				}
				else
				{
					DA.SetDataList( indices[j], branch );
				}
			}
		}

		protected override Bitmap Icon => Properties.Resources.Selreto_ShortestListClean2;

		public override Guid ComponentGuid => new Guid( "{2f352ead-3172-4f3c-bb7c-2207b839db92}" );
	}
}
