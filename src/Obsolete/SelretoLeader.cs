/*
 * Represents a leader as a list of 2D points, with a text, a plane and an index alongside.
 * ToString shows only the text, e.g. "SelretoLeader: (Note)".
 */
using System;
using System.Collections.Generic;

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
    /// <summary>
    /// The points are the list's own items, so Add and Count act on the leader directly.
    /// </summary>
    public class SelretoLeader : List<Point2d>
    {
        public string Text;
        public Plane Plane;
        public int Index;
        public override string ToString()
        {
            return string.Format("SelretoLeader: ({0})", Text);
        }
    }
}
