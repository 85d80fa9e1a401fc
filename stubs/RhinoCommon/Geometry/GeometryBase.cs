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
        public bool IsDocumentControlled => false;
        public bool Disposed { get; private set; }
        public void Dispose() { Disposed = true; }

        public virtual bool Transform(Transform xform) => false;
        public bool Translate(Vector3d v) => Transform(Geometry.Transform.Translation(v));
        public bool Translate(double x, double y, double z) => Translate(new Vector3d(x, y, z));
        public bool Rotate(double angle, Vector3d axis, Point3d center) => Transform(Geometry.Transform.Rotation(angle, axis, center));
        public bool Scale(double s) => Transform(Geometry.Transform.Scale(Point3d.Origin, s));

        // Each kind deep-copies itself (with its user strings).
        public abstract GeometryBase Duplicate();
        public GeometryBase DuplicateShallow() => Duplicate();

        public virtual BoundingBox GetBoundingBox(bool accurate) => BoundingBox.Empty;
        public BoundingBox GetBoundingBox(Transform xform)
        {
            var g = Duplicate();
            g.Transform(xform);
            return g.GetBoundingBox(true);
        }
        public BoundingBox GetBoundingBox(Plane plane) => GetBoundingBox(Geometry.Transform.ChangeBasis(Plane.WorldXY, plane));

        public bool SetUserString(string key, string value)
        {
            if (key == null) return false;
            if (value == null) m_userStrings.Remove(key); else m_userStrings[key] = value;
            return true;
        }
        public string GetUserString(string key) => key == null ? null : m_userStrings[key];
        public NameValueCollection GetUserStrings() => new NameValueCollection(m_userStrings);
        public int UserStringCount => m_userStrings.Count;
        public bool DeleteUserString(string key) { m_userStrings.Remove(key); return true; }
        public void DeleteAllUserStrings() => m_userStrings.Clear();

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
        public void Add(Point3d p) => m_pts.Add(p);
        public Point3d[] GetPoints() => m_pts.ToArray();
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

    // Kernel-only kinds: held as opaque shapes with a box and a transform; no surfaces are evaluated.
    [Serializable]
    public abstract class KernelGeometry : GeometryBase
    {
        protected BoundingBox m_box = BoundingBox.Empty;
        public override bool Transform(Transform xform) => m_box.Transform(xform) || true;
        public override BoundingBox GetBoundingBox(bool accurate) => m_box;
        protected T CopyTo<T>(T copy) where T : KernelGeometry { copy.m_box = m_box; CopyUserData(this, copy); return copy; }
    }

    [Serializable]
    public class Surface : KernelGeometry
    {
        public override ObjectType ObjectType => ObjectType.Surface;
        public override GeometryBase Duplicate() => CopyTo(new Surface());
    }

    [Serializable]
    public class Extrusion : Surface
    {
        public override ObjectType ObjectType => ObjectType.Extrusion;
        public override GeometryBase Duplicate() => CopyTo(new Extrusion());
    }

    [Serializable]
    public class Brep : KernelGeometry
    {
        public Brep() { Faces = new Collections.BrepFaceList(this); }
        public Collections.BrepFaceList Faces { get; }
        internal int FaceCount;
        public override ObjectType ObjectType => ObjectType.Brep;
        public override GeometryBase Duplicate() { var b = CopyTo(new Brep()); b.FaceCount = FaceCount; return b; }
    }

    [Serializable]
    public class Mesh : KernelGeometry
    {
        public override ObjectType ObjectType => ObjectType.Mesh;
        public override GeometryBase Duplicate() => CopyTo(new Mesh());
    }

    // Non-affine morphs need a geometry kernel; the stand-in morphs nothing.
    public abstract class SpaceMorph
    {
        public abstract Point3d MorphPoint(Point3d point);
        public bool Morph(GeometryBase geometry) => false;
    }
}

namespace Rhino.Geometry.Collections
{
    public class BrepFaceList
    {
        readonly Brep m_brep;
        internal BrepFaceList(Brep brep) { m_brep = brep; }
        public int Count => m_brep.FaceCount;
    }
}
