// Stand-in for Rhino's SDK (RhinoCommon): annotation geometry (text, dots, leaders, dimensions, hatches). Held data transforms for real; outlines need a font engine and stay empty.
using System;
using System.Collections.Generic;
using Color = System.Drawing.Color;
using System.Linq;
using Rhino.DocObjects;

namespace Rhino.Geometry
{
    public enum TextJustification
    {
        None = 0, Left = 1, Center = 2, Right = 4, Bottom = 65536, Middle = 131072, Top = 262144,
        BottomLeft = 65537, BottomCenter = 65538, BottomRight = 65540,
        MiddleLeft = 131073, MiddleCenter = 131074, MiddleRight = 131076,
        TopLeft = 262145, TopCenter = 262146, TopRight = 262148,
    }

    public enum AnnotationType { Unset = 0, Aligned = 1, Angular = 2, Diameter = 3, Radius = 4, Rotated = 5, Ordinate = 6, ArcLen = 7, CenterMark = 8, Text = 9, Leader = 10, Angular3pt = 11 }

    [Serializable]
    public abstract class AnnotationBase : GeometryBase
    {
        protected string m_text;
        double? m_height;

        public Plane Plane { get; set; } = Plane.WorldXY;
        public virtual string PlainText { get => m_text ?? ""; set => m_text = value; }
        // The style and font are kept by name too, so that a serialized copy finds them again in the active document.
        [NonSerialized] DimensionStyle m_style;
        string m_styleName, m_fontName;
        public DimensionStyle ParentDimensionStyle
        {
            get => m_style ?? (m_styleName == null ? null : m_style = RhinoDoc.ActiveDoc?.DimStyles.FindName(m_styleName));
            set { m_style = value; m_styleName = value?.Name; }
        }
        // No per-object style overrides are kept apart: the effective style is the parent style, else the document's current one.
        public DimensionStyle DimensionStyle => ParentDimensionStyle ?? RhinoDoc.ActiveDoc?.DimStyles.Current ?? new DimensionStyle();
        public double TextHeight { get => m_height ?? ParentDimensionStyle?.TextHeight ?? 1.0; set => m_height = value; }
        public bool MaskEnabled { get; set; }
        public DimensionStyle.MaskType MaskColorSource { get; set; }
        public Color MaskColor { get; set; }
        public double MaskOffset { get; set; }
        /// <summary>
        /// Only the face name is stored, so any weight or style of a font that is set is lost when
        /// it is read back; RhinoCommon's annotations keep the whole font.
        /// </summary>
        public Font Font { get => m_fontName == null ? null : new Font(m_fontName); set => m_fontName = value?.FaceName; }
        public TextHorizontalAlignment TextHorizontalAlignment { get; set; }
        public TextVerticalAlignment TextVerticalAlignment { get; set; }
        public override ObjectType ObjectType => ObjectType.Annotation;
        public override bool IsValid => Plane.IsValid;

        public override bool Transform(Transform xform)
        {
            // The plane carries the annotation; a scale also scales text height and plane-space points.
            var p = Plane;
            double s = (xform * Plane.XAxis).Length;
            if (!p.Transform(xform)) return false;
            Plane = p;
            if (Math.Abs(s - 1) > 1e-12 && s > 0)
            {
                if (m_height.HasValue) m_height *= s;
                ScaleLocal(s);
            }
            return true;
        }
        protected virtual void ScaleLocal(double s) { }
        protected virtual IEnumerable<Point3d> HeldPoints() => new[] { Plane.Origin };
        /// <summary>
        /// The box spans only the points the annotation holds (for plain text, just the plane
        /// origin), not the drawn text; in RhinoCommon an annotation's bounding box includes the
        /// extent of its text.
        /// </summary>
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(HeldPoints());

