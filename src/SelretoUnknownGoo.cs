/*
 * Serves as the catch-all Selreto goo for Rhino geometry that has no dedicated wrapper. An
 * instance comes from a document id, from a geometry copy with its bounding box, or from another
 * instance. Preview is only the bounding box drawn as curves. Transform accumulates a matrix that
 * baking and the Geometry getter apply to the document object the goo was loaded from.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.FileIO;

namespace Selreto
{
    /// <summary>
    /// Catch all type of Grasshopper Goo for Rhino Geometry stuff.
    /// Assume this class gets use for any Rhino Geometry that doesnt not have its own dedicated Selreto type.
    /// </summary>
    public class SelretoUnknownGoo : EF_GeometricGoo<GeometryBase>
    {
        /// <summary>
        /// Set from the reference id at construction and on load. While it is non-empty, Geometry
        /// reads the object from the active document.
        /// </summary>
        private Guid importedId;
        protected BoundingBox box;
        /// <summary>
        /// Composed with each Transform call, so it holds the total transform since creation or
        /// copy.
        /// </summary>
        private Transform xform = Rhino.Geometry.Transform.Identity; // only allow referenced geometry to be transformed

        public SelretoUnknownGoo(Guid id)
        {
            m_ref_guid = id;
            importedId = id;
        }

        public SelretoUnknownGoo(GeometryBase geo)
        {
            m_value = geo.Duplicate();
            // MakeValid orders the box corners so a box built from the geometry is usable for
            // preview.
            box = geo.GetBoundingBox(false);
            box.MakeValid();
        }

        public SelretoUnknownGoo()
        {

        }
        public SelretoUnknownGoo(SelretoUnknownGoo other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other unknown");
            }
            ReferenceID = other.ReferenceID;
            importedId = other.importedId;
            xform = other.xform;
            box = other.box;
            // The value is duplicated while the box and transform are copied as values, so the
            // copy keeps the same placement.
            m_value = other.m_value == null ? null : other.m_value.Duplicate();
        }



        /// Pull object from current Rhino file.
        public override bool LoadGeometry(Rhino.RhinoDoc doc)
        {
            
            RhinoObject temp = doc.Objects.Find(this.ReferenceID);
            if (temp == null)
                return false;


            // Loading also records ReferenceID as the imported id, which is what the Geometry
            // getter later reads from.
            m_value = temp.Geometry;
            box = temp.Geometry.GetBoundingBox(false);
            importedId = ReferenceID;
            SetPreviewData();

            return true;
        }

        public override string ToString()
        {
            if (m_value != null)
            {
                if (IsReferencedGeometry)
                {
                    return "Referenced " + m_value.GetType().Name + ": Preview not Supported";
                }
                else
                {
                    return m_value.GetType().Name + ": Preview not Supported";
                }
            }
            {
                return "Invalid Geometry";
            }
        }




        

        /// Extra support for referenced or imported
        private bool isImported()
        {
            // True when the goo is not referenced but still carries an imported id.
            return !this.IsReferencedGeometry && importedId != Guid.Empty;
        }


        public override void SetPreviewData()
        {
            previewData = new List<IGH_PreviewData>();
            // Preview is rebuilt from the current box on each call, replacing any earlier list.
            List<Rhino.Geometry.Curve> cl = FrontUTFunctions.BoundingboxPreview(box);
            foreach (Curve c in cl)
            {
                previewData.Add(new GH_Curve(c));
            }
            
        }

        public override BoundingBox Boundingbox
        {
            get
            {
                return box;
            }
        }


        /// Upon baking the material, duplicate the data from the referenced file, or the current file
        public override bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid)
        {
            Guid id = Guid.Empty;
            
            // Referenced objects are duplicated without a transform, imported ones with the
            // accumulated transform, and plain geometry is added as is.
            if (this.IsReferencedGeometry)
            {
                id = FrontUTFunctions.DuplicateObjAttRhino(doc, m_ref_guid, att, Rhino.Geometry.Transform.Identity);
            }
            else if (isImported())
            {
                id = FrontUTFunctions.DuplicateObjAttRhino(doc, this.importedId, att, xform);
            }
            else if (m_value != null)
            {
                id = doc.Objects.Add(m_value, att);
            }
            else
            {
                // With no reference, no imported id and no value, baking throws.
                throw new Exception("Baking not supported for invalid geometry");
            }

            obj_guid = id;
            return true;
        }

        public override IGH_GeometricGoo DuplicateGeometry()
        {
            return new SelretoUnknownGoo(this);
        }

        public override IGH_GeometricGoo Transform(Rhino.Geometry.Transform xform)
        {
            // The new matrix goes on the left, so it applies after earlier ones: translating by T
            // and then rotating by R stores R·T.
            this.xform = xform * this.xform;

            // The box and the held value are changed in place, and this same instance is returned.
            box.Transform(xform);
            m_value.Transform(xform);
            

            return this;
        }



        public override  GeometryBase Geometry
        {
            get
            {
                // When an imported id is set, the document object's geometry is returned with the
                // accumulated transform applied instead of m_value.
                if(importedId != Guid.Empty)
                {
                    GeometryBase geo = RhinoDoc.ActiveDoc.Objects.Find(importedId).Geometry;
                    geo.Transform(xform);
                     return geo;
                }
                return m_value;
            }
        }
    }

}
