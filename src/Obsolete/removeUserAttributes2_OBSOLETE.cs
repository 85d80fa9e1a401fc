/*
 * Removes user strings from the item passed in, or from the Rhino document object its ID resolves
 * to, but only while the Activate input is true. SolveInstance asks FrontUTFunctions.get_id for an
 * ID. An empty ID sends the item to removeUserStrings. Otherwise the document object is looked up,
 * stripped with removeUserText and committed, and the number of removed strings is reported.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;

namespace Selreto.Obsolete
{
    public class removeUserAttributes2_OBSOLETE : GH_Component
    {
        /// <summary>
        /// Read from the Activate input on every solve, so the reset at the end of SolveInstance
        /// lasts only until the next read.
        /// </summary>
        bool activate;


        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.hidden;
            }
        }

        public removeUserAttributes2_OBSOLETE() :
            base("Remove User Attributes", "remUA",
                "Remove all user attributes from Rhino Object",
                "Selreto", "Z_Obsolete")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Geometry", "G", "Geometry to evaluate", GH_ParamAccess.item);
            // Defaults to false, so nothing is removed until the input is set to true.
            pManager.AddBooleanParameter("Acivate", "A", "Activate. Remove user attributes", GH_ParamAccess.item, false);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Message", "S", "Status Message", GH_ParamAccess.list);
            pManager.Register_GenericParam("Geometry", "G", "Geometry with removed User Attributes", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Activate is read first, so while it is false the geometry is never touched and no
            // output is set.
            if (!DA.GetData(1, ref activate))
                return;

            if (!activate)
                return;

            object item = null;
            if (!DA.GetData(0, ref item))
                return;

            RhinoObject obj = null;
            List<string> outStatus = new List<string>();

            Guid objectGuid = new Guid();
            objectGuid = FrontUTFunctions.get_id(item);

            // if user wants to remove userstrings from object (no id)
            if (objectGuid.Equals(Guid.Empty))
            {
                FrontUTFunctions.removeUserStrings(ref item);
                outStatus.Add("Removed user attributes from object");
            }
            else
            {
                obj = FrontUTFunctions.get_objRef(objectGuid).Object();
                // The reported number is the count before minus the count after: 5 strings before
                // and 2 after gives "Removed 3 user attributes from object".
                int currentUTcount = obj.Attributes.UserStringCount;

                FrontUTFunctions.removeUserText(ref obj);
                // CommitChanges writes the changed attributes back to the Rhino document.
                obj.CommitChanges();
                int newUTcount = obj.Attributes.UserStringCount;
                int diff = currentUTcount - newUTcount;

                outStatus.Add("Removed " + diff + " user attributes from object");
            }

            DA.SetDataList(0, outStatus);
            // The item is output as received, or as updated by removeUserStrings; in the ID branch
            // the document object changes, not the item.
            DA.SetData(1, item);
            activate = false;
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Selreto.Properties.Resources.removeUT;
            }
        }

        public override Guid ComponentGuid
        {
            // This fixed GUID is how saved documents find the component, so changing it would
            // break their loading.
            get { return new Guid("{990e25cc-cec5-4fcd-95eb-6b6c65e0ccdb}"); }
        }
    }
}