        protected T CopyBase<T>(T copy) where T : AnnotationBase
        {
            copy.Plane = Plane; copy.m_text = m_text; copy.m_height = m_height; copy.ParentDimensionStyle = ParentDimensionStyle;
            copy.MaskEnabled = MaskEnabled; copy.MaskColorSource = MaskColorSource; copy.MaskColor = MaskColor; copy.MaskOffset = MaskOffset;
            copy.Font = Font; copy.TextHorizontalAlignment = TextHorizontalAlignment; copy.TextVerticalAlignment = TextVerticalAlignment;
            CopyUserData(this, copy);
            return copy;
        }
        protected static Point2d Scaled(Point2d p, double s) => new Point2d(p.X * s, p.Y * s);
        protected Point2d ToPlane(Point3d p) { Plane.ClosestParameter(p, out double u, out double v); return new Point2d(u, v); }
        protected Point3d ToWorld(Point2d p) => Plane.PointAt(p.X, p.Y);
    }

    [Serializable]
    public class TextEntity : AnnotationBase
    {
        public TextEntity() { TextVerticalAlignment = TextVerticalAlignment.Bottom; }
        // The justification is the horizontal and vertical alignment read and written together.
        public TextJustification Justification
        {
            get => (TextJustification)((TextHorizontalAlignment == TextHorizontalAlignment.Right ? 4 : TextHorizontalAlignment == TextHorizontalAlignment.Center ? 2 : 1)
                | (TextVerticalAlignment == TextVerticalAlignment.Top ? 262144 : TextVerticalAlignment == TextVerticalAlignment.Middle ? 131072 : 65536));
            set
            {
                if ((value & TextJustification.Right) != 0) TextHorizontalAlignment = TextHorizontalAlignment.Right;
                else if ((value & TextJustification.Center) != 0) TextHorizontalAlignment = TextHorizontalAlignment.Center;
                else if ((value & TextJustification.Left) != 0) TextHorizontalAlignment = TextHorizontalAlignment.Left;
                if ((value & TextJustification.Top) != 0) TextVerticalAlignment = TextVerticalAlignment.Top;
                else if ((value & TextJustification.Middle) != 0) TextVerticalAlignment = TextVerticalAlignment.Middle;
                else if ((value & TextJustification.Bottom) != 0) TextVerticalAlignment = TextVerticalAlignment.Bottom;
            }
        }
        // Text outlines need a font engine: none here.
        public Curve[] Explode() => new Curve[0];
        /// <summary>
        /// Gives no curves and ignores the style and allowOpen arguments, unlike RhinoCommon, which
        /// returns the outlines of the text.
        /// </summary>
        public Curve[] CreateCurves(DimensionStyle dimstyle, bool allowOpen) => new Curve[0];
        /// <summary>
        /// Gives no breps and ignores the style, unlike RhinoCommon, which builds surfaces from the
        /// text outlines.
        /// </summary>
        public Brep[] CreateSurfaces(DimensionStyle dimstyle) => new Brep[0];
        public override GeometryBase Duplicate() => CopyBase(new TextEntity());
    }

