/*
 * Hidden drop-down component offering four colour sources, each label paired with a numeric value
 * string. The values are not in display order: Parent carries 3 and Material carries 2.
 */
using System;
using System.Collections.Generic;

using Grasshopper.Kernel;

using Rhino.Geometry;

using Selreto.Properties;
using Grasshopper.Kernel.Special;

namespace Selreto.Obsolete
{

    public class Component_ColorSourceList_OBSOLETE : EF_DropDownList
    {

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resources.ColorSourceList;
            }
        }
        public override Guid ComponentGuid
        {
            get { return new Guid("{79b27fd9-ad8e-4f0c-a541-501cecb75e6b}"); }
        }

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        public Component_ColorSourceList_OBSOLETE() : base(
            new GH_InstanceDescription(
                "Color Source List",
                "ColorSource",
                "Choose color source from the list",
                "Selreto", "03 Attributes"))
        {
            // Each value is stored as the text form of its number.
            ListItems.Add(new GH_ValueListItem("Layer", 0.ToString()));
            ListItems.Add(new GH_ValueListItem("Object", 1.ToString()));
            ListItems.Add(new GH_ValueListItem("Parent", 3.ToString()));
            ListItems.Add(new GH_ValueListItem("Material", 2.ToString()));
        }
    }
}
