/*
 * Subclasses LinearDimension, keeping the base constructor, and labels the dimension in ToString
 * with the distance between its arrow tips.
 */
using System;

using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.FileIO;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Selreto.Obsolete
{
    public class SelretoLinearDimension : LinearDimension
    {
        public SelretoLinearDimension(Plane dimensionPlane, Point2d extensionLine1End, Point2d extensionLine2End, Point2d pointOnDimensionLine) : base(dimensionPlane, extensionLine1End, extensionLine2End, pointOnDimensionLine) { }
        public override string ToString()
        {
            // For example, 12.3456 is formatted as "12.35". Both conversions use the current
            // culture, so the decimal separator survives the round trip.
            string roundedValue = Convert.ToDecimal(string.Format("{0:0.00}", Convert.ToDecimal(this.DistanceBetweenArrowTips.ToString()))).ToString();
            return string.Format("SelretoLinearDimension: ({0})", roundedValue);
        }
    }
}
