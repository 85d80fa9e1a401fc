/*
 * Pairs one piece of geometry with attribute data and outputs the pair as a single
 * attributed-geometry item. SolveInstance reads the geometry input, then the attributes input, and
 * stops with no output if either read fails. It duplicates the geometry and clears the reference
 * ID on a referenced duplicate. The output is then built from that duplicate and a new
 * SelretoAttributes constructed from the input attributes.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.DocObjects;
using System;
using System.Collections.Generic;
using System.Drawing;
namespace Selreto.Component.Attributes
{
	public class Component_CreateAttributeGeometry : EF_Component
		{

			public override GH_Exposure Exposure => GH_Exposure.hidden;
			public List<string> ExtKey = new List<string>();
			public List<string> ExtVal = new List<string>();


			public Component_CreateAttributeGeometry () : base("Create Attributed Geometry (R6)", "AttGeo (R6)", "Create objects with attributes", "Selreto (R6)", "Attributes") { }

			protected override void RegisterInputParams (GH_InputParamManager pManager)
			{
				pManager.AddGenericParameter("Geometry", "G", "Geometry to attribute", GH_ParamAccess.item);
				pManager.AddGenericParameter("Attributes", "A", "Attributes to assign to baked geometry", GH_ParamAccess.item);
			}

			protected override void RegisterOutputParams (GH_OutputParamManager pManager)
			{
				AddParameter<Param_AttributedGeometry>(pManager, "Attributed Geometry", "G", "Geometry with Attributes", GH_ParamAccess.item);
			}

			protected override void SolveInstance (IGH_DataAccess DA)
			{
				IGH_GeometricGoo geo = null;

				if(!DA.GetData("Geometry", ref geo))
				{
					return;
				}

				SelretoAttributes attributes = null;

				if(!DA.GetData("Attributes", ref attributes))
				{
					return;
				}

				SelretoAttributedGeometry attributedgeo = null;

				if(geo != null && attributes != null)
				{

					// Working on a duplicate means the reference ID is cleared on the copy, and
					// the incoming item is left unchanged.
					IGH_GeometricGoo geo_dup = geo.DuplicateGeometry();
					if(geo_dup != null)
					{
						if(geo_dup.IsReferencedGeometry)
						{
						// An empty reference ID detaches the duplicate from the Rhino object it
						// was read from.
						geo_dup.ReferenceID = Guid.Empty;
						}
					}

					// The attributes passed in are a new SelretoAttributes built from the input,
					// not the input instance itself.
					attributedgeo = new SelretoAttributedGeometry(geo_dup, new SelretoAttributes(attributes));
				}

				// If either input was null, attributedgeo is still null here, so the output
				// receives null.
				DA.SetData(0, attributedgeo);
			}

			protected override Bitmap Icon => Properties.Resources.CreateAttributedGeometry;

			public override Guid ComponentGuid => new Guid("{1b61c967-50c9-40fa-92cd-bd42dd13c4ca}");
		}
	}
