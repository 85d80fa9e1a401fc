/*
 * Declares a serializable Grasshopper goo contract for values carrying Selreto attributes.
 */
using System;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using GH_IO.Serialization;
using Rhino.Geometry;
using Rhino.Geometry.Collections;

namespace Selreto
{
    public interface IEF_AttributeGoo : IGH_Goo, GH_IO.GH_ISerializable
    {
        SelretoAttributes Attribute { get; }

        /// <summary>
        /// Returns a new goo built from the given attributes.
        /// </summary>
        IEF_AttributeGoo CreateFromAttributes(SelretoAttributes att);

    }
}
