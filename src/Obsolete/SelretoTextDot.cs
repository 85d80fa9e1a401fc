/*
 * A TextDot created from a text and a 3D location whose ToString label shows the dot's text; it
 * overrides nothing else.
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
    public class SelretoTextDot : TextDot
    {
        /// <summary>
        /// Both arguments pass straight to the TextDot constructor, and no extra state is kept.
        /// </summary>
        public SelretoTextDot(string text, Point3d location) : base(text, location) { }
        public override string ToString()
        {
            // The label includes the dot's text, e.g. "SelretoTextDot: (A1)".
            return string.Format("SelretoTextDot: ({0})", Text);
        }
    }
}
