/*
 * Outputs the IDs of Rhino document objects whose object type matches a type name given as text.
 * SolveInstance builds an enumeration filter from the menu flags, walks every object that filter
 * yields and keeps those IsRelevantObject accepts. IsRelevantObject turns the text into an
 * ObjectType with getObjectType and stores it in RHobjType before comparing. Each menu toggle
 * stores its flag with SetValue and expires the solution, so the filter is rebuilt on the next
 * solve.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;

using System.Drawing;
using System.Windows.Forms;

namespace Selreto.Obsolete
{
    public class RefType2_OBSOLETE : GH_Component
    {
        /// <summary>
        /// Holds the type parsed by the latest IsRelevantObject call; IsObjectExpired reads it.
        /// </summary>
        ObjectType RHobjType;
        /// <summary>
        /// Holds the trimmed type text of the current solve; getObjectType receives it through
        /// IsRelevantObject.
        /// </summary>
        string objectType;
        /// <summary>
        /// A fresh list per solve that holds the matched IDs in enumeration order.
        /// </summary>
        List<Guid> IDlist;

        /// <summary>
        /// Hidden exposure keeps the component off the toolbar, while saved documents can still
        /// load it by ComponentGuid.
        /// </summary>
        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.hidden;
            }
        }

        public RefType2_OBSOLETE() :
            base("Reference by Type", "refType",
                "Reference Rhino Objects by type, also from worksession files",
                "Selreto", "Z_Obsolete")
        {
        }


        public override void ExpireSolution(bool recompute)
        {
            base.ExpireSolution(recompute);
        }

        /// <summary>
        /// Flips the stored OnlyVisible flag and recomputes, so the filter and the Message text
        /// follow the new value.
        /// </summary>
        private void onOnlyVisible(object sender, EventArgs e)
        {
            this.SetValue("OnlyVisible", !this.GetValue("OnlyVisible", false));
            this.ExpireSolution(true);
            return;
        }

        private void onOnlyReferenced(object sender, EventArgs e)
        {
            this.SetValue("OnlyReferenced", !this.GetValue("OnlyReferenced", false));
            this.ExpireSolution(true);
        }

        /// <summary>
        /// Only the visibility and reference flags are offered here; this component has no
        /// tree-structure option.
        /// </summary>
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            var itemcompUpdate = GH_DocumentObject.Menu_AppendItem(menu, "Update Component", new EventHandler(this.ComponentUpdate));
            itemcompUpdate.ToolTipText = "Update component when the Rhino context has changed and you wish to re-reference the appropriate objects";

            var itemOnlyVisible = GH_DocumentObject.Menu_AppendItem(menu, "Only visible objects", onOnlyVisible, true, this.GetValue("OnlyVisible", false));
            itemOnlyVisible.ToolTipText = "When checked, OnlyVisible objects will be referenced";

            var itemOnlyRef = GH_DocumentObject.Menu_AppendItem(menu, "Only referenced objects", onOnlyReferenced, true, this.GetValue("OnlyReferenced", false));
            itemOnlyRef.ToolTipText = "When checked, only objects from worksession files will be referenced";

        }

        /// <summary>
        /// Only OnlyVisible shows a message; otherwise the text is cleared.
        /// </summary>
        protected override void ValuesChanged()
        {
            if (this.GetValue("OnlyVisible", false))
            {
                this.Message = "Only Visible";
                return;
            }
            this.Message = "";
        }

        /// <summary>
        /// Forces a re-run against the current Rhino document and redraws, for when objects changed
        /// but the type input did not.
        /// </summary>
        private void ComponentUpdate(object sender, EventArgs e)
        {
            ExpireSolution(true);
            Grasshopper.Instances.RedrawAll();
            return;
        }
        
        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Item access with no default: each solve handles one type name, and an unconnected
            // input stops at the first check.
            pManager.AddTextParameter("Object Type", "T", "Object type to reference", GH_ParamAccess.item);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Guid", "ID", "ID's of referenced objects", GH_ParamAccess.list);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
                // Missing or empty text ends the solve with no output.
                if (!DA.GetData(0, ref objectType))
                    return;

                if (String.IsNullOrEmpty(objectType))
                    return;

                objectType = objectType.Trim();
                IDlist = new List<Guid>();
                // A missing active document also ends the solve without output.
                var doc = Rhino.RhinoDoc.ActiveDoc;
                if (doc == null)
                    return;

                // OnlyReferenced drops active objects, leaving reference (worksession) objects;
                // OnlyVisible limits the search to visible objects and excludes hidden ones.
                var enumSettings = new Rhino.DocObjects.ObjectEnumeratorSettings();
                enumSettings.ActiveObjects = !GetValue("OnlyReferenced", false);
                enumSettings.VisibleFilter = GetValue("OnlyVisible", false);
                enumSettings.HiddenObjects = !GetValue("OnlyVisible", false);
                enumSettings.ReferenceObjects = true;

                // No type filter is set on enumSettings, so every object passing the flags is
                // tested and type matching happens entirely in IsRelevantObject.
                IEnumerable<RhinoObject> objects = doc.Objects.GetObjectList(enumSettings);
                List<RhinoObject> rhObjects = new List<RhinoObject>();

                foreach (RhinoObject obj in objects)
                {
                    if (IsRelevantObject(obj))
                    {
                        if (obj != null)
                        {
                            rhObjects.Add(obj);
                            IDlist.Add(obj.Id);
                        }
                    }
                }

                DA.SetDataList(0, IDlist);
        }

        // https://developer.rhino3d.com/api/RhinoCommon/html/T_Rhino_DocObjects_ObjectType.htm
        // https://discourse.mcneel.com/t/change-property-of-object/24008/12
        private ObjectType getObjectType(string strObjectType)
        {
            // Case is ignored through ToLower; exact names and short aliases are tried first, then
            // substring checks in a fixed order. "LinearDimension" contains "dimension" and maps
            // to Annotation before the "line" check is reached, "Polyline" contains "line" and
            // maps to Curve, and "Cylinder" matches nothing and gives ObjectType.None.
            strObjectType.Trim();
            strObjectType = strObjectType.ToLower();

            switch (strObjectType)
            {
                case "point":
                    return ObjectType.Point;
                case "pt":
                    return ObjectType.Point;
                case "pointset":
                    return ObjectType.PointSet;
                case "curve":
                    return ObjectType.Curve;
                case "crv":
                    return ObjectType.Curve;
                case "surface":
                    return ObjectType.Surface;
                case "srf":
                    return ObjectType.Surface;
                case "brep":
                    return ObjectType.Brep;
                case "mesh":
                    return ObjectType.Mesh;
                case "light":
                    return ObjectType.Light;
                // Several names share one type: annotation, dimension, text and leader all map to
                // Annotation.
                case "annotation":
                    return ObjectType.Annotation;
                case "dimension":
                    return ObjectType.Annotation;
                case "text":
                    return ObjectType.Annotation;
                case "leader":
                    return ObjectType.Annotation;
                case "instancedefinition":
                    return ObjectType.InstanceDefinition;
                case "instancereference":
                    return ObjectType.InstanceReference;
                case "textdot":
                    return ObjectType.TextDot;
                case "grip":
                    return ObjectType.Grip;
                case "detail":
                    return ObjectType.Detail;
                case "hatch":
                    return ObjectType.Hatch;
                case "morphcontrol":
                    return ObjectType.MorphControl;
                case "breploop":
                    return ObjectType.BrepLoop;
                case "meshvertex":
                    return ObjectType.MeshVertex;
                case "meshedge":
                    return ObjectType.MeshEdge;
                case "meshface":
                    return ObjectType.MeshFace;
                case "cage":
                    return ObjectType.Cage;
                case "phantom":
                    return ObjectType.Phantom;
                case "clipplane":
                    return ObjectType.ClipPlane;
                case "extrusion":
                    return ObjectType.Extrusion;
                case "anyobject":
                    return ObjectType.AnyObject;
                // The order matters: "dimension" is tested before "line", so names holding both
                // become Annotation rather than Curve.
                default:
                    if (strObjectType.Contains("dimension"))
                        return ObjectType.Annotation;
                    if (strObjectType.Contains("line"))
                        return ObjectType.Curve;
                    if (strObjectType.Contains("box"))
                        return ObjectType.Brep;
                    return ObjectType.None;
            }
        }

        /// <summary>
        /// getObjectType runs again for each object tested, parsing the same text each time, and
        /// its result replaces RHobjType.
        /// </summary>
        private bool IsRelevantObject(RhinoObject obj)
        {
            RHobjType = getObjectType(objectType);

            // The match uses exact equality, so an object counts only when its type value equals
            // the parsed one.
            if (obj.ObjectType.Equals(RHobjType))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Compares against RHobjType as left by the last IsRelevantObject call, without parsing
        /// the text itself.
        /// </summary>
        private bool IsObjectExpired(RhinoObject obj)
        {
            if (obj.ObjectType.Equals(RHobjType))
                return true;
            else
                return false;
        }





        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Selreto.Properties.Resources.RefType;
            }
        }

        public override Guid ComponentGuid
        {
            // This fixed GUID is how saved documents find the component, so changing it would
            // break their loading.
            get { return new Guid("{d2ea341b-efdd-431d-823c-9552c2e50c4c}"); }
        }
    }
}
