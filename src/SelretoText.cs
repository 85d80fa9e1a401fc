/*
 * Wraps a Rhino text entity as Selreto goo that can be previewed, loaded from a referenced
 * document object, and baked back. It is built either directly from a TextEntity or from a
 * reference id, in which case LoadGeometry fills the entity later. Preview draws the annotation
 * straight through the display pipeline, so SetPreviewData does nothing.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;
using System.Drawing;

namespace Selreto
{
    public class SelretoText : EF_GeometricGoo<TextEntity>
    {
        public SelretoText(TextEntity text)
        {
            m_value = text;
            SetPreviewData();
        }

        public SelretoText(TextEntity text, List<IGH_PreviewData> data)
        {
            m_value = text;
            previewData = data;
        }

        /// <summary>
        /// Only the id is stored, and m_value stays null until LoadGeometry succeeds.
        /// </summary>
        public SelretoText(Guid id)
        {
            m_ref_guid = id;

        }

        public SelretoText()
        {

        }

        /// <summary>
        /// The copy duplicates the entity, so changes to it don't reach the original's text. The
        /// reference id is carried over.
        /// </summary>
        public SelretoText(SelretoText other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other linear dimension");
            }

            this.ReferenceID = other.ReferenceID;
            if (other.m_value != null)
            {
                m_value = other.m_value.Duplicate() as TextEntity;
            }
        }


        public override void SetPreviewData()
        {

        }

        /// <summary>
        /// Wire and mesh preview both use this method. The mesh pass takes its colour from the
        /// material's diffuse colour.
        /// </summary>
        private void DrawPreview(Rhino.Display.DisplayPipeline pipeline, Color c)
        {
            pipeline.DrawAnnotation(m_value, c);
        }

        public override void DrawViewportWires(GH_PreviewWireArgs args)
        {
            DrawPreview(args.Pipeline, args.Color);
        }

        public override void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
            DrawPreview(args.Pipeline, args.Material.Diffuse);
        }

        public override string ToString()
        {
            // The referenced label comes before the text content whenever the goo is referenced.
            if (IsReferencedGeometry)
            {
                return "Referenced Text";
            }
            else
            {
                if (m_value != null)
                {
                    return "Text: " + m_value.PlainText;
                }
                else
                {
                    return "Invalid Text";
                }
            }
        }

        public override bool LoadGeometry(RhinoDoc doc)
        {
            RhinoObject refObj = doc.Objects.Find(this.ReferenceID);

            if (refObj == null)
            {
                return false;

            }
            else { 
                // An id that resolves to a non-text object, such as a curve, loads nothing and
                // returns false.
                if (refObj as TextObject == null)
                {
                    return false;
                }else{
                    // A duplicate is stored, so later changes to this goo leave the document
                    // object as it is.
                    m_value = (refObj as TextObject).Geometry.Duplicate() as TextEntity;
                    SetPreviewData();
                    return true;
                }
            }
            
        }

        public override bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid)
        {
            Guid id = Guid.Empty;
            // The text is added with the given attributes, and the document's new id is handed
            // back through obj_guid.
            id = doc.Objects.AddText(m_value, att);

            obj_guid = id;
            
            return true;
        }

        public override IGH_GeometricGoo DuplicateGeometry()
        {
            return new SelretoText(this);
        }
    }

}
