// Stand-in for Grasshopper's SDK: goo for plain data (text, numbers, booleans, colours, guids, materials, wrapped objects).
using System;
using System.Drawing;
using System.Globalization;
using Rhino.Display;

namespace Grasshopper.Kernel.Types
{
    public class GH_String : GH_Goo<string>
    {
        public GH_String() { m_value = string.Empty; }
        public GH_String(string value) : base(value) { }
        public override bool IsValid { get { return m_value != null; } }
        public override string TypeName { get { return "Text"; } }
        public override string TypeDescription { get { return "A textual value"; } }
        public override IGH_Goo Duplicate() { return new GH_String(m_value); }
        public override string ToString() { return m_value ?? "<null>"; }
        public override bool CastFrom(object source)
        {
            string s;
            if (!GH_Convert.ToString(source, out s)) return false;
            m_value = s;
            return true;
        }
        public override bool CastTo<Q>(ref Q target)
        {
            object o = null;
            Type t = typeof(Q);
            if (t.IsAssignableFrom(typeof(string))) o = m_value;
            else if (t.IsAssignableFrom(typeof(GH_String))) o = this;
            else if (t == typeof(double) || t == typeof(GH_Number) || t == typeof(int) || t == typeof(GH_Integer))
            {
                double d;
                if (!GH_Convert.ToDouble(m_value, out d)) return false;
                if (t == typeof(double)) o = d;
                else if (t == typeof(GH_Number)) o = new GH_Number(d);
                else if (t == typeof(int)) o = (int)Math.Round(d);
                else o = new GH_Integer((int)Math.Round(d));
            }
            else if (t == typeof(bool) || t == typeof(GH_Boolean))
            {
                bool b;
                if (!GH_Convert.ToBoolean(m_value, out b)) return false;
                o = t == typeof(bool) ? (object)b : new GH_Boolean(b);
            }
            else if (t == typeof(Guid) || t == typeof(GH_Guid))
            {
                Guid g;
                if (!Guid.TryParse(m_value, out g)) return false;
                o = t == typeof(Guid) ? (object)g : new GH_Guid(g);
            }
            else if (t == typeof(Color) || t == typeof(GH_Colour))
            {
                Color c;
                if (!GH_Convert.ToColor(m_value, out c)) return false;
                o = t == typeof(Color) ? (object)c : new GH_Colour(c);
            }
            if (o == null) return false;
            target = (Q)o;
            return true;
        }
    }

    public class GH_Number : GH_Goo<double>
    {
        public GH_Number() { }
        public GH_Number(double value) : base(value) { }
        public override bool IsValid { get { return !double.IsNaN(m_value) && !double.IsInfinity(m_value); } }
        public override string TypeName { get { return "Number"; } }
        public override string TypeDescription { get { return "A double precision floating point number"; } }
        public override IGH_Goo Duplicate() { return new GH_Number(m_value); }
        public override string ToString() { return m_value.ToString(CultureInfo.InvariantCulture); }
        public override bool CastFrom(object source)
        {
            double d;
            if (!GH_Convert.ToDouble(source, out d)) return false;
            m_value = d;
            return true;
        }
        public override bool CastTo<Q>(ref Q target) { return GH_Convert.CastNumber(m_value, this, ref target); }
    }

    public class GH_Integer : GH_Goo<int>
    {
        public GH_Integer() { }
        public GH_Integer(int value) : base(value) { }
        public override bool IsValid { get { return true; } }
        public override string TypeName { get { return "Integer"; } }
        public override string TypeDescription { get { return "A 32-bit signed integer"; } }
        public override IGH_Goo Duplicate() { return new GH_Integer(m_value); }
        public override string ToString() { return m_value.ToString(CultureInfo.InvariantCulture); }
        public override bool CastFrom(object source)
        {
            int i;
            if (!GH_Convert.ToInt32(source, out i)) return false;
            m_value = i;
            return true;
        }
        public override bool CastTo<Q>(ref Q target) { return GH_Convert.CastNumber(m_value, this, ref target); }
    }

    public class GH_Boolean : GH_Goo<bool>
    {
        public GH_Boolean() { }
        public GH_Boolean(bool value) : base(value) { }
        public override bool IsValid { get { return true; } }
        public override string TypeName { get { return "Boolean"; } }
        public override string TypeDescription { get { return "A boolean value (True or False)"; } }
        public override IGH_Goo Duplicate() { return new GH_Boolean(m_value); }
        public override string ToString() { return m_value ? "True" : "False"; }
        public override bool CastFrom(object source)
        {
            bool b;
            if (!GH_Convert.ToBoolean(source, out b)) return false;
            m_value = b;
            return true;
        }
        public override bool CastTo<Q>(ref Q target) { return GH_Convert.CastNumber(m_value ? 1 : 0, this, ref target); }
    }

