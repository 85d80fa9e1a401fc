/*
 * Grasshopper component that outputs references to Rhino objects whose displayed colour equals an
 * input colour. SolveInstance collects the objects passed by the base FilterSettings in the active
 * document. It keeps those for which the private IsRelevantObject overload finds the same ARGB
 * value. The ObjectAttributes override applies the same test against every colour in the input's
 * volatile data.
 */
using System;
using System.Drawing;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

using Rhino;
using Rhino.DocObjects;

namespace Selreto.Component.Reference
{
    public class Component_RefColor : EF_RefButtonComponent
    {
        /// <summary>
        /// Reset at the start of every solve, so no colour carries over from a previous input.
        /// </summary>
        Color myColor = Color.Empty;

        public Component_RefColor()
            : base("Reference by Color (R6)", "RefCol (R6)", "Reference Rhino Objects by Color. Also from worksessions","Selreto (R6)", "01 Reference")
        {

        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddColourParameter("Color", "C", "Object color to reference", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            AddParameter<Param_ExtendedGeometry>(pManager, "Geometry", "G", "Referenced object", GH_ParamAccess.list);
        }
        
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            RhinoDoc myDoc = RhinoDoc.ActiveDoc;
            myColor = Color.Empty;
            if (DA.GetData(0, ref myColor)) { }
            else { return; }

            List<IGH_GeometricGoo> ids = new List<IGH_GeometricGoo>();
            
            RhinoObject[] objectsInDocument = myDoc.Objects.FindByFilter(FilterSettings);
            // A null result is treated like an empty document and gives an empty list.
            if (objectsInDocument != null)
            {
                foreach (RhinoObject myObj in objectsInDocument)
                {
                    if (IsRelevantObject(myObj, myColor))
                    {
                        ids.Add(EF_GH_Convert.IDToGoo(myObj.Id));
                    }
                }
            }

            DA.SetDataList(0, ids);

        }
        /// <summary>
        /// Resolves the effective colour: the layer colour when the object takes its colour from
        /// its layer, otherwise the object's own colour for any other colour source. Comparing ARGB
        /// integers includes alpha, so opaque red 0xFFFF0000 does not match half-transparent red
        /// 0x80FF0000.
        /// </summary>
        bool IsRelevantObject(RhinoObject obj, Color testColor)
        {
            int objColor;
            // Layers are read from the object's own document, not from the active one.
            RhinoDoc rdoc = obj.Document;
            if (obj.Attributes.ColorSource == ObjectColorSource.ColorFromLayer)
            {
                objColor = rdoc.Layers[obj.Attributes.LayerIndex].Color.ToArgb();
            }
            else
            {
                objColor = obj.Attributes.ObjectColor.ToArgb(); ;
            }
            int testInt = testColor.ToArgb();
            if (objColor.Equals(testInt)) return true;
            return false;
        }

        protected override bool IsRelevantObject(ObjectAttributes att) 
        {
            // Returns true as soon as any input colour matches, across all branches. Here the
            // layer colour is read from the active document's layer table.
            foreach(IGH_Goo colorGoo in Params.Input[0].VolatileData.AllData(true))
            {
                int objColorArgb = 0;
                Color inputColor;
                colorGoo.CastTo(out inputColor);

                if (att.ColorSource == ObjectColorSource.ColorFromLayer)
                {
                    objColorArgb = RhinoDoc.ActiveDoc.Layers[att.LayerIndex].Color.ToArgb();
                }
                else
                {
                    objColorArgb = att.ObjectColor.ToArgb();
                }
                if (objColorArgb.Equals(inputColor.ToArgb())) return true;
            }
            return false; 
        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.RefColor;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{2513C009-D561-49A6-A468-72B15C64FC13}"); }
        }
    }
}