    [Serializable]
    public class TextDot : GeometryBase
    {
        public TextDot(string text, Point3d location) { Text = text; Point = location; }
        public string Text { get; set; }
        public override ObjectType ObjectType => ObjectType.TextDot;
        public Point3d Point { get; set; }
        public int FontHeight { get; set; } = 14;
        public string FontFace { get; set; } = "Arial";
        public override bool IsValid => Point.IsValid && !string.IsNullOrEmpty(Text);
        public override bool Transform(Transform xform) { Point = xform * Point; return true; }
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Point, Point);
        public override GeometryBase Duplicate() => CopyUserData(new TextDot(Text, Point) { FontHeight = FontHeight, FontFace = FontFace });
    }

    [Serializable]
    public class Leader : AnnotationBase
    {
        List<Point2d> m_pts = new List<Point2d>();
        public static Leader Create(string text, Plane plane, DimensionStyle dimstyle, Point3d[] points)
        {
            // Points are projected onto the plane and kept in plane coordinates.
            if (points == null) return null;
            var l = new Leader { Plane = plane, ParentDimensionStyle = dimstyle, PlainText = text };
            l.m_pts = points.Select(l.ToPlane).ToList();
            return l;
        }
        public Point2d[] Points2D { get => m_pts.ToArray(); set => m_pts = value?.ToList() ?? new List<Point2d>(); }
        public Point3d[] Points3D { get => m_pts.Select(ToWorld).ToArray(); set => m_pts = (value ?? new Point3d[0]).Select(ToPlane).ToList(); }
        public override bool IsValid => base.IsValid && m_pts.Count >= 2;
        protected override void ScaleLocal(double s) { m_pts = m_pts.Select(p => Scaled(p, s)).ToList(); }
        protected override IEnumerable<Point3d> HeldPoints() => Points3D;
        public override GeometryBase Duplicate() { var l = CopyBase(new Leader()); l.m_pts = new List<Point2d>(m_pts); return l; }
    }

    [Serializable]
    public abstract class Dimension : AnnotationBase
    {
        public abstract double NumericValue { get; }
        public Point2d TextPosition { get; set; }
        // Without user text the dimension shows its measured value.
        public override string PlainText
        {
            get => m_text ?? NumericValue.ToString("F" + Math.Max(0, DimensionStyle.LengthResolution), System.Globalization.CultureInfo.InvariantCulture);
            set => m_text = value;
        }
        protected override void ScaleLocal(double s) { TextPosition = Scaled(TextPosition, s); }
    }

    [Serializable]
    public class LinearDimension : Dimension
    {
        Point2d m_ext1, m_ext2, m_line;
        public LinearDimension() { }
        public LinearDimension(Plane dimensionPlane, Point2d extensionLine1End, Point2d extensionLine2End, Point2d pointOnDimensionLine)
        {
            Plane = dimensionPlane; m_ext1 = extensionLine1End; m_ext2 = extensionLine2End; m_line = pointOnDimensionLine;
            TextPosition = new Point2d((m_ext1.X + m_ext2.X) / 2, m_line.Y);
        }
        // Measured along the plane's X axis.
        public override double NumericValue => Math.Abs(m_ext2.X - m_ext1.X);
        public Point2d ExtensionLine1End { get => m_ext1; set => m_ext1 = value; }
        public Point2d ExtensionLine2End { get => m_ext2; set => m_ext2 = value; }
        public Point2d DimensionLinePoint { get => m_line; set => m_line = value; }
        public Point2d Arrowhead1End => new Point2d(m_ext1.X, m_line.Y);
        public Point2d Arrowhead2End => new Point2d(m_ext2.X, m_line.Y);
        public double DistanceBetweenArrowTips => Arrowhead1End.DistanceTo(Arrowhead2End);
        public override bool IsValid => base.IsValid && NumericValue > 0;
        protected override void ScaleLocal(double s) { base.ScaleLocal(s); m_ext1 = Scaled(m_ext1, s); m_ext2 = Scaled(m_ext2, s); m_line = Scaled(m_line, s); }
        protected override IEnumerable<Point3d> HeldPoints() => new[] { m_ext1, m_ext2, Arrowhead1End, Arrowhead2End, TextPosition }.Select(ToWorld);
        public override GeometryBase Duplicate() { var d = CopyBase(new LinearDimension()); d.m_ext1 = m_ext1; d.m_ext2 = m_ext2; d.m_line = m_line; d.TextPosition = TextPosition; return d; }
    }

    [Serializable]
    public class AngularDimension : Dimension
    {
        double m_radius, m_angle, m_offset;
        public AngularDimension() { }
        public AngularDimension(Arc arc, double offset)
        {
            // The plane sits at the arc centre with its X axis through the arc start.
            var p = arc.Plane;
            p.Rotate(arc.StartAngle, p.ZAxis);
            Plane = p; m_radius = arc.Radius; m_angle = arc.Angle; m_offset = offset;
            TextPosition = MidLocal(m_radius + m_offset);
        }
        Point2d MidLocal(double r) => new Point2d(r * Math.Cos(m_angle / 2), r * Math.Sin(m_angle / 2));
        public override double NumericValue => m_angle * 180 / Math.PI;
        public Point2d CenterPoint => new Point2d(0, 0);
        public Point2d DefPoint1 => new Point2d(m_radius, 0);
        public Point2d DefPoint2 => new Point2d(m_radius * Math.Cos(m_angle), m_radius * Math.Sin(m_angle));
        public Point2d DimlinePoint => MidLocal(m_radius + m_offset);
        public Arc Arc => new Arc(Plane, m_radius + m_offset, m_angle);
        public override bool IsValid => base.IsValid && m_radius > 0 && m_angle > 0;
        protected override void ScaleLocal(double s) { base.ScaleLocal(s); m_radius *= s; m_offset *= s; }
        protected override IEnumerable<Point3d> HeldPoints() => new[] { CenterPoint, DefPoint1, DefPoint2, DimlinePoint }.Select(ToWorld);
        public override GeometryBase Duplicate() { var d = CopyBase(new AngularDimension()); d.m_radius = m_radius; d.m_angle = m_angle; d.m_offset = m_offset; d.TextPosition = TextPosition; return d; }
    }

    [Serializable]
    public class RadialDimension : Dimension
    {
        Point2d m_radiusPt, m_dimline;
        public static RadialDimension Create(DimensionStyle dimStyle, AnnotationType type, Plane plane, Point3d centerPoint, Point3d radiusPoint, Point3d dimLinePoint)
        {
            // The plane is moved to the centre; the other points are kept in its coordinates.
            if (plane.IsValid) plane.Origin = plane.ClosestPoint(centerPoint);
            var d = new RadialDimension { Plane = plane, ParentDimensionStyle = dimStyle, IsDiameterDimension = type == AnnotationType.Diameter };
            d.m_radiusPt = d.ToPlane(radiusPoint); d.m_dimline = d.ToPlane(dimLinePoint); d.TextPosition = d.m_dimline;
            return d;
        }
        public bool IsDiameterDimension { get; set; }
        double Radius => Math.Sqrt(m_radiusPt.X * m_radiusPt.X + m_radiusPt.Y * m_radiusPt.Y);
        public override double NumericValue => IsDiameterDimension ? 2 * Radius : Radius;
        public Point2d CenterPoint => new Point2d(0, 0);
        public Point2d DimlinePoint => m_dimline;
        public override bool IsValid => base.IsValid && Radius > 0;
        protected override void ScaleLocal(double s) { base.ScaleLocal(s); m_radiusPt = Scaled(m_radiusPt, s); m_dimline = Scaled(m_dimline, s); }
        protected override IEnumerable<Point3d> HeldPoints() => new[] { CenterPoint, m_radiusPt, m_dimline }.Select(ToWorld);
        public override GeometryBase Duplicate() { var d = CopyBase(new RadialDimension()); d.m_radiusPt = m_radiusPt; d.m_dimline = m_dimline; d.IsDiameterDimension = IsDiameterDimension; d.TextPosition = TextPosition; return d; }
    }

    [Serializable]
    public class Hatch : GeometryBase
    {
        List<Curve> m_outer = new List<Curve>(), m_inner = new List<Curve>();
        public static Hatch[] Create(IEnumerable<Curve> curves, int hatchPatternIndex, double rotationRadians, double scale, double tolerance)
        {
            // Closed planar curves become loops: a curve inside an odd number of others is a hole of the
            // innermost one around it, otherwise it is the outer loop of a new hatch. Containment is tested
            // on sampled polygons (start point of one curve inside the other), not with a geometry kernel.
            var loops = new List<(Curve crv, Plane pl, List<Point2d> poly)>();
            foreach (var c in curves ?? Enumerable.Empty<Curve>())
            {
                if (c == null || !c.IsClosed || !c.TryGetPlane(out Plane pl, Math.Max(tolerance, 1e-9))) continue;
                var poly = new List<Point2d>();
                for (int i = 0; i < 128; i++)
                {
                    pl.ClosestParameter(c.PointAt(c.Domain.ParameterAt(i / 128.0)), out double u, out double v);
                    poly.Add(new Point2d(u, v));
                }
                loops.Add((c, pl, poly));
            }
            bool Inside(int a, int b)
            {
                var (ca, _, _) = loops[a]; var (_, pb, poly) = loops[b];
                Point3d p = ca.PointAtStart;
                if (Math.Abs(pb.DistanceTo(p)) > Math.Max(tolerance, 1e-6)) return false;
                pb.ClosestParameter(p, out double x, out double y);
                bool ins = false;
                for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
                    if ((poly[i].Y > y) != (poly[j].Y > y) && x < (poly[j].X - poly[i].X) * (y - poly[i].Y) / (poly[j].Y - poly[i].Y) + poly[i].X) ins = !ins;
                return ins;
            }
            var parents = Enumerable.Range(0, loops.Count).Select(a => Enumerable.Range(0, loops.Count).Where(b => b != a && Inside(a, b)).ToList()).ToList();
            var result = new List<Hatch>();
            var byLoop = new Dictionary<int, Hatch>();
            for (int a = 0; a < loops.Count; a++)
            {
                if (parents[a].Count % 2 != 0) continue;
                var h = new Hatch { Plane = loops[a].pl, PatternIndex = hatchPatternIndex, PatternRotation = rotationRadians, PatternScale = scale };
                h.m_outer.Add(loops[a].crv.DuplicateCurve());
                byLoop[a] = h;
                result.Add(h);
            }
            for (int a = 0; a < loops.Count; a++)
            {
                if (parents[a].Count % 2 == 0) continue;
                int outer = parents[a].OrderByDescending(b => parents[b].Count).First();
                if (byLoop.TryGetValue(outer, out Hatch h)) h.m_inner.Add(loops[a].crv.DuplicateCurve());
            }
            return result.ToArray();
        }
        public static Hatch[] Create(Curve curve, int hatchPatternIndex, double rotationRadians, double scale, double tolerance) =>
            Create(new[] { curve }, hatchPatternIndex, rotationRadians, scale, tolerance);
        public Plane Plane { get; set; } = Plane.WorldXY;
        public int PatternIndex { get; set; }
        public override ObjectType ObjectType => ObjectType.Hatch;
        public double PatternRotation { get; set; }
        public double PatternScale { get; set; } = 1.0;
        public Curve[] Get3dCurves(bool outer) => (outer ? m_outer : m_inner).Select(c => c.DuplicateCurve()).ToArray();
        // Pattern lines and fills need a geometry kernel: nothing here.
        public GeometryBase[] Explode() => new GeometryBase[0];
        public override bool IsValid => m_outer.Count > 0;
        public override bool Transform(Transform xform)
        {
            var p = Plane; p.Transform(xform); Plane = p;
            foreach (var c in m_outer.Concat(m_inner)) c.Transform(xform);
            return true;
        }
        public override BoundingBox GetBoundingBox(bool accurate)
        {
            var b = BoundingBox.Empty;
            foreach (var c in m_outer) b.Union(c.GetBoundingBox(accurate));
            return b;
        }
        public override GeometryBase Duplicate()
        {
            var h = new Hatch { Plane = Plane, PatternIndex = PatternIndex, PatternRotation = PatternRotation, PatternScale = PatternScale };
            h.m_outer = m_outer.Select(c => c.DuplicateCurve()).ToList();
            h.m_inner = m_inner.Select(c => c.DuplicateCurve()).ToList();
            return CopyUserData(h);
        }
    }
}
