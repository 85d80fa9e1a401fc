/*
 * Reports the IDs of objects whose user text under one key equals one value, compared
 * case-insensitively. When the value is "*", any object with a non-empty value under the key is
 * reported instead. The key is trimmed, and an empty value stops the solve. Each non-null input is
 * turned into an ID and looked up in the document through FrontUTFunctions, and matching IDs are
 * output as a list in input order.
 */
using System;
using System.Collections.Generic;
using Rhino;
using Rhino.DocObjects;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Selreto.Obsolete
{
    public class FilterUT_OBSOLETE : GH_Component
    {
        public FilterUT_OBSOLETE()
            : base("Filter By User Text [OBSOLETE]", "FilterUT",
                "Filter objects by their User Text",
                "Selreto", "Attributes")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Geometry", "G", "Geometry to evaluate", GH_ParamAccess.list);
            pManager.AddTextParameter("Key", "K", "Key to match with referenced objects", GH_ParamAccess.item, "*");
            pManager.AddTextParameter("Val", "V", "Value to match with referenced objects", GH_ParamAccess.item, "*");
            pManager[2].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Guid", "ID", "ID of referenced object", GH_ParamAccess.list);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<object> passedObs = new List<object>();
            if (!DA.GetDataList(0, passedObs)) return;
            string key = null;
            if (!DA.GetData(1, ref key)) return;
            // An empty or null key is kept as it is and is still used in the lookup below.
            if (!string.IsNullOrEmpty(key)) key = key.Trim();
            string newVal = string.Empty;
            if (!DA.GetData(2, ref newVal)) return;
            if (string.IsNullOrEmpty(newVal)) return;
            if (newVal == null) return;
            newVal = newVal.Trim();
            // A value such as "A*" only raises a warning; the search still runs and compares the
            // "*" as a literal character.
            if (newVal.Contains("*") && newVal.Length > 1)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, " * are not allowed as part of Values in this component");
            }
            Guid objID = Guid.Empty;
            List<Guid> guidsToReport = new List<Guid>();
            foreach (object obj in passedObs)
            {
                if (obj != null)
                {
                    objID = FrontUTFunctions.get_id(obj);
                    // The null-conditional calls turn a missing reference or object into a null
                    // value, so that object is skipped.
                    string val = FrontUTFunctions.get_objRef(objID)?.Object()?.Attributes.GetUserString(key);
                    // Objects without the key, or with an empty string stored under it, are left
                    // out even when the value is "*".
                    if (!string.IsNullOrEmpty(val))
                    {
                        // Otherwise both sides are upper-cased, so a stored "Steel" and a
                        // requested "STEEL" both become "STEEL" and match.
                        if (newVal.Equals("*")) guidsToReport.Add(objID);
                        else if (val.ToUpper().Equals(newVal.ToUpper())) guidsToReport.Add(objID);
                    }
                }
            }
            // Output is a flat list even though the inputs may come from several branches.
            DA.SetDataList(0, guidsToReport);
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
            get { return new Guid("{3807d00b-854d-4a83-93a4-416b8bc0e726}"); }
        }
        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.hidden;
            }
        }
    }
}
