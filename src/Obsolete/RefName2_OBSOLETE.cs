/*
 * Lists the IDs of Rhino objects whose name matches the Object name text through
 * FrontUTFunctions.StringMatch. It uses the same OnlyVisible and OnlyReferenced menu toggles as
 * the layer-based component. Each solve clears the IDlist field and refills it from a filtered
 * enumeration of the active document. IsRelevantObject answers whether an object was in the last
 * result or whether its name fits the stored name under Like.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;
using Grasshopper;
using System.Windows.Forms;
using Grasshopper.GUI.Canvas;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Grasshopper.Kernel.Data;

namespace Selreto.Obsolete
{
    public class RefName2_OBSOLETE : GH_Component
    {
        /// <summary>
        /// Last name read by SolveInstance, trimmed, and also read by IsRelevantObject.
        /// </summary>
        private String objName;

        #region GUICustom

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.hidden; }
        }

        private void onOnlyVisible(Object sender, EventArgs e)
        {
            // GetValue defaults to false, so the first click enables the filter. The recompute
            // then applies it straight away.
            SetValue("OnlyVisible", !GetValue("OnlyVisible", false));
            ExpireSolution(true);
        }

        private void onOnlyReferenced(Object sender, EventArgs e)
        {
            SetValue("OnlyReferenced", !GetValue("OnlyReferenced", false));
            ExpireSolution(true);
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);

            // The menu is built each time it opens, so the check marks mirror the stored values.
            Menu_AppendItem(menu, "Update Component", new EventHandler(ComponentUpdate)).ToolTipText = "Update component when the Rhino context has changed and you wish to re-reference the appropriate objects";
            Menu_AppendItem(menu, "Only visible objects", new EventHandler(onOnlyVisible), true, GetValue("OnlyVisible", false)).ToolTipText = "When checked, OnlyVisible objects will be referenced";
            Menu_AppendItem(menu, "Only referenced objects", new EventHandler(onOnlyReferenced), true, GetValue("OnlyReferenced", false)).ToolTipText = "When checked, only objects from worksession files will be referenced";
        }

        protected override void ValuesChanged()
        {
            // Only the visible-only state is shown in the message; OnlyReferenced alone leaves it
            // blank.
            if (GetValue("OnlyVisible", false))
            {
                Message = "Only Visible";
            }
            else
            {
                Message = "";
            }
        }

        private void ComponentUpdate(Object sender, EventArgs e)
        {
            ExpireSolution(true);
            // Repaints the canvases so the new result and message appear at once.
            Instances.RedrawAll();

        }
        #endregion


        /// <summary>
        /// The field initializer and the constructor both create a list, so IDlist is never null
        /// before the first solve.
        /// </summary>
        List<Guid> IDlist = new List<Guid>();
        public RefName2_OBSOLETE()
          : base("Reference by Name", "RefName", "Reference Rhino objects by name. Also from worksessions", "Selreto", "Z_Obsolete")
        {
            IDlist = new List<Guid>();
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Object name", "N", "Object name to reference", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Guid", "ID", "ID's of referenced objects", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            
            // Clearing happens before the input is read, so a solve with no name also drops the
            // previous matches that IsRelevantObject consults.
            IDlist.Clear();

            RhinoDoc rd = RhinoDoc.ActiveDoc;

            if (!DA.GetData(0, ref objName)) return;

            // Only leading and trailing whitespace is removed before matching.
            objName = objName.Trim();

            ObjectEnumeratorSettings settings = new ObjectEnumeratorSettings();
            // Checking OnlyReferenced leaves only objects from reference files, because
            // ReferenceObjects is always true. OnlyVisible adds the visible filter and drops
            // hidden objects.
            settings.ActiveObjects = !GetValue("OnlyReferenced", false);
            settings.VisibleFilter = GetValue("OnlyVisible", false);
            settings.HiddenObjects = !GetValue("OnlyVisible", false);
            settings.ReferenceObjects = true;


            // FindByFilter returns an array, and the null check guards the loop.
            RhinoObject[] objs = rd.Objects.FindByFilter(settings);

            if (objs != null)
            {

                foreach (RhinoObject obj in objs)
                {
                    string name = obj.Name;

                    // The pattern is passed first and the object's name second.
                    if (FrontUTFunctions.StringMatch(objName, name))
                    {
                        IDlist.Add(obj.Id);
                    }
                }
            }

            DA.SetDataList(0, IDlist);
        }

        private bool IsRelevantObject(RhinoObject obj)
        {
            // An object from the last result counts as relevant even if its name has since
            // changed.
            if (IDlist.Contains(obj.Id)) return true;

            // The Binary compare method makes Like case-sensitive: "Beam*" matches "Beam_01" but
            // not "beam_01".
            if (obj.Document != null && Operators.LikeString(obj.Name, objName, CompareMethod.Binary))
            {
                return true;
            }

            return false;
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Selreto.Properties.Resources.RefName;
            }
        }

        public override Guid ComponentGuid
        {
            // Saved definitions locate the component by this GUID, so it must not change.
            get { return new Guid("{75c73311-8f37-4dff-b2f1-485c34681aea}"); }
        }
    }
}
