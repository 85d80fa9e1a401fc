using System;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Collections.Generic;
using Grasshopper.Kernel.Types;

namespace Selreto
{
    /// <summary>
    /// Hidden parameter that holds SelretoAttributedGeometry values.
    /// </summary>
    public class Param_AttributedGeometry : GH_PersistentParam<SelretoAttributedGeometry>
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
                return Selreto.Properties.Resources.AttributedGeometry;
            }
        }

        // Type name appears just like any other parameter
        public override string TypeName
        {
            get
            {
                return "AttributedGeometry";
            }
        }

        // GUID for uniquely identifying this parameter
        public override Guid ComponentGuid
        {
            get
            {
                return new Guid("{8e601302-6121-4c8b-8f9f-597523e9a6a3}");
            }
        }
        #endregion

        // Defines description strings as well as the parameter category and subcategory
        public Param_AttributedGeometry()
            : base(new GH_InstanceDescription("AttributedGeometry (R6)", "AttGeo (R6)", "Attributed Geometry", "Selreto (R6)", "08 Params"))
        {
        }

        protected override SelretoAttributedGeometry InstantiateT()
        {
            // The default value wraps unknown goo, not real geometry.
            return new SelretoAttributedGeometry(new SelretoUnknownGoo());
        }

        // Casting function
        protected override SelretoAttributedGeometry PreferredCast(object data)
        {
            // Only geometric goo is wrapped here. Anything else returns null and is not converted
            // by this method.
            if (data is IGH_GeometricGoo)
            {
                return new SelretoAttributedGeometry(data as IGH_GeometricGoo);
            }
            return null;
        }

        // Interactivity handlers
        protected override GH_GetterResult Prompt_Singular(ref SelretoAttributedGeometry value)
        {
            // Both prompts cancel, so values cannot be picked from the Rhino document through this
            // parameter.
            return GH_GetterResult.cancel;
        }

        protected override GH_GetterResult Prompt_Plural(ref List<SelretoAttributedGeometry> value)
        {
            return GH_GetterResult.cancel;
        }
    }
}
