using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Drawing;
using System.Linq;

using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.Documentation;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Special;


using Microsoft.VisualBasic;
using Selreto.Properties;

namespace Selreto.Component.Attributes
{
    /// <summary>
    /// Filters geometry by object name. The output is a tree whose branches come from the Name
    /// tree, built by filterGeo.
    /// </summary>
    public class Component_FilterName : EF_Component
    {
        public Component_FilterName()
            : base("Filter By Name (R6)", "FilterName (R6)", "Filter Objects by their Name", "Selreto (R6)", "02 Filter")
        {

        }


        public override GH_Exposure Exposure
        {
            get
            {
                return (GH_Exposure.primary);
            }
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {

            AddParameter<Param_ExtendedGeometry>(pManager, "Geometry", "G", "Geometry to evaluate", GH_ParamAccess.list);
            // Tree access lets the whole Name tree be read in one solve, so its structure can
            // shape the output. "*" is the default when nothing is connected.
            pManager.AddTextParameter("Name", "N", "Name to match with referenced objects", GH_ParamAccess.tree, "*");
            return;

        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {

            AddParameter<Param_ExtendedGeometry>(pManager, "Geometry", "G", "Geometry of passed object", GH_ParamAccess.list);


            return;

        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {



            //The idea behind this component is to create branches corresponding to the
            //functions that it is operating on. 

            //This will require checking for input tree structure
            //This will allow for first level evaluation... etc...

            List<IGH_GeometricGoo> inGeo = new List<IGH_GeometricGoo>();
            if (!DA.GetDataList(0, inGeo))
                return;
            if (inGeo.Count == 0)
                return;


            //Get the Structure
            GH_Structure<GH_String> inNameStruct = new GH_Structure<GH_String>();

            if (!DA.GetDataTree(1, out inNameStruct))
                return;

            // Without any name pattern, nothing is output for this iteration.
            if ((inNameStruct.DataCount.Equals(0)))
                return;



            // The iteration number selects the branch path handed to filterGeo, so each solve
            // writes to its own branch of the output.
            int index = DA.Iteration;

            GH_Path currPath = FrontUTFunctions.getBranchPathByIteration(this, index);

            List<List<GH_Path>> transferList = new List<List<GH_Path>>();

            //Now create the structure of the output data using the Structure filterGeo
            //Support the referenced Geo and SourceGeo through Polymorphism in a single logic. 

            DataTree<IGH_GeometricGoo> outGeo =
                EF_FilterFunctions.filterGeo<IGH_GeometricGoo>(inGeo, string.Empty, inNameStruct, currPath,
                                                            getName, out transferList, false);


            DA.SetDataTree(0, outGeo);



            return;

        }



        /// <summary>
        /// This function allows you to extract the name value from a GH_Objec
        /// </summary>
        private string getName(IGH_GeometricGoo g, string key)
        {

            //This is not a very efficient method. It returns a value, then reverts to the type, then it checks the value.
            ObjectAttributes att = FrontUTFunctions.GetObjAttFromGoo(g);

            if (att == null)
                return null;

            return att.Name;

        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Selreto.Properties.Resources.Selreto_FilterName;
            }
        }

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{54069B87-BE43-41BB-8E56-57FD92BE9FC0}"); }
        }
    }
}
