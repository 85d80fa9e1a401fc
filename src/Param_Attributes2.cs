/*
 * A Grasshopper parameter that carries attribute goo and is hidden from the toolbar. Values arrive
 * only by casting. Referenced geometry yields the attributes of its Rhino object, and a raw
 * ObjectAttributes is wrapped directly. Both menu prompts cancel, so values cannot be set by hand
 * from the menu.
 */
using System;
using Grasshopper.Kernel;
using Rhino.DocObjects;
using System.Collections.Generic;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;

namespace Selreto
{
    public class Param_Attributes2 : GH_PersistentParam<IEF_AttributeGoo>
    {
        #region Properties
        // This region overrides the typical component layout
        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.hidden;
            }
        } // hide!

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Selreto.Properties.Resources.Attributes;
            }
        }

        // Type name appears just like any other parameter
        public override string TypeName
        {
            get
            {
                return "Attributes";
            }
        }

        // GUID for uniquely identifying this parameter
        public override Guid ComponentGuid
        {
            get
            {
                return new Guid("{d52b582e-1324-4990-8207-805c18451e00}");
            }
        }
        #endregion

        // Defines description strings as well as the parameter category and subcategory
        public Param_Attributes2()
            : base(new GH_InstanceDescription("SelretoAttributes2 (R6)", "A (R6)", "Object Attributes", "Selreto (R6)", "08 Params"))
        {
        }

        protected override IEF_AttributeGoo InstantiateT()
        {
            // Supplies an empty SelretoAttributes as the default instance for the persistent
            // parameter machinery.
            return new SelretoAttributes();
        }

        // Casting function
        protected override IEF_AttributeGoo PreferredCast(object data)
        {
            // Geometry is accepted only when it references a Rhino object. Its attributes are then
            // looked up in the active Rhino document by the reference ID.
            if (typeof(IGH_GeometricGoo).IsAssignableFrom(data.GetType()))
            {
                var inGeoWrapper = data as IGH_GeometricGoo;
                if (inGeoWrapper.IsReferencedGeometry)
                {
                    var refObj = Rhino.RhinoDoc.ActiveDoc.Objects.Find(inGeoWrapper.ReferenceID);
                    // If the referenced object is not found, the cast falls through to the checks
                    // below. Geometry goo does not match those checks, so it ends as null.
                    if (refObj != null)
                    {
                        return new SelretoAttributes(refObj.Attributes);
                    }
                }

            }

            if (data is ObjectAttributes)
            {
                return new SelretoAttributes(data as ObjectAttributes);
            }

            // Any other input type fails the cast.
            return null;
        }

        // Interactivity handlers
        protected override GH_GetterResult Prompt_Singular(ref IEF_AttributeGoo value)
        {
            // Cancelling means the parameter's right-click set commands do nothing.
            return GH_GetterResult.cancel;
        }

        protected override GH_GetterResult Prompt_Plural(ref List<IEF_AttributeGoo> value)
        {
            return GH_GetterResult.cancel;
        }
    }
}
