// Stand-in for Grasshopper's SDK: the built-in parameter kinds src/ uses. Prompts (picking in the Rhino viewport)
// cancel and previews draw nothing.
using System;
using System.Collections.Generic;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
    // Base of the plain persistent parameters (category Params, subcategory Primitive).
    public abstract class GH_PrimitiveParam<T> : GH_PersistentParam<T> where T : class, IGH_Goo
    {
        protected GH_PrimitiveParam(string name, string nickname, string description)
            : base(new GH_InstanceDescription(name, nickname, description, "Params", "Primitive")) { }
        /// <summary>
        /// Both prompts cancel at once in this stub, so no value can be set by picking, whereas
        /// Grasshopper asks the user for values in the Rhino viewport or command line.
        /// </summary>
        protected override GH_GetterResult Prompt_Singular(ref T value) { return GH_GetterResult.cancel; }
        protected override GH_GetterResult Prompt_Plural(ref List<T> values) { return GH_GetterResult.cancel; }
    }

    public class Param_GenericObject : GH_PrimitiveParam<IGH_Goo>, IGH_PreviewObject, IGH_BakeAwareObject
    {
        public Param_GenericObject() : base("Data", "D", "Contains a collection of generic data") { }
        public override Guid ComponentGuid { get { return new Guid("8ec86459-bf01-4409-baee-174d0d2b13d0"); } }
        public override string TypeName { get { return "Generic Data"; } }
        // Plain values become their own goo (text, numbers, geometry...), anything else an object wrapper.
        protected override IGH_Goo PreferredCast(object data) { return GH_Convert.ToGoo(data); }

        public bool Hidden { get; set; }
        public override bool IsPreviewCapable { get { return true; } }
        public BoundingBox ClippingBox { get { return Preview_ComputeClippingBox(); } }
        /// <summary>
        /// Draws nothing in this stub, unlike Grasshopper's generic parameter, which previews the
        /// geometry it holds in the viewport.
        /// </summary>
        public void DrawViewportWires(IGH_PreviewArgs args) { }
        public void DrawViewportMeshes(IGH_PreviewArgs args) { }

        // Bakes every item of the volatile data that knows how to bake itself.
        public bool IsBakeCapable
        {
            get { foreach (var g in m_data) if (g is IGH_BakeAwareData) return true; return false; }
        }
        public void BakeGeometry(RhinoDoc doc, List<Guid> obj_ids) { BakeGeometry(doc, null, obj_ids); }
        public void BakeGeometry(RhinoDoc doc, ObjectAttributes att, List<Guid> obj_ids)
        {
            foreach (var g in m_data)
            {
                var bake = g as IGH_BakeAwareData;
                if (bake == null) continue;
                if (bake.BakeGeometry(doc, att == null ? new ObjectAttributes() : att.Duplicate(), out Guid id) && obj_ids != null) obj_ids.Add(id);
            }
        }
    }

    public class Param_String : GH_PrimitiveParam<GH_String>
    {
        public Param_String() : base("String", "S", "Contains a collection of text fragments") { }
        public override Guid ComponentGuid { get { return new Guid("3ede854e-c753-40eb-84cb-b48008f14fd4"); } }
    }

    public class Param_Number : GH_PrimitiveParam<GH_Number>
    {
        public Param_Number() : base("Number", "N", "Contains a collection of floating point numbers") { }
        public override Guid ComponentGuid { get { return new Guid("3e8ca6be-fda8-4aaf-b5c0-3c54c8bb7312"); } }
    }

    public class Param_Colour : GH_PrimitiveParam<GH_Colour>
    {
        public Param_Colour() : base("Colour", "C", "Contains a collection of RGB colours") { }
        public override Guid ComponentGuid { get { return new Guid("203a91c3-287a-43b6-a9c5-ebb96240a650"); } }
    }

    public class Param_Guid : GH_PrimitiveParam<GH_Guid>
    {
        public Param_Guid() : base("Guid", "ID", "Contains a collection of Globally Unique Identifiers") { }
        public override Guid ComponentGuid { get { return new Guid("faf6e3bb-4c84-4cbf-bd88-6d6a0db5667a"); } }
    }

    // Stands in for a parameter whose real kind is missing; it only passes data on.
    public class GH_ProxyParameter : GH_Param<IGH_Goo>
    {
        public GH_ProxyParameter() : base(new GH_InstanceDescription("Proxy", "Proxy", "Placeholder for a missing parameter", "Params", "Util")) { }
        public override Guid ComponentGuid { get { return new Guid("3b1a5e6c-6a0e-4f3c-9e77-5e0b1d2c6f10"); } }
    }
}
