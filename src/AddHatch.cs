/*
 * Builds Selreto hatch objects from planar boundary curves, a pattern name, a rotation in degrees
 * and a scale, and outputs them for the Selreto bake component. The pattern name is looked up in
 * the active Rhino document's hatch pattern table, and the component stops with an error if the
 * name is not there. The constructor subscribes to changes in which sources feed the inputs. When
 * the Pattern input is rewired, FillStyleList fills a value list with the document's pattern
 * names. RemovedFromDocument detaches that handler again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Special;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino;
using System.Drawing;

namespace Selreto
{
	/// <summary>
	/// Hatch component, defines hatches from boundary curves.
	/// </summary>
	public class AddHatch : EF_Component 
	{
        public override GH_Exposure Exposure{ get  {return GH_Exposure.primary;} }
        public AddHatch() : base("Define Hatch (R6)", "Hatch (R6)", "Define hatch object to send to Selreto bake component", "Selreto (R6)", "04 Annotations")
        {
			// Removing the handler before adding it keeps it attached only once to this parameter
			// server.
			Params.ParameterSourcesChanged -= this.AnyParamChanged;
			Params.ParameterSourcesChanged += this.AnyParamChanged;
        }

		/// <summary>
		/// Only input-side changes to the wiring itself get through; index 1 is the Pattern input.
		/// </summary>
		private void AnyParamChanged(object sender, GH_ParamServerEventArgs e) {
			if (e.ParameterSide != GH_ParameterSide.Input) {
				return;
			}

			if (e.OriginalArguments.Type != GH_ObjectEventType.Sources) {
				return;
			}

			if (e.ParameterIndex == 1) {
				FillStyleList(1);
			}
		}

		public override void RemovedFromDocument(GH_Document document)
		{
			Params.ParameterSourcesChanged -= this.AnyParamChanged;
		}


		protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve", "C", "Planar curve that represents hatch boundary", GH_ParamAccess.list);
            pManager.AddTextParameter("Pattern", "[]P", "Hatch pattern name. Connect ValueList for active patterns.", GH_ParamAccess.item, "Solid");
            pManager.AddNumberParameter("Rotation", "R", "Pattern rotation degrees", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("Scale", "S", "Pattern scale", GH_ParamAccess.item, 1.0);
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }


        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Hatch", "H", "Hatch to be fed into Selreto bake component");
        }

        /// <summary>
        /// Builds a value list containing all the hatch patterns of the active document
        /// and connects it to the given input.
        /// </summary>
        /// <param name="listInput">Index of the input the value list is connected to</param>
        protected void FillStyleList(int listInput) {
            List<GH_ValueListItem> items = new List<GH_ValueListItem>();

            var mgr = Rhino.RhinoDoc.ActiveDoc.HatchPatterns;
            foreach (HatchPattern type in mgr) {
                String name = type.Name;
                // The item value is the name in double quotes, so the value list emits that name
                // as text; a pattern named P gets the display name P and the value "P" with
                // quotes.
                String value = "\"" + name + "\"";
                GH_ValueListItem item = new GH_ValueListItem(name, value);
                items.Add(item);
            }
            UpdateValList(listInput, items);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">
        /// The DA object can be used to retrieve data from input parameters and
        /// to store data in output parameters.
        /// </param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Curve> boundary = new List<Curve>(); ; //We need to declare variables and give them default values.
            // With no curves on the Curve input, the solve ends here and nothing is output.
            if (!DA.GetDataList(0, boundary)) return;
            string pattern = string.Empty;
            DA.GetData(1, ref pattern);
            // A null or empty pattern falls back to "Solid", the same as the input's default.
            if (string.IsNullOrEmpty(pattern))
            {
                pattern = "Solid";
            }
            double rotation = 0;
            DA.GetData(2, ref rotation);
            // The rotation is entered in degrees and converted here, so 90 becomes about 1.5708.
            rotation = DegreeToRadian(rotation);
            double scale = 1;
            DA.GetData(3, ref scale);

            // Trimming lets a name like " Solid " still match the table entry.
            String checkPattern = pattern.Trim();
            HatchPattern hp = Rhino.RhinoDoc.ActiveDoc.HatchPatterns.FindName(checkPattern);           
            if (hp == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Hatch pattern not found: " + checkPattern);
                return;
            }

            // Hatch.Create can return several hatches for one curve set, and uses the document's
            // absolute tolerance.
            Hatch[] h = Hatch.Create(boundary, hp.Index, rotation, scale, Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);

            List<SelretoHatch> hatches = new List<SelretoHatch>();
            // Each hatch is wrapped in SelretoHatch so the bake component can take it.
            foreach (Hatch t in h) {
                hatches.Add(new SelretoHatch(t));
            }
            DA.SetDataList(0, hatches);
        }

        /// <summary>
        /// For example, 45 degrees gives π·45/180 ≈ 0.7854 radians.
        /// </summary>
        public static double DegreeToRadian(double angle)
        {
            return System.Math.PI * angle / 180.0;
        }
        protected override Bitmap Icon
        {
            get
            {
                return Selreto.Properties.Resources.addHatch;
            }
        }

        public override Guid ComponentGuid
        {
            get
            {
                return new Guid("{83b2778c-19e9-4238-9949-82d9655302e4}");
            }
        }
    }
}
