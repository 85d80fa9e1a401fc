/*
 * Clears user text from a referenced Rhino object and reports how many attribute-level entries
 * went away. After the activation check, it first clears the strings on the Grasshopper-side
 * geometry, then resolves the document object by reference ID, blanks every user string on its
 * attributes and geometry through removeUserText, and commits. The message compares the attribute
 * user string count before and after the commit, so strings on the geometry are cleared but not
 * counted.
 */
using Selreto.Properties;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Forms;

namespace Selreto.Component.Attributes
{
    public class Component_RemoveUserText : EF_ButtonComponent
    {
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.tertiary; }
        }

        /// <summary>
        /// Initializes a new instance of the Remove User Attributes component.
        /// </summary>
        public Component_RemoveUserText()
            : base("Remove User Attributes (R6)", "RemUA (R6)",
                "Remove all user attributes from Rhino Object",
                 "Selreto (R6)", "03 Attributes")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            AddParameter<Param_ExtendedGeometry>(pManager, "Geometry", "G", "Geometry to modify", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Acivate", "A", "Activate. Remove user attributes", GH_ParamAccess.item, false);
        }

        // Registers all the output parameters for this component.
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Message", "S", "Status Message",GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Runs only when ButtonActivate returns true or the Acivate input is true.
            if (!ButtonActivate())
            {
                bool mod = false;
                if (!DA.GetData(1, ref mod)) return;
                if (!mod) return;
            }

            // Input
            IGH_GeometricGoo geoGoo = null;
            if (!DA.GetData(0, ref geoGoo)) { return; }

            Rhino.DocObjects.RhinoObject rhObject = null;
            List<string> dataOut = new List<string>();
            // Non-referenced geometry has no document object to change, so the solve ends silently
            // without a message.
            if (!geoGoo.IsReferencedGeometry)
            {
                return;
            }
            System.Guid ID = geoGoo.ReferenceID;

            removeUserStrings(geoGoo);
            rhObject = FrontUTFunctions.get_objRef(ID).Object();
            int countBefore = rhObject.Attributes.UserStringCount;

            removeUserText(ref rhObject);

            rhObject.CommitChanges();

            int countAfter = rhObject.Attributes.UserStringCount;

            // E.g. 5 attribute strings before and 0 after gives "Removed 5 user attributes from
            // object".
            dataOut.Add("Removed " + (countBefore - countAfter).ToString() + " user attributes from object");

            DA.SetDataList(0, dataOut);
        }

        /// <summary>
        /// Overwrites each key with an empty string, first on the object's attributes and then on
        /// its geometry; a null geometry ends the method after the attribute pass. The loops walk
        /// collections fetched before the writes, so changing values does not shift the indices.
        /// </summary>
        public static void removeUserText(ref Rhino.DocObjects.RhinoObject obj)
        {
            if (obj == null) { return; }
            ObjectAttributes att = obj.Attributes;
            NameValueCollection nameCollection = null;
            nameCollection = att.GetUserStrings();
            if (nameCollection.Count > 0)
            {
                for (int i = 0; i <= nameCollection.Count - 1; i++)
                {
                    string key = nameCollection.GetKey(i).ToString();
                    att.SetUserString(key, "");
                }
            }

            Rhino.Geometry.GeometryBase geo = obj.Geometry;

            if (geo == null) { return; }

            nameCollection = geo.GetUserStrings();
            if (nameCollection.Count > 0)
            {
                for (int i = 0; i <= nameCollection.Count - 1; i++)
                {
                    string key = nameCollection.GetKey(i).ToString();
                    geo.SetUserString(key, "");
                }
            }
        }

        public static void removeUserStrings(object myObject)
        {
            // Acts on whatever geometry EF_GH_Convert.ToGeometryBase yields for the input; a null
            // or invalid result leaves it untouched.
            GeometryBase myGeo = EF_GH_Convert.ToGeometryBase(myObject);
            if (myGeo == null) { return; }
            if (myGeo.IsValid == false) { return; }
            NameValueCollection StrList = null;
            StrList = myGeo.GetUserStrings();
            if (myGeo != null)
            {
                StrList = myGeo.GetUserStrings();

                // Visits keys from the last index down to 0, e.g. 3 keys are handled at indices 2,
                // 1, then 0.
                for (int i = StrList.Count - 1, loopTo = 0; i >= loopTo; i -= 1)
                {
                    string key = StrList.GetKey(i).ToString();
                    myGeo.SetUserString(key, "");
                }
            }
        }
        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get { return Resources.removeUT; }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{f258740f-4aef-4690-9a49-47adf928eb94}"); }
        }
    }
}
