/*
 * Declares a serializable geometric goo contract that exposes its underlying Rhino geometry.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using GH_IO.Serialization;
using Rhino.Geometry;

namespace Selreto
{
    public interface IEF_GeometricGoo : IGH_GeometricGoo, IGH_Goo, GH_IO.GH_ISerializable
    {
        GeometryBase Geometry { get;}
    }
}
