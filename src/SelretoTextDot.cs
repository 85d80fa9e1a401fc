/*
 * Wraps a Rhino text dot as Grasshopper geometry, held directly or loaded from the document by id.
 * SetPreviewData does nothing. Both wire and mesh passes go through DrawPreview, which picks a
 * readable text color from the dot color. Baking adds the held dot as a new document object.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Drawing;

namespace Selreto
{
    public class SelretoTextDot : EF_GeometricGoo<TextDot>
    {
        

        public SelretoTextDot(TextDot dot)
        { 
            m_value = dot;

            SetPreviewData();
        }

        /// <summary>
        /// Holds only the reference; m_value stays null until LoadGeometry succeeds.
        /// </summary>
        public SelretoTextDot(Guid id)
        {
            m_ref_guid = id;
        }

        public SelretoTextDot()
        { }

        /// <summary>
        /// Duplicates the dot and copies the reference.
        /// </summary>
        public SelretoTextDot(SelretoTextDot other)
        {

            if (other == null)
            {
                throw new ArgumentNullException("other linear dimension");
            }

            this.ReferenceID = other.ReferenceID;
            if (other.m_value != null)
            {
                this.m_value = other.m_value.Duplicate() as TextDot;
            }
        }

        

        public override void SetPreviewData()
        {

        }


        public override string ToString()
        {
            if (this.IsReferencedGeometry)
                return "Referenced Text Dot";

            if (m_value != null)
                return "Text Dot: " + this.m_value.Text ;

            return "Invalid Text Dot";
        }

        #region IO
        /// <summary>
        /// Returns false when the id is not found or names a non-text-dot object; on success it
        /// keeps a duplicate.
        /// </summary>
        public override bool LoadGeometry(RhinoDoc doc)
        {
            RhinoObject myObj = doc.Objects.Find(this.ReferenceID);

            if (myObj == null)
            {
                return false;
            }

            TextDotObject td = myObj as TextDotObject;

            if(td == null)
            {
                return false;
            }

            this.m_value = td.Geometry.Duplicate() as TextDot;

            return true;
        }


        /// <summary>
        /// Adds m_value whether or not the wrapper is referenced, and returns true in every case.
        /// </summary>
        public override bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid)
        {
            Guid id = Guid.Empty;
            id = doc.Objects.AddTextDot(m_value, att);

            obj_guid = id;

            
            return true;
        }
        #endregion

        private void DrawPreview(DisplayPipeline pipeline, Color c)
        {
            Color textColor = System.Drawing.Color.Black;

            // GetBrightness returns HSL lightness from 0 to 1. Light gray (200,200,200) gives
            // about 0.78 and black text. Pure yellow gives exactly 0.5, which is not above the
            // threshold, so its text is white.
            if(c.GetBrightness() > 0.5)
            {
                textColor = Color.Black;
            }
            else
            {
                textColor = Color.White;
            }

            // The dot is filled with the viewport color and always has a black border.
            pipeline.DrawDot(m_value, c, textColor, Color.Black);
           
        }

        public override void DrawViewportWires(GH_PreviewWireArgs args)
        {
            DrawPreview(args.Pipeline, args.Color);
        }

        public override void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
            DrawPreview(args.Pipeline, args.Material.Diffuse);
        }

        public override IGH_GeometricGoo DuplicateGeometry()
        {
            return new SelretoTextDot(this);
        }
    }
}
