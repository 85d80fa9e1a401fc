// Stand-in for Grasshopper's SDK: goo for points, curves, lines, arcs and planes. Transform changes the goo in
// place and returns it; previews draw nothing.
using System;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
    public class GH_Point : GH_GeometricGoo<Point3d>, IGH_BakeAwareData, IGH_PreviewData
    {
        public GH_Point() { m_value = Point3d.Origin; }
        public GH_Point(Point3d value) : base(value) { }
        public GH_Point(GH_Point other) : base(other) { }
        public override bool IsValid { get { return m_value.IsValid; } }
        public override string TypeName { get { return "Point"; } }
        public override string TypeDescription { get { return "A 3D point"; } }
        public override string ToString() { return IsReferencedGeometry ? "Referenced Point" : string.Format("{{{0}, {1}, {2}}}", Fmt(m_value.X), Fmt(m_value.Y), Fmt(m_value.Z)); }
        internal static string Fmt(double d) { return d.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture); }
        public override IGH_GeometricGoo DuplicateGeometry() { return new GH_Point(this); }
        public override BoundingBox Boundingbox { get { return new BoundingBox(m_value, m_value); } }
        public override IGH_GeometricGoo Transform(Transform xform) { m_value = xform * m_value; ReferenceID = Guid.Empty; return this; }
        public override bool CastFrom(object source)
        {
            if (source is Point p) { m_value = p.Location; return true; }
            if (source is GH_String || source is string)
            {
                Point3d pt;
                if (!GH_Convert.ToPoint3d(source.ToString(), out pt)) return false;
                m_value = pt;
                return true;
            }
            return base.CastFrom(source);
        }
        public override bool CastTo<Q>(ref Q target)
        {
            object o = null;
            if (typeof(Q) == typeof(Point3d)) o = m_value;
            else if (typeof(Q).IsAssignableFrom(GetType())) o = this;
            else if (typeof(Q).IsAssignableFrom(typeof(Point))) o = new Point(m_value);
            else if (typeof(Q) == typeof(Vector3d)) o = new Vector3d(m_value);
            else if (typeof(Q) == typeof(GH_Guid) && IsReferencedGeometry) o = new GH_Guid(ReferenceID);
            if (o == null) return false;
            target = (Q)o;
            return true;
        }
        public override bool LoadGeometry(RhinoDoc doc)
        {
            RhinoObject obj = IsReferencedGeometry && doc != null ? doc.Objects.Find(ReferenceID) : null;
            if (!(obj?.Geometry is Point p)) return false;
            m_value = p.Location;
            return true;
        }
        public override void ClearCaches() { }
        public bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid)
        {
            obj_guid = doc == null ? Guid.Empty : doc.Objects.AddPoint(m_value, att);
            return obj_guid != Guid.Empty;
        }
        public BoundingBox ClippingBox { get { return Boundingbox; } }
        /// <summary>
        /// Grasshopper draws the point in the viewport here; this stub draws nothing.
        /// </summary>
        public void DrawViewportWires(GH_PreviewWireArgs args) { }
        public void DrawViewportMeshes(GH_PreviewMeshArgs args) { }
    }

    public class GH_Curve : GH_GeometricGoo<Curve>, IGH_BakeAwareData, IGH_PreviewData
    {
        public GH_Curve() { }
        public GH_Curve(Curve value) : base(value) { }
        public override bool IsValid { get { return m_value != null && m_value.IsValid; } }
        public override string TypeName { get { return "Curve"; } }
        public override string TypeDescription { get { return "Contains a collection of generic curves"; } }
        public override string ToString()
        {
            if (m_value == null) return "Null Curve";
            return (IsReferencedGeometry ? "Referenced " : "") + m_value.GetType().Name.Replace("Curve", "") + " Curve";
        }
        public GH_Curve DuplicateCurve() { return (GH_Curve)DuplicateGeometry(); }
        public override IGH_GeometricGoo Transform(Transform xform)
        {
            if (m_value != null) m_value.Transform(xform);
            ReferenceID = Guid.Empty;
            return this;
        }
        public override bool CastFrom(object source)
        {
            if (source is GH_Line gl) source = gl.Value;
            else if (source is GH_Arc ga) source = ga.Value;
            if (source is Line l) { m_value = new LineCurve(l); return true; }
            if (source is Arc a) { m_value = new ArcCurve(a); return true; }
            if (source is Circle c) { m_value = new ArcCurve(c); return true; }
            if (source is Polyline pl) { m_value = new PolylineCurve(pl); return true; }
            return base.CastFrom(source);
        }
        public override bool CastTo<Q>(ref Q target)
        {
            object o = null;
            if (m_value != null && typeof(Q) == typeof(Line) && m_value is LineCurve lc) o = lc.Line;
            else if (m_value != null && typeof(Q) == typeof(GH_Line) && m_value is LineCurve lc2) o = new GH_Line(lc2.Line);
            else if (m_value != null && typeof(Q) == typeof(Arc) && m_value is ArcCurve ac) o = ac.Arc;
            else if (typeof(Q) == typeof(GH_Guid) && IsReferencedGeometry) o = new GH_Guid(ReferenceID);
            if (o != null) { target = (Q)o; return true; }
            return base.CastTo(ref target);
        }
        public bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid)
        {
            obj_guid = doc == null || m_value == null ? Guid.Empty : doc.Objects.AddCurve(m_value, att);
            return obj_guid != Guid.Empty;
        }
        public BoundingBox ClippingBox { get { return Boundingbox; } }
        /// <summary>
        /// Grasshopper draws the curve's wires here; this stub draws nothing.
        /// </summary>
        public void DrawViewportWires(GH_PreviewWireArgs args) { }
        public void DrawViewportMeshes(GH_PreviewMeshArgs args) { }
    }

    public class GH_Line : GH_GeometricGoo<Line>, IGH_BakeAwareData, IGH_PreviewData
    {
        public GH_Line() { }
        public GH_Line(Line value) : base(value) { }
        public GH_Line(GH_Line other) : base(other) { }
        public override bool IsValid { get { return m_value.IsValid; } }
        public override string TypeName { get { return "Line"; } }
        public override string TypeDescription { get { return "A straight line segment"; } }
        public override string ToString() { return string.Format("Line (L:{0})", GH_Point.Fmt(m_value.Length)); }
        public override IGH_GeometricGoo DuplicateGeometry() { return new GH_Line(this); }
        public override BoundingBox Boundingbox { get { return m_value.BoundingBox; } }
        public override IGH_GeometricGoo Transform(Transform xform) { m_value.Transform(xform); ReferenceID = Guid.Empty; return this; }
        public override bool CastFrom(object source)
        {
            if (source is GH_Curve gc) source = gc.Value;
            if (source is LineCurve lc) { m_value = lc.Line; return true; }
            return base.CastFrom(source);
        }
        public override bool CastTo<Q>(ref Q target)
        {
            object o = null;
            if (typeof(Q) != typeof(object) && typeof(Q).IsAssignableFrom(typeof(LineCurve))) o = new LineCurve(m_value);
            else if (typeof(Q) == typeof(GH_Curve)) o = new GH_Curve(new LineCurve(m_value));
            if (o != null) { target = (Q)o; return true; }
            return base.CastTo(ref target);
        }
        public override bool LoadGeometry(RhinoDoc doc)
        {
            RhinoObject obj = IsReferencedGeometry && doc != null ? doc.Objects.Find(ReferenceID) : null;
            if (!(obj?.Geometry is LineCurve lc)) return false;
            m_value = lc.Line;
            return true;
        }
        public override void ClearCaches() { }
        public bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid)
        {
            obj_guid = doc == null ? Guid.Empty : doc.Objects.AddLine(m_value, att);
            return obj_guid != Guid.Empty;
        }
        public BoundingBox ClippingBox { get { return Boundingbox; } }
        /// <summary>
        /// Grasshopper draws the line here; this stub draws nothing.
        /// </summary>
        public void DrawViewportWires(GH_PreviewWireArgs args) { }
        public void DrawViewportMeshes(GH_PreviewMeshArgs args) { }
    }

    public class GH_Arc : GH_GeometricGoo<Arc>, IGH_BakeAwareData, IGH_PreviewData
    {
        public GH_Arc() { }
        public GH_Arc(Arc value) : base(value) { }
        public GH_Arc(GH_Arc other) : base(other) { }
        public override bool IsValid { get { return m_value.IsValid; } }
        public override string TypeName { get { return "Arc"; } }
        public override string TypeDescription { get { return "A circular arc"; } }
        public override string ToString() { return string.Format("Arc (R:{0})", GH_Point.Fmt(m_value.Radius)); }
        public override IGH_GeometricGoo DuplicateGeometry() { return new GH_Arc(this); }
        public override BoundingBox Boundingbox { get { return m_value.BoundingBox(); } }
        public override IGH_GeometricGoo Transform(Transform xform) { m_value.Transform(xform); ReferenceID = Guid.Empty; return this; }
        public override bool CastFrom(object source)
        {
            if (source is GH_Curve gc) source = gc.Value;
            if (source is ArcCurve ac) { m_value = ac.Arc; return true; }
            return base.CastFrom(source);
        }
        public override bool CastTo<Q>(ref Q target)
        {
            object o = null;
            if (typeof(Q) != typeof(object) && typeof(Q).IsAssignableFrom(typeof(ArcCurve))) o = new ArcCurve(m_value);
            else if (typeof(Q) == typeof(GH_Curve)) o = new GH_Curve(new ArcCurve(m_value));
            if (o != null) { target = (Q)o; return true; }
            return base.CastTo(ref target);
        }
        public override void ClearCaches() { }
        public bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid)
        {
            obj_guid = doc == null ? Guid.Empty : doc.Objects.AddArc(m_value, att);
            return obj_guid != Guid.Empty;
        }
        public BoundingBox ClippingBox { get { return Boundingbox; } }
        /// <summary>
        /// Grasshopper draws the arc here; this stub draws nothing.
        /// </summary>
        public void DrawViewportWires(GH_PreviewWireArgs args) { }
        public void DrawViewportMeshes(GH_PreviewMeshArgs args) { }
    }

    public class GH_Plane : GH_GeometricGoo<Plane>
    {
        public GH_Plane() { m_value = Plane.WorldXY; }
        public GH_Plane(Plane value) : base(value) { }
        public GH_Plane(GH_Plane other) : base(other) { }
        public override bool IsValid { get { return m_value.IsValid; } }
        public override string TypeName { get { return "Plane"; } }
        public override string TypeDescription { get { return "A 3D plane"; } }
        public override string ToString()
        {
            Point3d o = m_value.Origin; Vector3d z = m_value.ZAxis;
            return string.Format("O({0},{1},{2}) Z({3},{4},{5})", GH_Point.Fmt(o.X), GH_Point.Fmt(o.Y), GH_Point.Fmt(o.Z), GH_Point.Fmt(z.X), GH_Point.Fmt(z.Y), GH_Point.Fmt(z.Z));
        }
        public override IGH_GeometricGoo DuplicateGeometry() { return new GH_Plane(this); }
        public override BoundingBox Boundingbox { get { return new BoundingBox(m_value.Origin, m_value.Origin); } }
        public override IGH_GeometricGoo Transform(Transform xform) { m_value.Transform(xform); ReferenceID = Guid.Empty; return this; }
        // A point gives the world XY plane moved to that point.
        public override bool CastFrom(object source)
        {
            if (source is GH_Point gp) source = gp.Value;
            if (source is Point3d p) { Plane pl = Plane.WorldXY; pl.Origin = p; m_value = pl; return true; }
            return base.CastFrom(source);
        }
        public override void ClearCaches() { }
    }
}
