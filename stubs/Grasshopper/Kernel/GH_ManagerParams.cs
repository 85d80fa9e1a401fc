// Stand-in for Grasshopper's SDK (prompts in the Rhino viewport cancel): the parameter kinds that only the param managers (AddPointParameter...) create, and GH_StructurePath.
using System;
using System.Collections.Generic;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Types
{
    public class GH_StructurePath : GH_Goo<GH_Path>
    {
        public GH_StructurePath() { m_value = new GH_Path(0); }
        public GH_StructurePath(GH_Path path) : base(path) { }
        public override string TypeName => "Path";
        public override string TypeDescription => "A data tree path";
        public override IGH_Goo Duplicate() => new GH_StructurePath(m_value == null ? null : new GH_Path(m_value));
        public override string ToString() => m_value?.ToString() ?? "<null>";
        public override bool CastFrom(object source)
        {
            if (source is IGH_Goo g && !(source is GH_StructurePath)) source = g.ScriptVariable();
            if (source is GH_StructurePath sp) { m_value = sp.m_value; return true; }
            if (source is GH_Path p) { m_value = p; return true; }
            if (source is int i) { m_value = new GH_Path(i); return true; }
            if (source is double d && d >= 0 && d == Math.Floor(d)) { m_value = new GH_Path((int)d); return true; }
            if (source is string s && GH_Path.TryParse(s, out var parsed)) { m_value = parsed; return true; }
            return false;
        }
    }
}

namespace Grasshopper.Kernel.Parameters
{
    /// <summary>
    /// In this stub, Param_Point, Param_Curve and Param_Geometry derive from GH_PrimitiveParam. In
    /// Grasshopper they are GH_PersistentGeometryParam types, so they support geometry preview.
    /// </summary>
    public class Param_Point : GH_PrimitiveParam<GH_Point>
    {
        public Param_Point() : base("Point", "Pt", "Contains a collection of three-dimensional points") { }
        public override Guid ComponentGuid => new Guid("fbac3e32-f100-4292-8692-77240a42fd1a");
    }

    public class Param_Boolean : GH_PrimitiveParam<GH_Boolean>
    {
        public Param_Boolean() : base("Boolean", "Bool", "Contains a collection of boolean values") { }
        public override Guid ComponentGuid => new Guid("cb95db89-6165-43b6-9c41-5702bc5bf137");
    }

    public class Param_Plane : GH_PrimitiveParam<GH_Plane>
    {
        public Param_Plane() : base("Plane", "Pln", "Contains a collection of three-dimensional axis-systems") { }
        public override Guid ComponentGuid => new Guid("4f8984c4-7c7a-4d69-b0a2-183cbb330d20");
    }

    public class Param_Curve : GH_PrimitiveParam<GH_Curve>
    {
        public Param_Curve() : base("Curve", "Crv", "Contains a collection of generic curves") { }
        public override Guid ComponentGuid => new Guid("d5967b9f-e8ee-436b-a8ad-29fdcecf32d5");
    }

    public class Param_Integer : GH_PrimitiveParam<GH_Integer>
    {
        public Param_Integer() : base("Integer", "Int", "Contains a collection of integer numbers") { }
        public override Guid ComponentGuid => new Guid("2e3ab970-8545-46bb-836c-1c11e5610bce");
    }

    public class Param_StructurePath : GH_PrimitiveParam<GH_StructurePath>
    {
        public Param_StructurePath() : base("Path", "P", "Contains a collection of data-tree paths") { }
        public override Guid ComponentGuid => new Guid("56c9c942-791f-4eeb-a4f0-82b93f1c0909");
    }

    public class Param_Geometry : GH_PrimitiveParam<IGH_GeometricGoo>
    {
        public Param_Geometry() : base("Geometry", "Geo", "Contains a collection of generic geometry") { }
        public override Guid ComponentGuid => new Guid("ac2bc2cb-70fb-4dd5-9c78-7e1ea97fe278");
        protected override IGH_GeometricGoo PreferredCast(object data) => GH_Convert.ToGeometricGoo(data);
    }
}
