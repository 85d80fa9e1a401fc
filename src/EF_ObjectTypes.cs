/*
 * Defines the object categories the plugin works with, in a public spelling and an abbreviated
 * internal spelling. It also turns the public enum into value list items whose expression is each
 * member's integer value.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;

namespace Selreto
{
    public class EF_ObjectTypes
    {
        public enum EFObjectType
        {
            Point,
            Curve,
            Arc,
            Circle,
            Ellipse,
            Line,
            Polyline,
            Surface,
            Brep,
            Mesh,
            Polysurface,
            Block,
            Text,
            TextDot,
            Dimension,
            LinearDimension,
            AngularDimension,
            Hatch,
            Leader
        }
        /// <summary>
        /// Members sit at the same positions as in EFObjectType, so matching entries share an
        /// integer; for example, Polyline and Polyln are both 6.
        /// </summary>
        public enum EFObjectTypeInternal
        {
            Point,
            Curve,
            Arc,
            Circle,
            Ellipse,
            Line,
            Polyln,
            Surface,
            Brep,
            Mesh,
            Polysrf,
            Block,
            Text,
            Dot,
            Dimension,
            LnrDimension,
            AngularDimension,
            Hatch,
            Leader
        }

        public EF_ObjectTypes() { }

        public List<GH_ValueListItem> GetListItems()
        {
            var toReturn = new List<GH_ValueListItem>();
            foreach (string name in Enum.GetNames(typeof(EFObjectType)))
            {
                int val = (int)Enum.Parse(typeof(EFObjectType), name);
                // Each item shows the member name and evaluates to its number; for example,
                // "Circle" gets the expression "3".
                var item = new GH_ValueListItem(name, val.ToString());
                toReturn.Add(item);
            }
            return toReturn;
        }

    }
}
