/*
 * Pairs a Grasshopper point with a Rhino point object. Geometry returns that object, which carries
 * the user strings the EF_GH_Convert helpers attach.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using System.Drawing;
using Rhino.Geometry;
using Rhino.DocObjects;
using GH_IO.Serialization;

namespace Selreto
{
    public class SelretoPoint : GH_Point, IEF_GeometricGoo
    {
		public Rhino.Geometry.Point PointData { get; set; }
        public SelretoPoint(GH_Point other, Rhino.Geometry.Point pt) : base(other)
        {
            PointData = pt;
        }
        public Rhino.Geometry.GeometryBase Geometry { get { return PointData; } }
    }
}
