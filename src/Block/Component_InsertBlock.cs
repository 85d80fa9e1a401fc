using System;
using System.Drawing;
using System.Linq;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

using Rhino.Geometry;

namespace Selreto.Block
{
    public class Component_InsertBlock : GH_Component
    {
        /// <summary>
        ///   Public Constructor
        /// </summary>
        public Component_InsertBlock()
            : base(
                "Insert Block (R6)",
                "InBlock (R6)",
                @"Insert Blocks by Block Name. Output can be Tansformed using regular Grasshopper component and baked with Grasshopper Bake operation and Selreto Bake Component.",
                "Selreto (R6)", "05 Block"
            )
        {
        }

        /// <summary>
        ///   Input Parameters
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("BlockName", "N", "Specify the name of the block", GH_ParamAccess.item);
            // With this default, an unconnected plane leaves the block at the world origin with
            // world axes.
            pManager.AddPlaneParameter("Source Plane", "P", "Specify the target plane for orientation. Similar to B in Orient command.", GH_ParamAccess.item, Plane.WorldXY);
        }

        /// <summary>
        ///   Output Parameters
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Block", "G", "Block Definition from the Rhino Document");
        }

        /// <summary>
        ///   SolveInstance
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Rhino.RhinoDoc doc = Rhino.RhinoDoc.ActiveDoc;

            //BlockName
            string blockName = "";

            if (!DA.GetData<string>(0, ref blockName)) return;

            //Plane
            Plane plane = new Plane();
            if (!DA.GetData<Plane>(1, ref plane)) return;

            // The name is looked up in the active document when the component solves.
            Rhino.DocObjects.InstanceDefinition block = doc.InstanceDefinitions.Find(blockName);
            if (block == null)
            {
                // A name with no match gives a warning and no output.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, String.Format("Input name: {0} does not match any block name in the rhino document.", blockName));
                return;
            }

            // Maps world XY onto the input plane. A plane with origin (5,5,0) and world axes moves
            // the block by (5,5,0). The result is an SelretoBlock held in Grasshopper, not an
            // object added to the document.
            SelretoBlock geo = new SelretoBlock(block, Rhino.Geometry.Transform.PlaneToPlane(Plane.WorldXY,plane));
            DA.SetData(0, geo);
        }

        /// <summary>
        ///   Icon
        /// </summary>
        protected override Bitmap Icon
        {
            get { return Properties.Resources.Selreto_PlaceBlock; }
        }

        /// <summary>
        ///   Component GUID
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{6a9b71fd-0d46-407b-8da4-1e8e5a9946a6}"); }
        }
    }
}
