/*
 * Holds hatch data on an ObjectAttributes subclass: a boundary curve, a pattern name, a rotation
 * and a scale. ToString labels it by its pattern name.
 */
using System;

using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Selreto.Obsolete
{
    public class SelretoHatch : ObjectAttributes
    {
        public Curve Curve;
        public string PatternName;
        public double Rotation;
        public double Scale;
        public override string ToString()
        {
            return string.Format("SelretoHatch: ({0})", PatternName);
        }
    }
}
