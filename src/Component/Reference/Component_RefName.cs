using Selreto.Component;
using GH_IO.Serialization;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Parameters.Hints;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input.Custom;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Timers;
using System.Resources;

namespace Selreto.Component.Reference
{
    /// <summary>
    /// Outputs the objects whose name matches the input, using the * wildcard rules of StringMatch.
    /// </summary>
    public class Component_RefName : EF_RefButtonComponent
    {
        #region inititalize component

        public Component_RefName()
            : base("Reference by Name (R6)", "RefName (R6)", "Reference Rhino objects by name. Also from worksessions","Selreto (R6)", "01 Reference")
        {
        }
        
        #endregion

        #region contextMenu
        #endregion

        #region registration
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Object name", "N", "Object name to reference", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            AddParameter<Param_ExtendedGeometry>(pManager, "Geometry", "G", "Referenced object", GH_ParamAccess.list);
        }
        #endregion

        #region solveinstance
        
        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="da">The da object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            //filter variable
            List<IGH_GeometricGoo> ids = new List<IGH_GeometricGoo>();

            //get docs
            RhinoDoc myActiveDoc = RhinoDoc.ActiveDoc;

            string myName = "*";
            if (DA.GetData(0, ref myName)) { }
            else { return; }

            // Trimming stops stray spaces around the input from breaking exact matches.
            myName = myName.Trim();
            RhinoObject[] objectsInDocument = myActiveDoc.Objects.FindByFilter(FilterSettings);
            if (objectsInDocument != null)
            {
                foreach (RhinoObject obj in objectsInDocument)
                {
                    ObjectAttributes attributes = obj.Attributes;
                    string name = obj.Name; //string name = attributes.Name; is bit faster, but reference files usually dont have a name attribute while they always have a name when gettting the FormattingForDisplay
                    // Objects with no name are never output.
                    if (name != null)
                    {
                        bool isMatch = StringMatch(myName, name);
                        if (isMatch) ids.Add(EF_GH_Convert.IDToGoo(obj.Id));
                    }
                }
            }

            DA.SetDataList(0, ids);
        }


        /// <summary>
        /// True when any name in any branch of input 0 matches the attribute name. A null attribute
        /// name never matches.
        /// </summary>
        protected override bool IsRelevantObject(ObjectAttributes att)
        {
            foreach (IGH_Goo myName in Params.Input[0].VolatileData.AllData(true))
            {
                string testName = "*";
                myName.CastTo(out testName);
                if (att.Name != null)
                {
                    bool isMatch = StringMatch(testName, att.Name);
                    if (isMatch) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A null or empty string on either side gives false. Without *, the names must be exactly
        /// equal and the match is case-sensitive.
        /// </summary>
        public static bool StringMatch(string userName, string systemName) {
            if (userName == null || userName.Equals(string.Empty)) return false;
            if (systemName == null || systemName.Equals(string.Empty)) return false;

            bool isMatch = false;
            if (userName.Contains("*"))
            {
                char[] mySplit = "*".ToCharArray();
                int userLastIndex = userName.Length - 1;
                // A * at both ends tests whether the text between them appears anywhere in the
                // name, after removing every *. A lone "*" leaves an empty string, so it matches
                // any non-empty name. "*ab*" matches "xaby".
                if (userName.IndexOf("*").Equals(0) & userName.LastIndexOf("*").Equals(userLastIndex))
                {
                    //StringMatch what is between
                    if (systemName.Contains(userName.Replace("*", "")))
                    {
                        isMatch = true;
                    }
                }
                else if (userName.IndexOf("*").Equals(0) & !userName.LastIndexOf("*").Equals(userLastIndex))
                {
                    //Last
                    if (systemName.EndsWith(userName.Replace("*", "")))
                    {
                        isMatch = true;
                    }
                }
                else if (userName.LastIndexOf("*").Equals(userLastIndex) & !userName.IndexOf("*").Equals(0))
                {
                    //Start
                    if (systemName.StartsWith(userName.Replace("*", "")))
                    {
                        isMatch = true;
                    }
                }
                else if ((!userName.IndexOf("*").Equals(0)) & (!userName.LastIndexOf("*").Equals(userLastIndex)))
                {//(indexOfFirst * and indexOfLast * don't start or end with *)
                    if (systemName.StartsWith(userName.Split(mySplit, StringSplitOptions.RemoveEmptyEntries)[0])
                        & systemName.EndsWith(userName.Split(mySplit, StringSplitOptions.RemoveEmptyEntries)[userName.Split(mySplit, StringSplitOptions.RemoveEmptyEntries).Length - 1]))
                    {//starts with first and ends with last int split array
                        isMatch = true;
                    }
                }
            }
            else isMatch = userName.Equals(systemName);


            return isMatch;
        }

        #endregion

        #region Additional component functions, properties etc..

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.RefName;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{b261713e-0681-46d9-af9e-42a94b84354f}"); }
        }
        #endregion
    }
}
