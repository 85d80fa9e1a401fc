/*
 * Geometry parameter that accepts any input and converts it to IGH_GeometricGoo through
 * EF_GH_Convert. It also lets the user pick Rhino objects of any type to reference. Picking runs
 * RhinoGet and converts each ObjRef with EF_GH_Convert.ObjRefToGeometry, and values restored from
 * storage start as SelretoUnknownGoo. The context menu leaves out the collection-management and
 * internalise entries.
 */
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using System;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Commands;
using Rhino.Input;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Special;

namespace Selreto
{
    /// <summary>
    /// Represents an extended geometry parameter.
    /// </summary>
    public class Param_ExtendedGeometry : EF_PersistentGeometryParam<IGH_GeometricGoo>
    {
        public Param_ExtendedGeometry() : base(new GH_InstanceDescription(
            "Extended Geometry (R6)", "ExtGeo (R6)", "Extended Geometry Parameter", "Selreto (R6)", "08 Params")) { }

        public override Guid ComponentGuid
        {
            get { return new Guid("b09b460d-a438-4520-9140-ce37c4e3167f"); }
        }

        /// <summary>
        /// This override and the two below only pass through to the base class and add no
        /// behaviour.
        /// </summary>
        protected override void ExpireDownStreamObjects()
        {
            base.ExpireDownStreamObjects();
        }

        protected override void ValuesChanged()
        {
            base.ValuesChanged();
        }

        protected override void CollectVolatileData_FromSources()
        {
            base.CollectVolatileData_FromSources();
        }

        /// <summary>
        /// Empty instances, such as those created when reading stored data, start as
        /// SelretoUnknownGoo.
        /// </summary>
        protected override IGH_GeometricGoo InstantiateT()
        {
            return new SelretoUnknownGoo();
        }

        public override string TypeName
        {
            get { return "Extended Geometry"; }
        }

        protected override IGH_GeometricGoo PreferredCast(object data)
        {
            // A null input casts to null before any conversion is attempted.
            if (data == null) { return null; }
            return EF_GH_Convert.InputToGeometricGoo(data);
        }

        protected override GH_GetterResult Prompt_Singular(ref IGH_GeometricGoo value)
        {
            value = GetObject();
            // A cancelled or empty pick returns accept rather than success, with the value left
            // null.
            if (value == null)
                return GH_GetterResult.accept;

            return GH_GetterResult.success;
        }

        protected override GH_GetterResult Prompt_Plural(ref List<IGH_GeometricGoo> values)
        {
            values = GetObjects();
            if (values == null || values.Count == 0)
                return GH_GetterResult.accept;

            return GH_GetterResult.success;
        }

        private IGH_GeometricGoo GetObject()
        {
            ObjRef obRef;
            // With acceptNothing set to true, finishing without a selection is allowed; any result
            // other than Success becomes null below.
            var rc = RhinoGet.GetOneObject("Select Any Object", true, ObjectType.AnyObject, out obRef);

            if (rc != Result.Success || obRef == null)
                return null;

            var geoGettable = EF_GH_Convert.ObjRefToGeometry(obRef);
            return geoGettable;

        }

        private List<IGH_GeometricGoo> GetObjects()
        {
            var returnList = new List<IGH_GeometricGoo>();
            ObjRef[] obRef;
            
            var rc = RhinoGet.GetMultipleObjects("Select Any Objects", true, ObjectType.AnyObject, out obRef);
            // Returns null rather than an empty list on any non-success result; Prompt_Plural
            // treats both cases as accept.
            if (rc != Result.Success || obRef == null)
                return null;

            for (int i = 0; i < obRef.Length; i++)
            {
                // Conversion results are added as returned and in selection order, with no null
                // filtering.
                returnList.Add(
                    EF_GH_Convert.ObjRefToGeometry(obRef[i])
                    );
            }
            return returnList;
        }

        /// <summary>
        /// This empty override, and the one after it, stop the base class appending the
        /// manage-collection and internalise items to the context menu.
        /// </summary>
        protected override void Menu_AppendManageCollection(ToolStripDropDown menu) { }

        protected override void Menu_AppendInternaliseData(ToolStripDropDown menu) { }

        protected override Bitmap Icon
        {
            get { return Properties.Resources.Selreto_ParamExtGeo; }
        }
    }
}
