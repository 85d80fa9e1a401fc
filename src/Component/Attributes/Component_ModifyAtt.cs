/*
 * Writes layer, material, name, colour and user text from incoming Selreto attributes onto a
 * referenced object in the active Rhino document. Nothing runs unless ButtonActivate returns true
 * or the Modify input is true. The geometry must be referenced and must not come from a
 * worksession reference file; its live RhinoObject is found by ID, its attributes are edited in
 * place, and CommitChanges at the end pushes them to the document. Each attribute group is applied
 * only when the input carries a usable value, so absent parts keep the object's current setting.
 */
using Selreto.Properties;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Selreto.Component.Attributes
{
    public class Component_ModifyAtt : EF_ButtonComponent
    {

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.tertiary; }
        }

        /// <summary>
        /// Initializes a new instance of the Modify Attributes component.
        /// </summary>
        public Component_ModifyAtt()
            : base("Modify RhinoObject Attributes (R6)", "ModifyAtt (R6)",
                "Modify Rhino object attributes",
                 "Selreto (R6)", "03 Attributes")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            AddParameter<Param_ExtendedGeometry>(pManager, "Geometry", "G", "Geometry to modify", GH_ParamAccess.item);
            pManager.AddGenericParameter("Attributes", "A", "Object attributes to modify", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Modify", "M", "Activate. Modify Rhino object attributes", GH_ParamAccess.item, false);

            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }

        /// Registers all the output parameters for this component.
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Message", "S", "Status Message",GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {

            // When ButtonActivate returns false, the Modify input must be true; a missing or false
            // value ends the solve before anything is changed.
            if (!this.ButtonActivate())
            {
                bool mod = false;
                if (!DA.GetData("Modify", ref mod)) return;
                if (!mod) return;
            }

            Rhino.RhinoDoc doc = Rhino.RhinoDoc.ActiveDoc;


            // Input
            IGH_GeometricGoo geoGoo = null;
            if (!DA.GetData(0, ref geoGoo)) { return; }

            IGH_Goo goo = null;
            // Attributes are registered as optional, but without them the solve returns here and
            // nothing is modified.
            if (!DA.GetData(1, ref goo)) { return; }
            SelretoAttributes2 attIn = FrontUTFunctions.GetEfAtt2FromTrueGoo(goo);
            attIn = new SelretoAttributes2(attIn);


            List<string> dataOut = new List<string>();
            if (!geoGoo.IsReferencedGeometry)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The object needs to be referenced from the active Rhino document. Otherwise use Modeify Selreto Attributes");
                return;
            }

            System.Guid ID = geoGoo.ReferenceID;
            ObjRef myObjRef = FrontUTFunctions.get_objRef(ID);
            RhinoObject rhObject = myObjRef.Object();
            // Objects brought in through a worksession cannot be edited from this document, so
            // they are refused before any attribute is touched.
            if (rhObject.IsReference)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Object is in a worksessioned file and cannot be modified");
                return;
            }

            ObjectAttributes att = rhObject.Attributes;


            if (attIn.Layer != null)
            {
                int newLayerIndex = -1;
                SelretoLayer layer = new SelretoLayer(attIn.Layer);

                // A layer is applied only when its full path is a valid Rhino layer name; the
                // object is then moved to the index that addLayer returns.
                if (layer != null && Layer.IsValidName(layer.Value.FullPath) == true)
                {
                    newLayerIndex = FrontUTFunctions.addLayer(layer, doc, false);

                    att.LayerIndex = newLayerIndex;
                }
            }

            if (attIn.Material != null)
            {
                att.MaterialIndex = FrontUTFunctions.findMaterialIndex(attIn.Material, doc);
                // MaterialIndex is written even when the lookup gives a negative index; only a
                // found index above -1 switches the object to use its own material.
                if (att.MaterialIndex > -1)
                {
                    att.MaterialSource = ObjectMaterialSource.MaterialFromObject;
                }
            }


            var name = attIn.Attributes.Name;


            // Names are trimmed, so "  Wall 01 " becomes "Wall 01"; a null or empty name keeps the
            // object's current name.
            if (!String.IsNullOrEmpty(name))
            {
                name = name.Trim();
                att.Name = name;
            }

            // Colour is applied only when the input does not take its colour from the layer and
            // holds a non-empty colour; display and plot colour are then both set to it and
            // sourced from the object.
            if (attIn.Attributes.ColorSource != ObjectColorSource.ColorFromLayer)
            {
                Color col = attIn.Attributes.ObjectColor;
                if (col.IsEmpty == false)
                {
                    att.ColorSource = ObjectColorSource.ColorFromObject;
                    att.ObjectColor = col;

                    att.PlotColorSource = ObjectPlotColorSource.PlotColorFromObject;
                    att.PlotColor = col;
                }
            }

            NameValueCollection userKeys = null;

            FrontUTFunctions.dealWithGBSimplify(ID);
            userKeys = attIn.Attributes.GetUserStrings();
            if (userKeys.Count > 0)
            {
                // Each incoming key is written with its first value only; keys already on the
                // object but absent from the input are left as they are.
                for (int i = 0; i <= userKeys.Count - 1; i++)
                {
                    string key = userKeys.GetKey(i).ToString();
                    string value = userKeys.GetValues(key)[0];
                    att.SetUserString(key, value);
                }
            }

            DA.SetDataList(0, dataOut);

            // Edits made to att reach the document object only through this commit, which runs
            // after the output has been set.
            rhObject.CommitChanges();
        }


        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get { return Resources.ChangeAtt; }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{58c53dd4-667c-4f2a-9cd5-b4aeb85afc47}"); }
        }
    }
}
