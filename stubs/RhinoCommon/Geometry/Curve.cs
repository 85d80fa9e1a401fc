// Stand-in for Rhino's SDK (RhinoCommon): lines, circles, arcs, polylines and plain curve kinds (line, polyline, arc, NURBS from points).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    [Serializable]
    public struct Line : IEquatable<Line>
    {
        public Point3d From, To;
        public Line(Point3d from, Point3d to) { From = from; To = to; }
        public Line(Point3d start, Vector3d span) { From = start; To = start + span; }
        public bool IsValid => From.IsValid && To.IsValid && From != To;
        public double Length => From.DistanceTo(To);
        public Vector3d Direction => To - From;
        public Vector3d UnitTangent { get { var d = Direction; d.Unitize(); return d; } }
        public Point3d PointAt(double t) => From + (To - From) * t;
        public double ClosestParameter(Point3d p)
        {
            var d = Direction; double l2 = d.SquareLength;
            return l2 == 0 ? 0 : ((p - From) * d) / l2;
        }
        public Point3d ClosestPoint(Point3d p, bool limitToFiniteSegment)
        {
            double t = ClosestParameter(p);
            if (limitToFiniteSegment) t = Math.Max(0, Math.Min(1, t));
            return PointAt(t);
        }
        public void Flip() { var t = From; From = To; To = t; }
        public bool Transform(Transform xf) { From = xf * From; To = xf * To; return true; }
        public BoundingBox BoundingBox => new BoundingBox(new[] { From, To });
        public static bool operator ==(Line a, Line b) => a.From == b.From && a.To == b.To;
        public static bool operator !=(Line a, Line b) => !(a == b);
        public bool Equals(Line o) => this == o;
        public override bool Equals(object obj) => obj is Line l && l == this;
        public override int GetHashCode() => From.GetHashCode() ^ (To.GetHashCode() * 31);
        public override string ToString() => $"{From},{To}";
    }

    [Serializable]
    public struct Circle
    {
        public Plane Plane;
        public double Radius;
        public Circle(Plane plane, double radius) { Plane = plane; Radius = radius; }
    }

    [Serializable]
    public struct Arc : IEquatable<Arc>
    {
        public Plane Plane;
        public double Radius;
        Interval m_angle;

        public Arc(Plane plane, double radius, double angleRadians) { Plane = plane; Radius = radius; m_angle = new Interval(0, angleRadians); }
        public Arc(Point3d startPoint, Point3d pointOnInterior, Point3d endPoint)
        {
            // Circle through three points; the plane's X axis points to the start, its normal follows start -> interior -> end.
            this = Unset;
            Vector3d u = pointOnInterior - startPoint, v = endPoint - startPoint;
            Vector3d n = Vector3d.CrossProduct(u, v);
            double n2 = n.SquareLength;
            if (n2 < 1e-24) return;
            Vector3d toCenter = (Vector3d.CrossProduct(n, u) * v.SquareLength + Vector3d.CrossProduct(v, n) * u.SquareLength) / (2 * n2);
            Point3d c = startPoint + toCenter;
            Radius = toCenter.Length;
            Plane = new Plane(c, startPoint - c, Vector3d.CrossProduct(n, startPoint - c));
            double a = AngleOf(Plane, endPoint);
            m_angle = new Interval(0, a <= 0 ? a + 2 * Math.PI : a);
        }
        static double AngleOf(Plane pl, Point3d p)
        {
            pl.ClosestParameter(p, out double s, out double t);
            double a = Math.Atan2(t, s);
            return a < 0 ? a + 2 * Math.PI : a;
        }

        public static Arc Unset => new Arc { Plane = Plane.Unset, Radius = Num.UnsetValue, m_angle = Interval.Unset };
        public bool IsValid => Plane.IsValid && Radius > 0 && Num.IsValidDouble(Radius) && m_angle.IsValid && m_angle.Length > 0 && m_angle.Length <= 2 * Math.PI + 1e-12;
        public bool IsCircle => Math.Abs(Angle - 2 * Math.PI) < 1e-12;
        public Interval AngleDomain { get => m_angle; set => m_angle = value; }
        public double StartAngle => m_angle.T0;
        public double Angle => m_angle.Length;
        public double AngleDegrees => Angle * 180 / Math.PI;
        public Point3d Center => Plane.Origin;
        public double Length => Math.Abs(Angle * Radius);
        public Point3d StartPoint => PointAt(m_angle.T0);
        public Point3d MidPoint => PointAt(m_angle.Mid);
        public Point3d EndPoint => PointAt(m_angle.T1);
        public Point3d PointAt(double t) => Plane.PointAt(Radius * Math.Cos(t), Radius * Math.Sin(t));
        public Vector3d TangentAt(double t) { var v = Plane.XAxis * -Math.Sin(t) + Plane.YAxis * Math.Cos(t); v.Unitize(); return v; }
        public void Reverse()
        {
            // Same points, opposite direction: flip the plane and mirror the angles.
            Plane.YAxis = -Plane.YAxis; Plane.ZAxis = -Plane.ZAxis;
            m_angle = new Interval(-m_angle.T1, -m_angle.T0);
        }
        public bool Transform(Transform xf)
        {
            Point3d s = xf * StartPoint, m = xf * MidPoint, e = xf * EndPoint;
            if (IsCircle)
            {
                Point3d q = xf * PointAt(m_angle.T0 + Math.PI / 2);
                var c = new Arc(s, q, m);
                if (!c.IsValid) return false;
                Plane = c.Plane; Radius = c.Radius; m_angle = new Interval(0, 2 * Math.PI);
                return true;
            }
            var a = new Arc(s, m, e);
            if (!a.IsValid) return false;
            this = a;
            return true;
        }
        public BoundingBox BoundingBox()
        {
            var pts = new List<Point3d> { StartPoint, EndPoint };
            // Extremes along each world axis lie where the tangent is perpendicular to that axis.
            for (int k = 0; k < 3; k++)
            {
                double cx = Plane.XAxis[k], cy = Plane.YAxis[k];
                double t0 = Math.Atan2(cy, cx);
                for (int j = -4; j <= 4; j++)
                {
                    double t = t0 + j * Math.PI;
                    if (t >= m_angle.T0 && t <= m_angle.T1) pts.Add(PointAt(t));
                }
            }
            return new BoundingBox(pts);
        }
        public NurbsCurve ToNurbsCurve()
        {
            if (!IsValid) return null;
            // Rational quadratic arc split into spans of at most 90 degrees.
            int n = Math.Max(1, (int)Math.Ceiling(Angle / (Math.PI / 2) - 1e-9));
            double d = Angle / n, w = Math.Cos(d / 2);
            var pts = new List<Point3d>(); var wts = new List<double>(); var knots = new List<double> { m_angle.T0, m_angle.T0, m_angle.T0 };
            for (int i = 0; i < n; i++)
            {
                double a0 = m_angle.T0 + i * d;
                if (i == 0) { pts.Add(PointAt(a0)); wts.Add(1); }
                pts.Add(Plane.PointAt(Radius / w * Math.Cos(a0 + d / 2), Radius / w * Math.Sin(a0 + d / 2))); wts.Add(w);
                pts.Add(PointAt(a0 + d)); wts.Add(1);
                double k = i == n - 1 ? m_angle.T1 : a0 + d;
                knots.Add(k); knots.Add(k);
            }
            knots.Add(m_angle.T1);
            return new NurbsCurve(2, pts, wts, knots);
        }
        public static bool operator ==(Arc a, Arc b) => a.Plane == b.Plane && a.Radius == b.Radius && a.m_angle == b.m_angle;
        public static bool operator !=(Arc a, Arc b) => !(a == b);
        public bool Equals(Arc o) => this == o;
        public override bool Equals(object obj) => obj is Arc a && a == this;
        public override int GetHashCode() => Plane.GetHashCode() ^ Radius.GetHashCode() ^ m_angle.GetHashCode();
    }

    [Serializable]
    public class Polyline : List<Point3d>
    {
        public Polyline() { }
        public Polyline(IEnumerable<Point3d> points) : base(points) { }
        public bool IsClosed => Count > 2 && this[0].DistanceTo(this[Count - 1]) <= 1e-12;
        public double Length { get { double l = 0; for (int i = 1; i < Count; i++) l += this[i - 1].DistanceTo(this[i]); return l; } }
        public Point3d PointAt(double t)
        {
            if (Count == 0) return Point3d.Unset;
            int i = (int)Math.Floor(t);
            if (i < 0) i = 0;
            if (i >= Count - 1) i = Math.Max(0, Count - 2);
            if (Count == 1) return this[0];
            return new Line(this[i], this[i + 1]).PointAt(t - i);
        }
    }

    [Serializable]
    public abstract class Curve : GeometryBase
    {
        public override Rhino.DocObjects.ObjectType ObjectType => Rhino.DocObjects.ObjectType.Curve;
        public abstract Interval Domain { get; set; }
        public abstract Point3d PointAt(double t);
        public abstract bool Reverse();
        protected abstract IEnumerable<Point3d> HullPoints();

        public virtual Vector3d TangentAt(double t)
        {
            // Central difference for curves without an exact tangent.
            double h = Math.Max(1e-7, Math.Abs(Domain.Length) * 1e-6);
            double a = Math.Max(Domain.Min, t - h), b = Math.Min(Domain.Max, t + h);
            Vector3d v = PointAt(b) - PointAt(a);
            if (Domain.T1 < Domain.T0) v = -v;
            v.Unitize();
            return v;
        }
        public Point3d PointAtStart => PointAt(Domain.T0);
        public Point3d PointAtEnd => PointAt(Domain.T1);
        public Vector3d TangentAtEnd => TangentAt(Domain.T1);
        public virtual bool IsClosed => PointAtStart.DistanceTo(PointAtEnd) <= 1e-12 && GetLength() > 0;
        /// <summary>
        /// Length here is the sum of 512 straight chords between evenly spaced parameters, so it
        /// can come out slightly short on curved spans and is not refined to any tolerance, unlike
        /// RhinoCommon, which integrates the arc length to a requested accuracy.
        /// </summary>
        public virtual double GetLength()
        {
            double l = 0; int n = 512; Point3d prev = PointAtStart;
            for (int i = 1; i <= n; i++) { var p = PointAt(Domain.ParameterAt(i / (double)n)); l += prev.DistanceTo(p); prev = p; }
            return l;
        }
        public override bool IsValid => Domain.IsValid && HullPoints().All(p => p.IsValid);
        public bool TryGetPlane(out Plane plane) => TryGetPlane(out plane, 1e-9);
        public virtual bool TryGetPlane(out Plane plane, double tolerance)
        {
            var pts = HullPoints().ToList();
            plane = Plane.Unset;
            if (pts.Count < 2) return false;
            // Points on a line fit a plane through it.
            if (Plane.FitPlaneToPoints(pts, out plane) == PlaneFitResult.Failure) return false;
            var pl = plane;
            return pts.All(p => Math.Abs(pl.DistanceTo(p)) <= Math.Max(tolerance, 1e-9));
        }
        public bool TryGetArc(out Arc arc) => TryGetArc(out arc, 1e-9);
        public virtual bool TryGetArc(out Arc arc, double tolerance)
        {
            arc = new Arc(PointAtStart, PointAt(Domain.Mid), PointAtEnd);
            if (!arc.IsValid) { arc = Arc.Unset; return false; }
            var a = arc;
            double tol = Math.Max(tolerance, 1e-9 * Math.Max(1, a.Radius));
            bool ok = Enumerable.Range(1, 15).Select(i => PointAt(Domain.ParameterAt(i / 16.0))).All(p => Math.Abs(p.DistanceTo(a.Center) - a.Radius) <= tol);
            if (!ok) arc = Arc.Unset;
            return ok;
        }
        public Curve DuplicateCurve() => (Curve)Duplicate();
        /// <summary>
        /// The accurate flag is ignored in this stub and the box always encloses the control
        /// points, so for NURBS curves it can be larger than the curve itself, unlike RhinoCommon,
        /// which returns a tight box when accurate is true.
        /// </summary>
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(HullPoints());
    }

    [Serializable]
    public class LineCurve : Curve
    {
        Line m_line; Interval m_dom;
        public LineCurve(Line line) { m_line = line; m_dom = new Interval(0, line.Length); }
        public LineCurve(Point3d from, Point3d to) : this(new Line(from, to)) { }
        public LineCurve(LineCurve other) { m_line = other.m_line; m_dom = other.m_dom; }
        public LineCurve() : this(new Line(Point3d.Origin, Point3d.Origin)) { }
        public Line Line { get => m_line; set { m_line = value; } }
        public override Interval Domain { get => m_dom; set => m_dom = value; }
        public override Point3d PointAt(double t) => m_line.PointAt(m_dom.NormalizedParameterAt(t));
        public override Vector3d TangentAt(double t) => m_line.UnitTangent;
        public override double GetLength() => m_line.Length;
        public override bool IsValid => m_line.IsValid;
        public override bool IsClosed => false;
        public override bool Reverse() { m_line.Flip(); m_dom = new Interval(-m_dom.T1, -m_dom.T0); return true; }
        public override bool Transform(Transform xf) => m_line.Transform(xf);
        protected override IEnumerable<Point3d> HullPoints() => new[] { m_line.From, m_line.To };
        public override GeometryBase Duplicate() => CopyUserData(new LineCurve(this));
    }

    [Serializable]
    public class PolylineCurve : Curve
    {
        List<Point3d> m_pts; Interval m_dom;
        public PolylineCurve() { m_pts = new List<Point3d>(); m_dom = new Interval(0, 0); }
        public PolylineCurve(IEnumerable<Point3d> points) { m_pts = points?.ToList() ?? new List<Point3d>(); m_dom = new Interval(0, Math.Max(0, m_pts.Count - 1)); }
        public PolylineCurve(PolylineCurve other) { m_pts = new List<Point3d>(other.m_pts); m_dom = other.m_dom; }
        public int PointCount => m_pts.Count;
        public Point3d Point(int index) => m_pts[index];
        public override Interval Domain { get => m_dom; set => m_dom = value; }
        double Local(double t) => m_dom.NormalizedParameterAt(t) * Math.Max(0, m_pts.Count - 1);
        public override Point3d PointAt(double t) => new Polyline(m_pts).PointAt(Local(t));
        public override Vector3d TangentAt(double t)
        {
            if (m_pts.Count < 2) return Vector3d.Zero;
            double s = Local(t);
            int i = Math.Max(0, Math.Min(m_pts.Count - 2, (int)Math.Floor(s)));
            if (s >= m_pts.Count - 1) i = m_pts.Count - 2;
            Vector3d v = m_pts[i + 1] - m_pts[i]; v.Unitize();
            return v;
        }
        public override double GetLength() => new Polyline(m_pts).Length;
        public override bool IsValid => m_pts.Count >= 2 && base.IsValid;
        public override bool IsClosed => new Polyline(m_pts).IsClosed;
        public override bool Reverse() { m_pts.Reverse(); m_dom = new Interval(-m_dom.T1, -m_dom.T0); return true; }
        public override bool Transform(Transform xf) { for (int i = 0; i < m_pts.Count; i++) m_pts[i] = xf * m_pts[i]; return true; }
        protected override IEnumerable<Point3d> HullPoints() => m_pts;
        public override GeometryBase Duplicate() => CopyUserData(new PolylineCurve(this));
    }

    [Serializable]
    public class ArcCurve : Curve
    {
        Arc m_arc;
        public ArcCurve(Arc arc) { m_arc = arc; }
        public ArcCurve(Circle circle) { m_arc = new Arc(circle.Plane, circle.Radius, 2 * Math.PI); }
        public ArcCurve(ArcCurve other) { m_arc = other.m_arc; }
        public Arc Arc => m_arc;
        /// <summary>
        /// Assigning a domain does nothing in this stub, so the parameters always stay the arc's
        /// angles, unlike RhinoCommon, where an ArcCurve can be reparameterized to a domain
        /// separate from its angles.
        /// </summary>
        public override Interval Domain { get => m_arc.AngleDomain; set { } }
        public override Point3d PointAt(double t) => m_arc.PointAt(t);
        public override Vector3d TangentAt(double t) => m_arc.TangentAt(t);
        public override double GetLength() => m_arc.Length;
        public override bool IsClosed => m_arc.IsCircle;
        public override bool Reverse() { m_arc.Reverse(); return true; }
        public override bool Transform(Transform xf) => m_arc.Transform(xf);
        protected override IEnumerable<Point3d> HullPoints() => m_arc.ToNurbsCurve()?.Points ?? new List<Point3d>();
        public override BoundingBox GetBoundingBox(bool accurate) => m_arc.BoundingBox();
        public override bool TryGetArc(out Arc arc, double tolerance) { arc = m_arc; return m_arc.IsValid; }
        public override GeometryBase Duplicate() => CopyUserData(new ArcCurve(this));
    }

    [Serializable]
    public class NurbsCurve : Curve
    {
        List<Point3d> m_pts; List<double> m_w; List<double> m_knots; int m_degree;

        internal NurbsCurve(int degree, IEnumerable<Point3d> points, IEnumerable<double> weights, IEnumerable<double> fullKnots)
        {
            m_degree = degree; m_pts = points.ToList(); m_w = weights.ToList(); m_knots = fullKnots.ToList();
        }
        public NurbsCurve(NurbsCurve other) : this(other.m_degree, other.m_pts, other.m_w, other.m_knots) { CopyUserData(other, this); }

        /// <summary>
        /// In this stub a periodic request only appends the first point and still uses clamped
        /// knots, so the result is closed but generally has a kink at the seam, unlike RhinoCommon,
        /// which builds a smooth periodic curve with unclamped knots.
        /// </summary>
        public static NurbsCurve Create(bool periodic, int degree, IEnumerable<Point3d> points)
        {
            // Clamped uniform knots; a periodic request is closed by repeating the first point.
            var pts = points?.ToList();
            if (pts == null || pts.Count < 2) return null;
            if (periodic && pts[0] != pts[pts.Count - 1]) pts.Add(pts[0]);
            degree = Math.Max(1, Math.Min(degree, pts.Count - 1));
            int n = pts.Count;
            var knots = new List<double>();
            for (int i = 0; i <= degree; i++) knots.Add(0);
            for (int i = 1; i < n - degree; i++) knots.Add(i);
            for (int i = 0; i <= degree; i++) knots.Add(n - degree);
            return new NurbsCurve(degree, pts, Enumerable.Repeat(1.0, n), knots);
        }

        internal List<Point3d> Points => m_pts;
        public override Interval Domain
        {
            get => new Interval(m_knots[m_degree], m_knots[m_pts.Count]);
            set
            {
                Interval d = Domain;
                for (int i = 0; i < m_knots.Count; i++) m_knots[i] = value.ParameterAt(d.NormalizedParameterAt(m_knots[i]));
            }
        }
        public override Point3d PointAt(double t)
        {
            // Rational de Boor evaluation.
            int p = m_degree, n = m_pts.Count;
            Interval d = Domain;
            t = Math.Max(d.Min, Math.Min(d.Max, t));
            int k = p;
            while (k < n - 1 && t >= m_knots[k + 1]) k++;
            var x = new double[p + 1, 4];
            for (int j = 0; j <= p; j++)
            {
                var pt = m_pts[k - p + j]; double w = m_w[k - p + j];
                x[j, 0] = pt.X * w; x[j, 1] = pt.Y * w; x[j, 2] = pt.Z * w; x[j, 3] = w;
            }
            for (int r = 1; r <= p; r++)
                for (int j = p; j >= r; j--)
                {
                    int i = k - p + j;
                    double den = m_knots[i + p - r + 1] - m_knots[i];
                    double a = den == 0 ? 0 : (t - m_knots[i]) / den;
                    for (int c = 0; c < 4; c++) x[j, c] = (1 - a) * x[j - 1, c] + a * x[j, c];
                }
            double ww = x[p, 3] == 0 ? 1 : x[p, 3];
            return new Point3d(x[p, 0] / ww, x[p, 1] / ww, x[p, 2] / ww);
        }
        public override bool Reverse()
        {
            m_pts.Reverse(); m_w.Reverse();
            m_knots = m_knots.Select(k => -k).Reverse().ToList();
            return true;
        }
        public override bool Transform(Transform xf) { for (int i = 0; i < m_pts.Count; i++) m_pts[i] = xf * m_pts[i]; return true; }
        protected override IEnumerable<Point3d> HullPoints() => m_pts;
        public override GeometryBase Duplicate() => new NurbsCurve(this);
    }
}
