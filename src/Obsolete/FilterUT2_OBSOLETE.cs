/*
 * Filters referenced Rhino objects by user attribute during a Grasshopper solve; objects arrive as
 * a list, the key as one item and the values as a whole tree. Each non-null input is resolved
 * through FrontUTFunctions to its Rhino object. The branch path for the current solve iteration is
 * then looked up, and FrontUTFunctions.filterUT matches the objects against the key, the value
 * tree, the iteration and that path. The resulting tree goes to the first output.
 */
using System;
using System.Collections.Generic;
using Rhino;
using Rhino.DocObjects;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Selreto.Obsolete
{
    public class FilterUT2_OBSOLETE : GH_Component
    {
        public FilterUT2_OBSOLETE()
            : base("Filter By User Attributes", "FilterUA",
                "Filter objects by their User Attributes",
                "Selreto", "Z_Obsolete")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Geometry", "G", "Geometry to evaluate", GH_ParamAccess.list);
            pManager.AddTextParameter("Key", "K", "Key to match with referenced objects", GH_ParamAccess.item, "*");
            // Tree access hands the whole value tree to a single solve instead of one item per
            // iteration.
            pManager.AddTextParameter("Val", "V", "Value to match with referenced objects", GH_ParamAccess.tree, "*");
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Guid", "ID", "ID of passed object", GH_ParamAccess.list);
            pManager.Register_IntegerParam("Index", "i", "Index of passed object", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Get all parameters
            List<object> passedObjs = new List<object>();
            if (!DA.GetDataList(0, passedObjs)) return;
            if (passedObjs.Count.Equals(0)) return; //Nothing was passed as input for objects
            string key = null;
            if (!DA.GetData(1, ref key)) return;
            // A key made only of spaces passes this test and becomes an empty string after
            // trimming.
            if (!string.IsNullOrEmpty(key)) key = key.Trim();
            else return; //No Key passed as input
            GH_Structure<GH_String> values = new GH_Structure<GH_String>();
            if (!DA.GetDataTree(2, out values)) return;
            if (values.DataCount.Equals(0)) return;
            string value = string.Empty; 
            // The flattened list is used here only to detect a single "*" entry; for example, " *
            // " counts once it is trimmed.
            List<GH_String> valueList = values.FlattenData();
            if (valueList.Count.Equals(1))
            {
                if (valueList[0].ToString().Trim().Equals("*")) value = "*"; 
            }

            DataTree<object> objsToReport = new DataTree<object>();
            List<RhinoObject> targObjs = new List<RhinoObject>();
            foreach (object obj in passedObjs)
            {
                if (obj != null)
                {
                    // Null entries are skipped, so when the input holds nulls the positions in
                    // targObjs no longer match the input indices.
                    ObjRef objRef = FrontUTFunctions.get_objRef(FrontUTFunctions.get_id(obj));
                    targObjs.Add(objRef.Object());
                }
            }
            // Get current Branch
            int iter = DA.Iteration;
            // The path is derived from the iteration count, which places the results in the branch
            // of the current solve.
            GH_Path branchPath = FrontUTFunctions.getBranchPathByIteration(this, iter);
            // Filter objs
            objsToReport = FrontUTFunctions.filterUT(targObjs, key, values,iter, branchPath);
            // Assign Output
            DA.SetDataTree(0, objsToReport);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Selreto.Properties.Resources.FilterUT;
            }
        }

        public override Guid ComponentGuid
        {
            // Grasshopper matches saved definitions to this component through this GUID, so the
            // value must stay fixed.
            get { return new Guid("{9599af01-d5ee-4905-bad5-904c2d665908}"); }
        }

        public override GH_Exposure Exposure
        {
            get
            {
                // Hidden keeps the component off the toolbar, while existing definitions that use
                // it still open.
                return GH_Exposure.hidden;
            }
        }
    }
}
