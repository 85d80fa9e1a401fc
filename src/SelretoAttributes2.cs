/*
 * Wraps a Rhino ObjectAttributes instance, rather than inheriting from it, together with a
 * SelretoLayer and a material, as Grasshopper goo. CastFrom picks the copy depth by source:
 * Selreto attribute types are duplicated, while plain attributes and the attributes of referenced
 * geometry are wrapped by reference through ShallowCopyFromAttributes. CastTo can rebuild a
 * SelretoAttributes from the wrapped attributes, or hand the wrapped instance itself to callers
 * asking for ObjectAttributes. Duplicate goes through the copy constructor, so a copy gets its own
 * attributes and layer but shares the material.
 */
using System;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using GH_IO.Serialization;


namespace Selreto
{
    public class SelretoAttributes2: IGH_Goo
    {
        /// <summary>
        /// Can stay null when this object is copied from a SelretoAttributes2 that has no layer.
        /// </summary>
        public SelretoLayer Layer { get; set; }
        public ObjectAttributes Attributes { get; set; }
        public Rhino.DocObjects.Material Material { get; set; }

        public void SetLayer(SelretoLayer efLayer)
        {
            if (efLayer == null) return;
            Layer = efLayer;
            // Requires Attributes to be set; the default constructor ensures this by creating
            // empty attributes.
            Attributes.LayerIndex = efLayer.Value.Index;
        }

        public SelretoAttributes2()
        {
            Attributes = new ObjectAttributes();
        }

        public SelretoAttributes2(ObjectAttributes att)
        {
            CopyFromAttributes(att);
        }
        public SelretoAttributes2(SelretoAttributes att)
        {
            CopyFromAttributes(att);
        }
        public SelretoAttributes2(SelretoAttributes2 att)
        {
            CopyFromAttributes(att);
        }
        public override string ToString()
        {
            return "Selreto Attributes";
        }
        //creates a lightweight copy for data from the Rhino attribute
        public void ShallowCopyFromAttributes(ObjectAttributes att)
        {
            var doc = RhinoDoc.ActiveDoc;
            // The layer is looked up by the attributes' LayerIndex in the active document.
            Layer = new SelretoLayer(RhinoDoc.ActiveDoc.Layers[att.LayerIndex]);
            Material = FrontUTFunctions.getMaterial(att, doc);
            // No copy is made, so changes made through Attributes reach the caller's instance, and
            // the caller's changes show here too.
            Attributes = att;
        }

        public void ShallowCopyFromAttributes(SelretoAttributes att)
        {
            Layer = att.Layer;
            Material = att.Material;

            // The SelretoAttributes object itself becomes Attributes, and its Layer and Material
            // are shared rather than copied.
            Attributes = att;
        }

        public void CopyFromAttributes(ObjectAttributes att)
        {
            // A null input leaves every property as it was.
            if (att == null) return;
            var doc = RhinoDoc.ActiveDoc;
            Layer = new SelretoLayer(RhinoDoc.ActiveDoc.Layers[att.LayerIndex]);
            Material = FrontUTFunctions.getMaterial(att, doc);
            // Duplicate gives an independent attributes object, unlike the shallow variant.
            Attributes = att.Duplicate();
        }

        public void CopyFromAttributes(SelretoAttributes att)
        {
            var layer = new SelretoLayer();
            layer.CopyFromEfLayer(att.Layer);
            Layer = layer;
            // The material object is shared with the source, not duplicated.
            Material = att.Material;
            Attributes = ((ObjectAttributes)att).Duplicate();
        }

        public void CopyFromAttributes(SelretoAttributes2 att)
        {
            if (att == null) return;
            // A null layer or material in the source keeps this object's current value instead of
            // clearing it.
            if (att.Layer != null) Layer = new SelretoLayer(att.Layer);
            if (att.Material != null) Material = att.Material;
            Attributes = att.Attributes.Duplicate();
        }

        public bool CastFrom(object source)
        {
            if (source == null) return false;
            if (source is SelretoAttributes)
            {
                CopyFromAttributes(source as SelretoAttributes);
                return true;

            }
            else if (source is SelretoAttributes2)
            {

                CopyFromAttributes(source as SelretoAttributes2);
                return true;

            }
            else if (source is ObjectAttributes)
            {
                // Plain attributes are wrapped without duplication.
                ShallowCopyFromAttributes((ObjectAttributes)source);
                return true;
            }
            else
            {
                try
                {
                    // A source that is not geometric goo makes geo null. The resulting exception
                    // is caught and false is returned.
                    var geo = source as IGH_GeometricGoo;
                    
                    if (geo.IsReferencedGeometry)
                    {
                        var rhobj = RhinoDoc.ActiveDoc.Objects.Find(geo.ReferenceID);
                            if (rhobj == null) return false;
                            // The referenced object's attributes are wrapped without duplication.
                            ShallowCopyFromAttributes(rhobj.Attributes);
                            return true;
                    }
                }
                catch { }
                return false;
            }
        }

        public bool CastTo<T>(out T target)
        {
            // A SelretoAttributes is built from the wrapped attributes, with the layer and material
            // that travel beside them when they are set.
            if (typeof(T) == typeof(SelretoAttributes))
            {
                SelretoAttributes att = new SelretoAttributes(Attributes);
                if (Layer != null) att.Layer = Layer;
                if (Material != null) att.Material = Material;
                target = (T)(object)att;
                return true;
            }
            // When T is ObjectAttributes or object, the wrapped instance itself is returned, not a
            // copy. The "Attributes is T" test also lets through a T that the wrapped instance
            // already is.
            if (typeof(T).IsAssignableFrom(typeof(ObjectAttributes)) || Attributes is T)
            {
                target = (T)(object)Attributes;
                return true;
            }
            target = default(T);
            return false;
        }

        public IGH_Goo Duplicate()
        {
            // The copy constructor duplicates Attributes and the layer, so edits to the copy's
            // attributes do not reach this object.
            return new SelretoAttributes2(this);
        }

        public IGH_GooProxy EmitProxy()
        {
            return null;
        }

        public string IsValidWhyNot
        {
            get
            {
                if (IsValid) return string.Empty;
                return string.Format("This {0} is not valid, but I don't know why.", TypeName);
            }
        }

        public bool IsValid
        {
            get
            {
                if (this != null) return true;
                else return false;
            }
        }

        public object ScriptVariable()
        {
            return this;
        }

        public string TypeDescription
        {
            get { return "object attributes"; }
        }

        public string TypeName
        {
            // Same type name as SelretoAttributes, so both show alike in the interface.
            get { return "SelretoAttributes"; }
        }

        public bool Read(GH_IReader reader)
        {
            return true;
        }

        /// <summary>
        /// Nothing is written, and success is reported, so serialization proceeds without any
        /// attribute data.
        /// </summary>
        public bool Write(GH_IWriter writer)
        {
            return true;
        }

        /// <summary>
        /// Both factory methods return a new wrapper built by the matching copy constructor, so the
        /// result holds duplicated attributes.
        /// </summary>
        public SelretoAttributes2 CreateFromAttributes(SelretoAttributes att)
        {
            return new SelretoAttributes2(att);
        }

        public SelretoAttributes2 CreateFromAttributes(SelretoAttributes2 att)
        {
            return new SelretoAttributes2(att);
        }
    }
}
