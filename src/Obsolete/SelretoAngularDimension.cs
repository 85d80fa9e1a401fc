/*
 * Subclasses AngularDimension, keeping the base constructor, and gives ToString a label showing
 * the numeric value rounded to two decimals.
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

using Rhino.PlugIns;

namespace Selreto.Obsolete
{
    public class SelretoAngularDimension : AngularDimension
    {
        public SelretoAngularDimension(Arc arc, double offset) : base(arc, offset) { }
        public override string ToString()
        {
            // The value goes to text, then to decimal, then to a "0.00" string and back to
            // decimal, so 45.678 becomes "45.68" and 45 becomes "45.00".
            string roundedValue = System.Convert.ToDecimal(string.Format("{0:0.00}", System.Convert.ToDecimal(this.NumericValue.ToString()))).ToString();
            return string.Format("SelretoAngularDimension: ({0})", roundedValue);
        }
    }
}
