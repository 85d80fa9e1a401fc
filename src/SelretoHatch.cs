/*
 * Wraps a Rhino Hatch as Grasshopper geometry, either held directly or named by a document object
 * id and filled in by LoadGeometry. SetPreviewData does nothing, so the hatch's preview comes from
 * DrawPreview. DrawPreview draws the hatch fill and boundary in the viewport color for both wire
 * and mesh passes. Baking adds the held hatch as a new document object.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Selreto
{
    public class SelretoHatch : EF_GeometricGoo<Hatch>
    {
        public SelretoHatch(Hatch hatch)
        {
            m_value = hatch;
            SetPreviewData();
        }

        /// <summary>
        /// Takes the caller's preview list as given, without calling SetPreviewData.
        /// </summary>
        public SelretoHatch(Hatch hatch, List<IGH_PreviewData> data)
        {
            m_value = hatch;
            previewData = data;
        }

        /// <summary>
        /// Holds only the reference; m_value stays null until LoadGeometry succeeds.
        /// </summary>
        public SelretoHatch(Guid id)
        {
            m_ref_guid = id;
        }

        public SelretoHatch()
        { }

        /// <summary>
        /// Duplicates the hatch and copies the reference; preview data is not carried over.
        /// </summary>
        public SelretoHatch(SelretoHatch other)
        {

            if (other == null)
            {
                throw new ArgumentNullException("other linear dimension");
            }

            this.ReferenceID = other.ReferenceID;
            if (other.m_value != null)
            {
                this.m_value = other.m_value.Duplicate() as Hatch;
            }
        }

        /// <summary>
        /// Accepts another SelretoHatch (its geometry is duplicated), a Hatch, or a wrapped
        /// HatchObject. Any other input leaves the wrapper with no geometry and no reference.
        /// </summary>
        public SelretoHatch(IGH_Goo goo)
        {
            if (goo is SelretoHatch)
            {
                SelretoHatch gg = (SelretoHatch)goo;
                ReferenceID = gg.ReferenceID;
                if (gg.m_value != null)
                {
                    m_value = gg.m_value.Duplicate() as Hatch;
                }
            }
            else if (goo is Hatch)
            {
                Hatch h = (Hatch)goo;
                m_value = h;
                SetPreviewData();
            }
            else if (goo is GH_ObjectWrapper)
            {
      
                HatchObject myHatch = null;
                // CastTo reports success through its return value, and the null check guards a
                // wrapped value that is absent.
                if (goo.CastTo<HatchObject>(out myHatch) && myHatch != null)
                {
                    Hatch hatch = myHatch.HatchGeometry;
                    m_value = hatch;
                    SetPreviewData();
                }
            }


        }

        /// <summary>
        /// Returns false when the id is not found or names a non-hatch object; on success it keeps
        /// a duplicate of the document geometry.
        /// </summary>
        public override bool LoadGeometry(RhinoDoc doc)
        {
            RhinoObject rhinoObject = doc.Objects.Find(this.ReferenceID);

            if (rhinoObject == null)
            {
                return false;
            }

            HatchObject myHatch = rhinoObject as HatchObject;

            if (myHatch == null)
            {
                return false;
            }

            this.m_value = myHatch.Geometry.Duplicate() as Hatch;

            return true;
        }

        public override void SetPreviewData()
        {
        }

        public override string ToString()
        {
            // Reference status is checked before the held geometry, so a referenced wrapper
            // reports as referenced even if loaded.
            if (this.IsReferencedGeometry)
                return "Referenced Hatch";

            if (m_value != null)
                return "Hatch";


            return "Invalid Hatch";
        }

        #region IO



        /// <summary>
        /// Adds m_value as a new hatch whether or not the wrapper is referenced, and returns true
        /// in every case.
        /// </summary>
        public override bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid)
        {
            Guid id;
            id = doc.Objects.AddHatch(m_value, att);

            obj_guid = id;
            return true;
        }

        #endregion

        public override IGH_GeometricGoo DuplicateGeometry()
        {
            return new SelretoHatch(this);
        }

        public override void DrawViewportWires(GH_PreviewWireArgs args)
        {
            DrawPreview(args.Pipeline, args.Color);
        }

        public override void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
            DrawPreview(args.Pipeline, args.Material.Diffuse);
        }

        private void DrawPreview(DisplayPipeline pipeline, Color c)
        {
            // Fill and boundary get the same color, taken from the wire color or the material's
            // diffuse color.
            pipeline.DrawHatch(m_value,  c, c);

        }

    }
}
