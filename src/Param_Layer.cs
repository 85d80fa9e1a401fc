using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.GUI;
using Grasshopper.GUI.Base;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Commands;
using Rhino.DocObjects;
using Color = System.Drawing.Color;

namespace Selreto
{

    public class Param_Layer : GH_PersistentParam<SelretoLayer>
    {
        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.hidden; // I don't want this component to show up on the Ribbon
            }
        }

        protected override Bitmap Icon
        {
            get
            {
                return Properties.Resources.Layer;
            }
        }
        public override string TypeName
        {
            get
            {
                return "Layer";
            }

        }
        /// <summary>
        /// Saved definitions find this param by this Guid, so it must stay fixed.
        /// </summary>
        public override Guid ComponentGuid // Give the param a new hardcoded GUID
        {
            get { return new Guid("{f47b9540-65e4-4b3f-82d7-7c75971ed71f}"); }
        }
        public Param_Layer() : base(new GH_InstanceDescription("SelretoLayer (R6)", "Layer (R6)", "Contains Layer", "Selreto (R6)", "08 Params"))
        {
            // Pass a few parameters to the base class so the param has a menu drop with the the name, nickname, description, category, and subcatagory
        }
        protected override SelretoLayer InstantiateT()
        {
            // If using an item for the param, return a new instance of the layer value
            return new SelretoLayer();
        }
        /// <summary>
        /// Accepts a Rhino layer, a plain string or a GH_String. A string is passed as is to
        /// SelretoLayer. Other data returns null and goes through normal casting.
        /// </summary>
        protected override SelretoLayer PreferredCast(object data)
        {
            if (data is Rhino.DocObjects.Layer)
            {
                return new SelretoLayer((Rhino.DocObjects.Layer)data);
            }
            else if (data is string)
            {
                return new SelretoLayer((string)data);
            }
            else if (data is GH_String)
            {
                return new SelretoLayer(((GH_String)data).Value);
            }

            return null; // If the injected data doesn't match anything then return null

        }

        // This method dictates how the data is prompted to user for singular data if there is no data injected into the param.
        protected override GH_GetterResult Prompt_Singular(ref SelretoLayer value)
        {
            // There is no prompt, so layers come only from wires or stored data.
            return GH_GetterResult.cancel;
        }

        //This method dictates how the data is prompted to user for multiple data if there is no data injected into the param
        protected override GH_GetterResult Prompt_Plural(ref List<SelretoLayer> value)
        {
            return GH_GetterResult.cancel;
        }

    }
}
