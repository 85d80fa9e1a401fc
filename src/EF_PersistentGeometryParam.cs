/*
 * Abstract persistent geometry parameter that adds baking and viewport preview on top of
 * GH_PersistentGeometryParam. Baking asks each stored value to bake itself through
 * IGH_BakeAwareData and collects the resulting object ids. Preview calls go to the base class
 * preview helpers. Subclasses supply the GUID and the singular and plural prompts.
 */
using System.Collections.Generic;

using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;


namespace Selreto
{
    public abstract class EF_PersistentGeometryParam<T> : GH_PersistentGeometryParam<T>, IGH_PreviewObject, IGH_BakeAwareObject where T : class, IGH_GeometricGoo
    {

        /// <summary>
        /// Static, so a single description is shared by every parameter with the same T.
        /// </summary>
        protected static GH_InstanceDescription m_description = new GH_InstanceDescription();

        protected bool m_hidden;

        public EF_PersistentGeometryParam(GH_InstanceDescription description) : base(description)
        {
            m_hidden = false;
        }

        public abstract override System.Guid ComponentGuid { get; }

        public virtual GH_InstanceDescription ParamDescription
        {
            // Builds a new empty description on every call; it does not return m_description.
            get { return new GH_InstanceDescription(); }
        }

        public void BakeGeometry(RhinoDoc doc, ObjectAttributes att, List<System.Guid> obj_ids)
        {

            // When no attributes are passed, the document's defaults are used for every baked
            // object.
            if (att == null)
                att = doc.CreateDefaultAttributes();

            foreach (T item in m_data)
            {
                IGH_BakeAwareData bake_item = item as IGH_BakeAwareData;
                System.Guid obj_id;

                // Values that are not bake-aware, or that report failure, add nothing, so obj_ids
                // can end up shorter than the data.
                if (bake_item != null && bake_item.BakeGeometry(doc, att, out obj_id))
                    obj_ids.Add(obj_id);
            }
        }

        public void BakeGeometry(RhinoDoc doc, List<System.Guid> obj_ids)
        {
            BakeGeometry(doc, null, obj_ids);
        }

        public bool IsBakeCapable
        {
            // Baking is offered whenever any value is present, even if none of the values can
            // actually bake.
            get { return !m_data.IsEmpty; }
        }

        protected abstract override GH_GetterResult Prompt_Plural(ref List<T> values);

        protected abstract override GH_GetterResult Prompt_Singular(ref T value);

        public BoundingBox ClippingBox
        {
            get { return Preview_ComputeClippingBox(); }
        }

        public void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            Preview_DrawMeshes(args);
        }

        public void DrawViewportWires(IGH_PreviewArgs args)
        {
            Preview_DrawWires(args);
        }

        public bool Hidden
        {
            get { return m_hidden; }
            set { m_hidden = value; }
        }

        public bool IsPreviewCapable
        {
            get { return true; }
        }
    }
}
