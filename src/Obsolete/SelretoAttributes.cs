/*
 * An ObjectAttributes subclass that adds a layer name and a material; ToString returns a fixed
 * label without either field.
 */
using System;

using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Selreto.Obsolete
{
    public class SelretoAttributes : ObjectAttributes
    {
        public string LayerName;
        public Material Material;
        public override string ToString()
        {
            return string.Format("SelretoAttributes");
        }
    }
}
