/*
 * Lists the IDs of Rhino objects whose layer name or full layer path matches a Visual Basic Like
 * pattern from the Layer name input. Two context-menu toggles, stored as the component values
 * OnlyVisible and OnlyReferenced, shape the enumeration settings that SolveInstance builds.
 * Toggling either one flips its stored value and re-solves, and ValuesChanged reflects the
 * visible-only state in the component message. IsRelevantObject reads each object's layer from the
 * object's own document and tests it against the pattern held in layerName. IDlist is rebuilt on
 * every solve.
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

namespace Selreto.Obsolete
{
    public class RefLayer2_OBSOLETE : GH_Component
    {

        #region GUI Controls and Events


        /// <summary>
        /// Hidden exposure keeps the component off the toolbar while saved definitions that contain
        /// it still load.
        /// </summary>
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.hidden; }
        }

        public override void ExpireSolution(bool recompute)

        {

            // Passes straight to the base. With recompute true the component is expired and
            // scheduled to solve again.
            base.ExpireSolution(recompute);

        }

        private void onOnlyVisible(Object sender, EventArgs e)

        {
            // GetValue returns false for a value that was never set, so the first click turns the
            // filter on. ExpireSolution(true) makes the output follow the new filter at once.
            SetValue("OnlyVisible", !GetValue("OnlyVisible", false));
            ExpireSolution(true);
        }

        private void onOnlyReferenced(Object sender, EventArgs e)

        {
            // Same toggle-and-recompute pattern as onOnlyVisible, for the reference-files-only
            // filter that SolveInstance applies through ActiveObjects.
            SetValue("OnlyReferenced", !GetValue("OnlyReferenced", false));
            ExpireSolution(true);
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)

        {

            base.AppendAdditionalMenuItems(menu);



            Menu_AppendItem(menu, "Update Component", new EventHandler(ComponentUpdate)).ToolTipText = "Update component when the Rhino context has changed and you wish to re-reference the appropriate objects";

            // The menu is built each time it opens, so the check marks always show the currently
            // stored values.
            Menu_AppendItem(menu, "Only visible objects", new EventHandler(onOnlyVisible), true, GetValue("OnlyVisible", false)).ToolTipText = "When checked, OnlyVisible objects will be referenced";

            Menu_AppendItem(menu, "Only referenced objects", new EventHandler(onOnlyReferenced), true, GetValue("OnlyReferenced", false)).ToolTipText = "When checked, only objects from worksession files will be referenced";

        }

        protected override void ValuesChanged()

        {

            // Runs when a stored value changes. Only OnlyVisible is shown in the message, so with
            // just OnlyReferenced checked the message stays blank.
            if (GetValue("OnlyVisible", false) == true)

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

            // Repaints the canvases so the new result and message appear without waiting for
            // another redraw.
            Instances.RedrawAll();



        }

        #endregion



        /// <summary>
        /// Pattern tested by IsRelevantObject through LayerFilter. Its starting value "*" matches
        /// any layer name under Like.
        /// </summary>
        private string layerName;

        private bool r_includeLocked;

        private bool r_includeHidden;



        /// <summary>
        /// IDs found by the latest solve; replaced with a fresh list at the start of each solve.
        /// </summary>
        private List<Guid> IDlist;



        public RefLayer2_OBSOLETE()
          : base("Reference by Layer", "RefLay", "Reference Rhino objects by layer. Also from worksessions", "Selreto", "Z_Obsolete")
        {

            layerName = "*";

            r_includeLocked = true;

            r_includeHidden = true;

            IDlist = new List<Guid>();

        }



        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)

        {

            pManager.AddTextParameter("Layer name", "L", "Layer name to reference objects from", GH_ParamAccess.item);

        }



        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)

        {

            pManager.Register_GenericParam("Guid", "ID", "ID's of referenced objects", GH_ParamAccess.list);

        }



        protected override void SolveInstance(IGH_DataAccess DA)

        {

            if (!DA.GetData(0, ref layerName)) return;



            // An empty layer name ends the solve before any search, so ID stays empty.
            if (String.IsNullOrEmpty(layerName)) return;



            // Only leading and trailing whitespace is removed: " Walls " becomes "Walls", but
            // inner spaces stay part of the pattern.
            layerName = layerName.Trim();





            // A fresh list per solve, so the output holds only this solve's matches.
            IDlist = new List<Guid>();



            RhinoDoc rd = RhinoDoc.ActiveDoc;

            if (rd == null) return;



            ObjectEnumeratorSettings settings = new ObjectEnumeratorSettings();

            // ReferenceObjects is always true below, so checking OnlyReferenced removes the active
            // document's own objects and leaves only objects from reference files. With both
            // toggles off, active and reference objects, hidden or not, are all listed.
            settings.ActiveObjects = !GetValue("OnlyReferenced", false);

            // OnlyVisible both turns on the visible filter and excludes hidden objects. Unchecked,
            // hidden objects are included.
            settings.VisibleFilter = GetValue("OnlyVisible", false);

            settings.HiddenObjects = !GetValue("OnlyVisible", false);

            settings.ReferenceObjects = true;





            System.Collections.Generic.IEnumerable<RhinoObject> objs = rd.Objects.GetObjectList(settings);



            foreach (RhinoObject obj in objs)
            {

                // The layer test happens per object. Objects whose layer matches neither the name
                // nor the full path are skipped.
                if (IsRelevantObject(obj))
                {

                    if (obj != null) //If not null and is a Rhino Object

                        {

                        IDlist.Add(obj.Id);

                    }

                }

            }

            // The list order follows the document's enumeration order.
            DA.SetDataList(0, IDlist);

        }



        #region GuiProperties

        public string LayerFilter

        {

            get
            {

                return layerName;

            }

            set
            {

                // Null is stored as an empty string, so the matching code reads a non-null pattern
                // through this property.
                if (value == null) value = String.Empty;

                layerName = value;

            }

        }



        public bool IncludeLocked

        {

            get
            {

                return r_includeLocked;

            }

            set
            {

                r_includeLocked = value;

            }

        }



        public bool IncludeHidden

        {

            get
            {

                return r_includeHidden;

            }

            set
            {

                r_includeHidden = value;

            }

        }

        #endregion



        private bool IsObjectExpired(RhinoObject obj)

        {

            if (IDlist.Contains(obj.Id)) return true;



            RhinoDoc rd = obj.Document;

            if (Operators.LikeString(rd.Layers[obj.Attributes.LayerIndex].Name, LayerFilter, CompareMethod.Binary))

            {

                return true;

            }


            if (Operators.LikeString(rd.Layers[obj.Attributes.LayerIndex].FullPath, LayerFilter, CompareMethod.Binary))

            {

                return true;

            }


            if ((rd != null) && Operators.LikeString(rd.Layers[obj.Attributes.LayerIndex].Name, LayerFilter, CompareMethod.Binary))

            {

                return true;

            }



            return false;

        }



        /// <summary>
        /// Matches with Like using CompareMethod.Binary, which is case-sensitive, and understands
        /// *, ?, # and [list]. For example, with an object on sublayer "Exterior" under "Walls",
        /// the full path is "Walls::Exterior": "Exterior" matches the name, "Walls::*" matches the
        /// path, and "walls*" matches neither.
        /// </summary>
        private bool IsRelevantObject(RhinoObject obj)
        {

            // Layer data is taken from the object's own document, which can differ from
            // RhinoDoc.ActiveDoc used in SolveInstance.
            RhinoDoc rd = obj.Document;

            if (Operators.LikeString(rd.Layers[obj.Attributes.LayerIndex].Name, LayerFilter, CompareMethod.Binary))

            {

                return true;

            }


            if (Operators.LikeString(rd.Layers[obj.Attributes.LayerIndex].FullPath, LayerFilter, CompareMethod.Binary))

            {

                return true;

            }


            if ((rd != null) && Operators.LikeString(rd.Layers[obj.Attributes.LayerIndex].Name, LayerFilter, CompareMethod.Binary))

            {

                return true;

            }



            return false;

        }



        protected override System.Drawing.Bitmap Icon

        {

            get
            {

                // Icon shown on the canvas, taken from the assembly's resources.
                return Selreto.Properties.Resources.RefLay;

            }

        }



        public override Guid ComponentGuid

        {

            // Saved definitions find the component by this GUID, so it must stay the same for
            // existing files to load.
            get { return new Guid("{cb587d27-c6c9-4300-b846-9f35a68e0b70}"); }

        }

    }
}