    public class GH_Colour : GH_Goo<Color>
    {
        public GH_Colour() { m_value = Color.Black; }
        public GH_Colour(Color value) : base(value) { }
        public override bool IsValid { get { return true; } }
        public override string TypeName { get { return "Colour"; } }
        public override string TypeDescription { get { return "A colour (ARGB)"; } }
        public override IGH_Goo Duplicate() { return new GH_Colour(m_value); }
        public override string ToString()
        {
            Color c = m_value;
            return c.A == 255 ? string.Format("{0},{1},{2}", c.R, c.G, c.B) : string.Format("{0},{1},{2},{3}", c.A, c.R, c.G, c.B);
        }
        public override bool CastFrom(object source)
        {
            Color c;
            if (!GH_Convert.ToColor(source, out c)) return false;
            m_value = c;
            return true;
        }
        public override bool CastTo<Q>(ref Q target)
        {
            object o = null;
            if (typeof(Q).IsAssignableFrom(typeof(Color))) o = m_value;
            else if (typeof(Q).IsAssignableFrom(GetType())) o = this;
            else if (typeof(Q) == typeof(string)) o = ToString();
            else if (typeof(Q) == typeof(GH_String)) o = new GH_String(ToString());
            else if (typeof(Q) == typeof(int)) o = m_value.ToArgb();
            else if (typeof(Q) == typeof(GH_Integer)) o = new GH_Integer(m_value.ToArgb());
            else if (typeof(Q) == typeof(GH_Material)) o = new GH_Material(m_value);
            else if (typeof(Q) == typeof(DisplayMaterial)) o = new DisplayMaterial(m_value);
            if (o == null) return false;
            target = (Q)o;
            return true;
        }
    }

    public class GH_Guid : GH_Goo<Guid>
    {
        public GH_Guid() { }
        public GH_Guid(Guid value) : base(value) { }
        public override bool IsValid { get { return true; } }
        public override string TypeName { get { return "Guid"; } }
        public override string TypeDescription { get { return "A globally unique identifier"; } }
        public override IGH_Goo Duplicate() { return new GH_Guid(m_value); }
        public override string ToString() { return m_value.ToString(); }
        // Takes a Guid, its text, or the id a referenced geometry goo or a document object carries.
        public override bool CastFrom(object source)
        {
            if (source is IGH_GeometricGoo geo) { if (!geo.IsReferencedGeometry) return false; m_value = geo.ReferenceID; return true; }
            if (source is Rhino.DocObjects.RhinoObject obj) { m_value = obj.Id; return true; }
            if (source is IGH_Goo goo) source = goo.ScriptVariable();
            if (source is Guid g) { m_value = g; return true; }
            if (source is string s && Guid.TryParse(s.Trim(), out g)) { m_value = g; return true; }
            return false;
        }
        public override bool CastTo<Q>(ref Q target)
        {
            object o = null;
            if (typeof(Q).IsAssignableFrom(typeof(Guid))) o = m_value;
            else if (typeof(Q).IsAssignableFrom(typeof(GH_Guid))) o = this;
            else if (typeof(Q) == typeof(string)) o = m_value.ToString();
            else if (typeof(Q) == typeof(GH_String)) o = new GH_String(m_value.ToString());
            if (o == null) return false;
            target = (Q)o;
            return true;
        }
    }

    public class GH_Material : GH_Goo<DisplayMaterial>
    {
        public GH_Material() { m_value = new DisplayMaterial(); }
        public GH_Material(DisplayMaterial value) : base(value) { }
        public GH_Material(Color colour) : base(new DisplayMaterial(colour)) { }
        public override string TypeName { get { return "Material"; } }
        public override string TypeDescription { get { return "A display material"; } }
        public override IGH_Goo Duplicate() { return new GH_Material(m_value); }
        public override string ToString() { return m_value == null ? "Null material" : "Material " + new GH_Colour(m_value.Diffuse); }
        public override bool CastFrom(object source)
        {
            if (source is IGH_Goo goo && !(source is GH_Material)) source = goo.ScriptVariable();
            if (source is Color c) { m_value = new DisplayMaterial(c); return true; }
            if (source is string s && GH_Convert.ToColor(s, out c)) { m_value = new DisplayMaterial(c); return true; }
            return base.CastFrom(source);
        }
        public override bool CastTo<Q>(ref Q target)
        {
            if (m_value != null && typeof(Q) == typeof(Color)) { target = (Q)(object)m_value.Diffuse; return true; }
            if (m_value != null && typeof(Q) == typeof(GH_Colour)) { target = (Q)(object)new GH_Colour(m_value.Diffuse); return true; }
            return base.CastTo(ref target);
        }
    }

    public class GH_ObjectWrapper : GH_Goo<object>
    {
        public GH_ObjectWrapper() { }
        public GH_ObjectWrapper(object value) : base(value) { }
        public override string TypeName { get { return m_value == null ? "Null" : m_value.GetType().Name; } }
        public override string TypeDescription { get { return "A wrapped " + TypeName; } }
        public override IGH_Goo Duplicate() { return new GH_ObjectWrapper(m_value); }
        public override string ToString() { return m_value == null ? "<null>" : m_value.ToString(); }
        public override bool CastFrom(object source)
        {
            m_value = source is GH_ObjectWrapper w ? w.m_value : source;
            return true;
        }
        public override bool CastTo<Q>(ref Q target)
        {
            if (m_value is Q q) { target = q; return true; }
            if (m_value is IGH_Goo goo && goo.CastTo(out q)) { target = q; return true; }
            return false;
        }
    }
}
