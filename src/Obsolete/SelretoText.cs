/*
 * A TextEntity whose only change is a ToString override that reports its plain text, e.g.
 * "SelretoText: (Level 1)".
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
    public class SelretoText : TextEntity
    {
        public override string ToString()
        {
            return string.Format("SelretoText: ({0})", PlainText);
        }
    }
}
