/*
 * Copies Rhino object attributes into an ObjectAttributes subclass that Grasshopper can pass
 * around as goo, carrying a SelretoLayer and a material alongside the base indexes. CastFrom
 * accepts either kind of attributes, or referenced geometry whose Rhino object is looked up in the
 * active document. Every accepted source goes through CopyFromAttributes. CastTo hands back this
 * same instance, and Duplicate builds a new one through the copy constructor. Read and Write store
 * nothing.
 */
using System;
using Grasshopper.Kernel.Types;
using Rhino.DocObjects;
using Rhino.Geometry;
using GH_IO.Serialization;
using Rhino.Render;
using System.Collections.Specialized;
using Rhino;

namespace Selreto
{
    /// <summary>
    /// Object attributes that also act as Grasshopper goo. The Selreto layer and material are kept
    /// in fields next to the base LayerIndex and MaterialIndex.
    /// </summary>
    public class SelretoAttributes : ObjectAttributes, IEF_AttributeGoo
    {
        /// <summary>
        /// These fields are separate from the base LayerIndex and MaterialIndex. SetLayer is what
        /// keeps LayerIndex in step with Layer.
        /// </summary>
        public new SelretoLayer Layer;
        public new Rhino.DocObjects.Material Material;

        public void SetLayer(SelretoLayer efLayer)
        {
            // A null layer is ignored, leaving both Layer and LayerIndex as they were.
            if (efLayer == null) return;
            Layer = efLayer;
            LayerIndex = efLayer.Value.Index;
        }

        public SelretoAttributes()
        {

        }
        public SelretoAttributes(ObjectAttributes att)
        {
            CopyFromAttributes(att);
        }
        public override string ToString()
        {
            return string.Format("SelretoAttributes");
        }

        public new void CopyFromAttributes(ObjectAttributes att)
        {
            var doc = RhinoDoc.ActiveDoc;

            if (att is SelretoAttributes)
            {
                var eAtt = (SelretoAttributes)att;
                var layer = new SelretoLayer();
                // A Selreto source has its layer copied into a fresh SelretoLayer, so the two
                // objects do not share one layer instance.
                layer.CopyFromEfLayer(eAtt.Layer);
                Layer = layer;
            }
            else if (att != null)
            {
                // A plain source gets a layer built from the active document's layer table at the
                // source's LayerIndex.
                Layer = new SelretoLayer(RhinoDoc.ActiveDoc.Layers[att.LayerIndex]);
            }
            
            ColorSource = att.ColorSource;
            LayerIndex = att.LayerIndex;
            Material = FrontUTFunctions.getMaterial(att, doc);
            MaterialIndex = att.MaterialIndex;
            MaterialSource = att.MaterialSource;
            Name = att.Name;
            ObjectColor = att.ObjectColor;
            ObjectId = att.ObjectId;
            PlotColor = att.PlotColor;
            var customKeys = att.GetUserStrings();
            // User strings are copied key by key, and a key already present here is overwritten by
            // the source's value.
            foreach (string key in customKeys) { SetUserString(key, customKeys[key]); }

        }

        public bool CastFrom(object source)
        {
            if (source == null) return false;
            if (source is SelretoAttributes)
            {
                CopyFromAttributes((SelretoAttributes)source);
                return true;
            }
            else if (source is ObjectAttributes)
            {
                CopyFromAttributes((ObjectAttributes)source);
                return true;
            }
            else
            {
                try
                {
                    // A source that is not geometric goo makes geo null. The exception that
                    // follows is caught and the cast reports false.
                    var geo = source as IGH_GeometricGoo;

                    if (geo.IsReferencedGeometry)
                    {
                        var rhobj = RhinoDoc.ActiveDoc.Objects.Find(geo.ReferenceID);

                        // Referenced geometry whose object can no longer be found in the active
                        // document fails the cast.
                        if (rhobj == null) return false;
                        CopyFromAttributes(rhobj.Attributes);
                        return true;
                    }
                }
                catch { }
                return false;
            }
        }

        public bool CastTo<T>(out T target)
        {
            // Succeeds when T is ObjectAttributes or derives from it, and returns this instance
            // rather than a copy.
            if (typeof(ObjectAttributes).IsAssignableFrom(typeof(T)))
            {
                target = (T)(object)this;
                return true;
            }
            target = default(T);
            return false;
        }

        public IGH_Goo Duplicate()
        {
            // The copy constructor runs CopyFromAttributes, so the duplicate gets its own layer
            // copy.
            return new SelretoAttributes(this);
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
            get { return "SelretoAttributes"; }
        }

        /// <summary>
        /// Nothing is read or written, and success is reported either way.
        /// </summary>
        public bool Read(GH_IReader reader)
        {
            return true;
        }

        public bool Write(GH_IWriter writer)
        {
            return true;
        }

        public SelretoAttributes Attribute
        {
            get { return this; }
        }

        public IEF_AttributeGoo CreateFromAttributes(SelretoAttributes att)
        {
            return new SelretoAttributes(att);
        }
    }
}
