// Stand-in for Grasshopper's SDK: GH_Convert, conversions between plain values, Rhino geometry and goo.
using System;
using System.Drawing;
using System.Globalization;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Point = Rhino.Geometry.Point;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    public static class GH_Convert
    {
        public static IGH_Goo ToGoo(object data)
        {
            if (data == null) return null;
            if (data is IGH_Goo goo) return goo;
            if (data is string s) return new GH_String(s);
            if (data is bool b) return new GH_Boolean(b);
            if (data is int i) return new GH_Integer(i);
            if (data is double d) return new GH_Number(d);
            if (data is float f) return new GH_Number(f);
            if (data is Color c) return new GH_Colour(c);
            if (data is Guid g) return new GH_Guid(g);
            if (data is Rhino.Display.DisplayMaterial m) return new GH_Material(m);
            IGH_GeometricGoo geo = ToGeometricGoo(data);
            if (geo != null) return geo;
            return new GH_ObjectWrapper(data);
        }

        public static IGH_GeometricGoo ToGeometricGoo(this GeometryBase geometry) { return ToGeometricGoo((object)geometry); }

        // Geometry goo for the Rhino geometry kinds that have their own goo; a Guid gives goo referencing that
        // document object. Other kinds give null.
        public static IGH_GeometricGoo ToGeometricGoo(object data)
        {
            if (data == null) return null;
            if (data is IGH_GeometricGoo goo) return goo;
            if (data is GH_Guid gg) data = gg.Value;
            if (data is Guid id)
            {
                RhinoObject obj = RhinoDoc.ActiveDoc?.Objects.Find(id);
                if (obj == null) return null;
                IGH_GeometricGoo r = ToGeometricGoo(obj.Geometry?.Duplicate());
                if (r != null) r.ReferenceID = id;
                return r;
            }
            if (data is Point3d p) return new GH_Point(p);
            if (data is Point pt) return new GH_Point(pt.Location);
            if (data is Line l) return new GH_Line(l);
            if (data is Arc a) return new GH_Arc(a);
            if (data is Plane pl) return new GH_Plane(pl);
            if (data is Curve crv) return new GH_Curve(crv);
            // Other kinds, such as a Brep, Mesh, Surface or Circle value, give null here, so ToGoo
            // falls through to GH_ObjectWrapper, whereas Grasshopper's GH_Convert turns them into
            // GH_Brep, GH_Mesh, GH_Surface or GH_Circle.
            return null;
        }

        // Geometry of goo, of plain point/line/arc values, or of the document object a Guid names.
        public static GeometryBase ToGeometryBase(object data)
        {
            if (data == null) return null;
            if (data is GeometryBase g) return g;
            if (data is GH_Guid gg) data = gg.Value;
            if (data is Guid id) return RhinoDoc.ActiveDoc?.Objects.Find(id)?.Geometry;
            if (data is RhinoObject ro) return ro.Geometry;
            if (data is IGH_Goo wrapped) data = wrapped.ScriptVariable();
            if (data is GeometryBase g2) return g2;
            if (data is Point3d p) return new Point(p);
            if (data is Line l) return new LineCurve(l);
            if (data is Arc a) return new ArcCurve(a);
            if (data is Circle c) return new ArcCurve(c);
            if (data is Polyline pl) return new PolylineCurve(pl);
            return null;
        }

        // Goo of the referenced object's geometry, marked as referencing that object.
        public static IGH_GeometricGoo ObjRefToGeometry(ObjRef objref)
        {
            GeometryBase geo = objref?.Geometry();
            if (geo == null) return null;
            IGH_GeometricGoo goo = ToGeometricGoo(geo.Duplicate());
            if (goo != null) goo.ReferenceID = objref.ObjectId;
            return goo;
        }

        private static object Unwrap(object data)
        {
            return data is IGH_Goo goo ? goo.ScriptVariable() : data;
        }

        // Plain values format invariantly; anything else (goo, geometry, objects) gives its own ToString.
        internal static bool ToString(object data, out string text)
        {
            text = null;
            if (data == null) return false;
            object v = Unwrap(data);
            if (v is string s) text = s;
            else if (v is double d) text = d.ToString(CultureInfo.InvariantCulture);
            else if (v is bool b) text = b ? "True" : "False";
            else if (v is Color c) text = new GH_Colour(c).ToString();
            else if (v is Point3d p) text = new GH_Point(p).ToString();
            else if (v is IFormattable f) text = f.ToString(null, CultureInfo.InvariantCulture);
            else text = data.ToString();
            return text != null;
        }

        internal static bool ToDouble(object data, out double value)
        {
            value = 0;
            data = Unwrap(data);
            switch (data)
            {
                case double d: value = d; return true;
                case int i: value = i; return true;
                case float f: value = f; return true;
                case long l: value = l; return true;
                case bool b: value = b ? 1 : 0; return true;
                case string s:
                    s = s.Trim();
                    if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value)) return true;
                    if (double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out value)) return true;
                    if (bool.TryParse(s, out bool bb)) { value = bb ? 1 : 0; return true; }
                    return false;
            }
            return false;
        }

        internal static bool ToInt32(object data, out int value)
        {
            value = 0;
            double d;
            if (!ToDouble(data, out d) || double.IsNaN(d) || d > int.MaxValue || d < int.MinValue) return false;
            value = (int)Math.Round(d);
            return true;
        }

        internal static bool ToBoolean(object data, out bool value)
        {
            value = false;
            data = Unwrap(data);
            if (data is bool b) { value = b; return true; }
            if (data is string s)
            {
                switch (s.Trim().ToLowerInvariant())
                {
                    case "true": case "yes": case "y": case "t": case "1": value = true; return true;
                    case "false": case "no": case "n": case "f": case "0": value = false; return true;
                }
                return false;
            }
            double d;
            if (!ToDouble(data, out d)) return false;
            value = d != 0;
            return true;
        }

        // Colours from Color, an ARGB integer, or text: a colour name, "#RRGGBB", "#AARRGGBB", "R,G,B" or "A,R,G,B".
        internal static bool ToColor(object data, out Color colour)
        {
            colour = Color.Empty;
            data = Unwrap(data);
            if (data is Rhino.Display.DisplayMaterial m) data = m.Diffuse;
            if (data is Color c) { colour = c; return true; }
            if (data is int i) { colour = Color.FromArgb(i); return true; }
            if (!(data is string s)) return false;
            s = s.Trim();
            try
            {
                if (s.StartsWith("#"))
                {
                    int argb = int.Parse(s.Substring(1), NumberStyles.HexNumber);
                    colour = s.Length == 7 ? Color.FromArgb(255, Color.FromArgb(argb)) : Color.FromArgb(argb);
                    return true;
                }
                string[] parts = s.Trim('(', ')', '{', '}').Split(',', ';');
                if (parts.Length == 3 || parts.Length == 4)
                {
                    int[] v = Array.ConvertAll(parts, x => (int)Math.Round(double.Parse(x.Trim(), CultureInfo.InvariantCulture)));
                    colour = parts.Length == 3 ? Color.FromArgb(v[0], v[1], v[2]) : Color.FromArgb(v[0], v[1], v[2], v[3]);
                    return true;
                }
            }
            catch (Exception) { return false; }
            Color named = Color.FromName(s);
            if (!named.IsKnownColor) return false;
            colour = named;
            return true;
        }

        // Points from text like "{x, y, z}", "x,y,z" or "x,y".
        internal static bool ToPoint3d(string text, out Point3d point)
        {
            point = Point3d.Unset;
            string[] parts = text.Trim().Trim('(', ')', '{', '}').Split(',');
            if (parts.Length < 2 || parts.Length > 3) return false;
            double[] v = new double[3];
            for (int i = 0; i < parts.Length; i++)
                if (!double.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v[i])) return false;
            point = new Point3d(v[0], v[1], v[2]);
            return true;
        }

        // Casts a numeric goo value to numbers, booleans, text or their goo.
        internal static bool CastNumber<Q>(double value, IGH_Goo self, ref Q target)
        {
            Type t = typeof(Q);
            object o = null;
            if (t.IsAssignableFrom(self.GetType())) o = self;
            else if (t == typeof(double)) o = value;
            else if (t == typeof(int)) o = (int)Math.Round(value);
            else if (t == typeof(bool)) o = value != 0;
            else if (t == typeof(string)) o = self.ToString();
            else if (t == typeof(GH_Number)) o = new GH_Number(value);
            else if (t == typeof(GH_Integer)) o = new GH_Integer((int)Math.Round(value));
            else if (t == typeof(GH_Boolean)) o = new GH_Boolean(value != 0);
            else if (t == typeof(GH_String)) o = new GH_String(self.ToString());
            else if (t == typeof(object)) o = self.ScriptVariable();
            if (o == null) return false;
            target = (Q)o;
            return true;
        }
    }
}
