// Stand-in for Rhino's SDK (RhinoCommon): geometry base class, points, point clouds, block references and kernel-only kinds.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Rhino.DocObjects;

namespace Rhino.Geometry
{
    [Serializable]
    public abstract class GeometryBase : IDisposable
    {
        NameValueCollection m_userStrings = new NameValueCollection();

        public abstract ObjectType ObjectType { get; }
        public virtual bool IsValid => true;
        /// <summary>
        /// This stub always reports false, unlike RhinoCommon, where geometry obtained from a
        /// document object reports true.
        /// </summary>
        public bool IsDocumentControlled => false;
        /// <summary>
        /// Dispose does nothing in this stub, unlike RhinoCommon, where it releases the native
        /// geometry that the managed object wraps.
        /// </summary>
        public void Dispose() { }

        public virtual bool Transform(Transform xform) => false;

        // Each kind deep-copies itself (with its user strings).
        public abstract GeometryBase Duplicate();

        public virtual BoundingBox GetBoundingBox(bool accurate) => BoundingBox.Empty;
        public BoundingBox GetBoundingBox(Transform xform)
        {
            var g = Duplicate();
            g.Transform(xform);
            return g.GetBoundingBox(true);
        }

        public bool SetUserString(string key, string value)
        {
            if (key == null) return false;
            if (string.IsNullOrEmpty(value)) m_userStrings.Remove(key); else m_userStrings[key] = value;
            return true;
        }
        public string GetUserString(string key) => key == null ? null : m_userStrings[key];
        public NameValueCollection GetUserStrings() => new NameValueCollection(m_userStrings);
        public int UserStringCount => m_userStrings.Count;
        public bool DeleteUserString(string key) { m_userStrings.Remove(key); return true; }

        protected GeometryBase CopyUserData(GeometryBase copy) { CopyUserData(this, copy); return copy; }
        protected static void CopyUserData(GeometryBase from, GeometryBase to) { to.m_userStrings = new NameValueCollection(from.m_userStrings); }
    }

    [Serializable]
    public class Point : GeometryBase
    {
        public Point(Point3d location) { Location = location; }
        public Point3d Location { get; set; }
        public override ObjectType ObjectType => ObjectType.Point;
        public override bool IsValid => Location.IsValid;
        public override bool Transform(Transform xform) { Location = xform * Location; return true; }
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Location, Location);
        public override GeometryBase Duplicate() => CopyUserData(new Point(Location));
    }

    [Serializable]
    public class PointCloud : GeometryBase
    {
        readonly List<Point3d> m_pts;
        public PointCloud() { m_pts = new List<Point3d>(); }
        public PointCloud(IEnumerable<Point3d> points) { m_pts = points.ToList(); }
        public int Count => m_pts.Count;
        public override ObjectType ObjectType => ObjectType.PointSet;
        public override bool Transform(Transform xform) { for (int i = 0; i < m_pts.Count; i++) m_pts[i] = xform * m_pts[i]; return true; }
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(m_pts);
        public override GeometryBase Duplicate() => CopyUserData(new PointCloud(m_pts));
    }

    // A reference to a block definition, placed by a transform.
    [Serializable]
    public class InstanceReferenceGeometry : GeometryBase
    {
        public InstanceReferenceGeometry(Guid instanceDefinitionId, Transform transform)
        {
            ParentIdefId = instanceDefinitionId;
            Xform = transform;
        }
        public Guid ParentIdefId { get; }
        public override ObjectType ObjectType => ObjectType.InstanceReference;
        public Transform Xform { get; private set; }
        public override bool Transform(Transform xform) { Xform = xform * Xform; return true; }
        // The definition's geometry lives in the document; without it the box is the placed origin.
        public override BoundingBox GetBoundingBox(bool accurate) { var o = Xform * Point3d.Origin; return new BoundingBox(o, o); }
        public override GeometryBase Duplicate() => CopyUserData(new InstanceReferenceGeometry(ParentIdefId, Xform));
    }

    // Surfaces, breps and meshes need a geometry kernel: they hold no shape here (empty box, no faces),
    // but keep their user strings and can be passed around, duplicated and stored.
    [Serializable]
    public class Surface : GeometryBase
    {
        public override ObjectType ObjectType => ObjectType.Surface;
        public override bool Transform(Transform xform) => true;
        public override GeometryBase Duplicate() => CopyUserData((GeometryBase)MemberwiseClone());
    }

    [Serializable]
    public class Extrusion : Surface
    {
        public override ObjectType ObjectType => ObjectType.Extrusion;
    }

    [Serializable]
    public class Brep : GeometryBase
    {
        public Collections.BrepFaceList Faces => new Collections.BrepFaceList();
        public override ObjectType ObjectType => ObjectType.Brep;
        public override bool Transform(Transform xform) => true;
        public override GeometryBase Duplicate() => CopyUserData(new Brep());
    }

    [Serializable]
    public class Mesh : GeometryBase
    {
        public override ObjectType ObjectType => ObjectType.Mesh;
        public override bool Transform(Transform xform) => true;
        public override GeometryBase Duplicate() => CopyUserData(new Mesh());
    }

    // Non-affine morphs need a geometry kernel; the stand-in has none.
    public abstract class SpaceMorph { }
}

namespace Rhino.Geometry.Collections
{
    public class BrepFaceList
    {
        internal BrepFaceList() { }
        public int Count => 0;
    }
}
