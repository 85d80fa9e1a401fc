/*
 * Wraps a Rhino Layer as Grasshopper goo so layers can travel through component wires. An
 * isFullName flag makes ToString and CopyFromEfLayer use the full path instead of the short name,
 * and a material and a trimmed name are carried alongside. Layers come in from strings, by lookup
 * in the active document or as new unattached layers, or directly as Layer objects, and they cast
 * out only to Layer. CopyFromEfLayer rebuilds a separate Layer from another wrapper and then
 * normalizes its separators with trimSubStrings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Rhino;
using Rhino.DocObjects;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;


namespace Selreto
{
    /// <summary>
    /// Goo wrapper for Rhino.DocObjects.Layer.
    /// </summary>
    public class SelretoLayer : GH_Goo<Layer>
    {

        /// <summary>
        /// Material is carried alongside the layer and is not written into Value.
        /// </summary>
        private Rhino.DocObjects.Material _material;

        #region properties
        public bool isFullName { get; set; }
        public string FullName
        {
            get { return Value.FullPath; }
        }
        public string TrimmedName
        { get; set; }
        /// <summary>
        /// Name reads and writes Value directly, so Value must be non-null.
        /// </summary>
        public string Name
        {
            get { return Value.Name; }
            set
            {
                Value.Name = value;
            }
        }

        public Rhino.DocObjects.Material Material
        {
            get { return _material; }
            set{
                _material = value;
            }
        }

        public SelretoLayer()
        { }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="other"></param>
        public SelretoLayer(SelretoLayer other) : base(other.Value)
        {

            

            // The base constructor receives other.Value rather than a new Layer. After that,
            // isFullName and Material are copied, but TrimmedName is not.
            this.isFullName = other.isFullName;
            this.Material = other.Material;



        }

        public SelretoLayer(Layer layer) : base(layer)
        { }
        public SelretoLayer(string name)
        {
            Layer temp = new Layer();
            temp.Name = name;
            this.Value = temp;
            // isFullName is set only when the new layer's FullPath contains the :: separator;
            // otherwise it stays false.
            if (Value.FullPath.Contains("::"))
            {
                this.isFullName = true;

            }

        }

        public override bool IsValid
        {
            get
            {
                if (Value != null) { return true; }
                else { return false; }
            }
        }

        public override string TypeName
        {
            get { return "Layer"; }
        }

        public override string TypeDescription
        {
            get { return "Object Layer"; }
        }

        public override IGH_Goo Duplicate()
        {
            SelretoLayer newSelretoLayer = new SelretoLayer(this);
            return newSelretoLayer;
        }

        public void CopyFromEfLayer(SelretoLayer efLayer)
        {
            if(efLayer == null)
            { return; }

            // A fresh Layer replaces Value, so later edits do not reach the layer of efLayer.
            // Fields are copied one by one, and any Layer property not listed keeps its default.
            this.Value = new Rhino.DocObjects.Layer();
            

            #region stardard properties

            Value.Color = efLayer.Value.Color;
            Value.Index = efLayer.Value.Index;

            Value.LinetypeIndex = efLayer.Value.LinetypeIndex;

            // With isFullName set, the full path such as "Walls:: Inner" becomes the name, and
            // trimSubStrings normalizes it at the end.
            if (efLayer.isFullName)
            {
                Name = efLayer.FullName;
            }
            else
            {
                Name = efLayer.Name;
            }

            Value.ParentLayerId = efLayer.Value.ParentLayerId;

            Value.PlotColor = efLayer.Value.PlotColor;

            Value.PlotWeight = efLayer.Value.PlotWeight;

            Value.RenderMaterialIndex = efLayer.Value.RenderMaterialIndex;


            #endregion
            #region Selreto Extended properties




            this.isFullName = efLayer.isFullName;
            this.TrimmedName = efLayer.TrimmedName;

            this.Material = efLayer.Material;
            this.trimSubStrings();



            #endregion



        }
        static Rhino.DocObjects.Material CreateMaterial(string name)
        {
            Rhino.DocObjects.Material thisMaterial = new Rhino.DocObjects.Material();
            string[] parts = name.Split('[', ']', ',', '=');
            int a = int.Parse(parts[2]);
            int r = int.Parse(parts[4]);
            int g = int.Parse(parts[6]);
            int b = int.Parse(parts[8]);

            thisMaterial.DiffuseColor = Color.FromArgb(a, r, g, b);
            thisMaterial.Name = name;

            return thisMaterial;
        } 

        public override string ToString()
        {
            if (isFullName)
            {
                return Value.FullPath;
            }
            return Value.Name;

        }

        public override object ScriptVariable() { return Value; }

        public bool validate()
        {
            return true;
        }
        #endregion
        #region cast methods
        public override bool CastFrom(Object source)
        {
            if (source == null) { return false; }

            if (source is string)
            {
                // A name found in the active document yields that document's Layer. An unknown
                // name yields a new Layer carrying just that name, which is not added to the
                // document. The cast succeeds in both cases.
                Rhino.DocObjects.Layer found = Rhino.RhinoDoc.ActiveDoc.Layers.FindName(source as string);
                int ind = found != null ? found.Index : -1;
                if (ind >= 0)
                { Value = Rhino.RhinoDoc.ActiveDoc.Layers[ind]; }
                else
                {
                    Rhino.DocObjects.Layer layer = new Rhino.DocObjects.Layer();
                    layer.Name = source as string;
                    this.Value = layer;

                }
                return true;
            }
            else if (source is Layer)
            {
                this.Value = source as Layer;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Layer is the only supported cast target. Every other type returns false and leaves
        /// target untouched.
        /// </summary>
        public override bool CastTo<T>(ref T target)
        {
            if (typeof(T) == typeof(Layer))
            {
                object ptr = Value;
                target = (T)ptr;
                return true;
            }

            return false;
        }
        #endregion


        /// <summary>
        /// Drops the leading file segment from names that hold both ".3dm" and "::", so
        /// "ref.3dm::Walls::Inner" returns "Walls::Inner". Name itself is not changed.
        /// </summary>
        public string removeReferenceFileName()
        {
            string tempName = this.Name;
            if ((this.Name.Contains(".3dm") && this.Name.Contains("::")))//full Name is in the form of filename::Layer::Sublayer
            {
                char[] charTest = { ':', ':' };

                List<String> tempSS = new List<string>(this.Name.Split(charTest, StringSplitOptions.RemoveEmptyEntries));

                tempSS.RemoveAt(0);//get rid of filename
                tempName = String.Join("::", tempSS);

            }
            return tempName;
        }
        /// <summary>
        /// Triming spaces around "::" in name, for example, "Layer 1:: Sublayer" will change the name to "Layer 1::Sublayer"
        /// </summary>
        /// <returns></returns>
        public string trimSubStrings()
        {
            string tempName = this.Name;
            if (this.Name.Contains("::"))
            {
                // Splitting on single colons with empty entries removed breaks the name at each
                // "::". A lone colon inside a segment also splits and is rejoined as "::".
                char[] charTest = { ':', ':' };

                List<String> tempSS = new List<string>(this.Name.Split(charTest, StringSplitOptions.RemoveEmptyEntries));
                List<string> tempSS2 = new List<string>();
                foreach (string sub in tempSS)
                {
                    tempSS2.Add(sub.Trim());

                }
                tempName = String.Join("::", tempSS2);

            }
            // Unlike removeReferenceFileName, this method also writes the result back to Name.
            Name = tempName;
            return tempName;
        }

    }


}
