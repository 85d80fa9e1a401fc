/*
 * Passes through the input geometry list, keeping only items whose layer matches a VB Like pattern
 * after visibility and reference checks driven by FilterSettings. SolveInstance trims the pattern
 * and stores it in the layerName field. IsRelevantObject then reads that field for each item and
 * tries it against the layer's last path segment, its full path and its name, in that order.
 * Wiring a source into the Layer input triggers AnyParamChanged, which rebuilds a value list of
 * layers for that input. The handler stays attached from construction until the component is
 * removed from its document.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Drawing;
using System.Linq;

using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.Documentation;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Special;


using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Selreto.Properties;

namespace Selreto.Component.Attributes
{
    public class Component_FilterLayer : EF_RefComponent
    {
        /// <summary>
        /// Match pattern shared between the two methods: SolveInstance overwrites it on each solve
        /// and IsRelevantObject reads it. It holds "*" until the first solve.
        /// </summary>
        string layerName;

        public Component_FilterLayer()
            : base("Filter By Layer (R6)", "FilterLay (R6)", "Filter Objects by their Layer", "Selreto (R6)", "02 Filter")
        {
            //add parameter source changed event
            this.layerName = "*";
            // Removing before adding keeps the handler from being attached twice to the same
            // parameter server.
            Params.ParameterSourcesChanged -= AnyParamChanged;
            Params.ParameterSourcesChanged += AnyParamChanged;
        }


        private void AnyParamChanged(object sender, GH_ParamServerEventArgs e)
        {

            // Only a change of wire sources on input 1, the Layer input, refreshes the layer list;
            // output-side changes and other event types are ignored.
            if (e.ParameterSide != GH_ParameterSide.Input)
                return;
            if (e.OriginalArguments.Type != GH_ObjectEventType.Sources)
                return;
            if (e.ParameterIndex == 1)
                CallLayerList(1);
        }




        public override void RemovedFromDocument(GH_Document document)
        {
            Params.ParameterSourcesChanged -= AnyParamChanged;
            base.RemovedFromDocument(document);

        }

        public override GH_Exposure Exposure
        {
            get
            {
                return (GH_Exposure.primary);
            }
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {

            AddParameter<Param_ExtendedGeometry>(pManager, "Geometry", "G", "Geometry to evaluate", GH_ParamAccess.list);
            pManager.AddTextParameter("Layer", "[]L", "Layer to match with referenced objects. Connect ValueList for active layers.", GH_ParamAccess.item, "*");
            return;

        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {

            AddParameter<Param_ExtendedGeometry>(pManager, "Geometry", "G", "Geometry of passed object", GH_ParamAccess.list);

            return;

        }

        protected void CallLayerList(int listInput)
        {
            List<GH_ValueListItem> items = GetLayerList();
            UpdateValList(listInput, items);

        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {

            List<IGH_GeometricGoo> inGeo = new List<IGH_GeometricGoo>();

            if (!DA.GetDataList(0, inGeo))
                return;
            if (inGeo.Count == 0)
                return;


            // GetData writes straight into the field, so the pattern read here is the one
            // IsRelevantObject compares against below.
            if (!DA.GetData(1, ref layerName))
                return;
            if (String.IsNullOrEmpty(layerName))
                return;

            // Surrounding spaces would otherwise become part of the Like pattern, so " Walls"
            // would fail to match a layer named "Walls".
            layerName = layerName.Trim();

            List<IGH_GeometricGoo> filteredGeo = new List<IGH_GeometricGoo>(inGeo.Count);

            RhinoDoc myDoc = Rhino.RhinoDoc.ActiveDoc;

            // With no active Rhino document the solve ends with no output, because layer lookups
            // need the document's layer table.
            if (myDoc == null)
                return;


            foreach (IGH_GeometricGoo geo in inGeo)
            {
                if (geo == null)
                    continue;

                // Rejected items are dropped rather than replaced with nulls, so the output can be
                // shorter than the input while keeping input order.
                if (IsRelevantObject(geo))
                    filteredGeo.Add(geo);
            }

            DA.SetDataList(0, filteredGeo);

            return;
        }


        private Boolean IsRelevantObject(IGH_GeometricGoo goo)
        {
            RhinoDoc myDoc = Rhino.RhinoDoc.ActiveDoc;

            SelretoAttributes2 EleAtt = FrontUTFunctions.GetEleAttFromGoo(goo);



            ObjectAttributes att = EleAtt.Attributes;
            Rhino.DocObjects.Layer layer = null;

            // The layer comes from the attribute wrapper when it carries one; otherwise it is
            // looked up in the active document by the object's layer index.
            if (EleAtt.Layer != null)
            {
                EleAtt.Layer.CastTo(ref layer);
            }
            else

            {
                if (att == null)
                    return false;

                layer = myDoc.Layers[att.LayerIndex];
            }

            //GET THE VISIBILITY SETTINGS 
            Boolean hiddenObjects = FilterSettings.HiddenObjects;
            Boolean activeObject = FilterSettings.ActiveObjects;


            // Unless FilterSettings.HiddenObjects is set, hidden objects and objects on hidden
            // layers are rejected. Unless ActiveObjects is set, only objects on reference layers
            // pass.
            if (!hiddenObjects && !att.Visible)
                //delete it
                return false;

            if (!hiddenObjects && !layer.IsVisible)
                return false;

            if (!activeObject && !layer.IsReference)
                //delete it
                return false;


            //This is the first pattern match. 

            if (LikeOperator.LikeString(shortName(att), this.layerName, CompareMethod.Binary) == true)
                return true;

            //Add the second attribute.
            if (LikeOperator.LikeString(fullName(att), this.layerName, CompareMethod.Binary) == true)
                return true;


            //now match the name of the layer itself

            if (myDoc != null)
            {
                // This is the third and last comparison, after the short name and the full path;
                // the first hit wins. For layer "Site::Walls", pattern "Wall*" matches the short
                // name "Walls". Pattern "Site::*" fails on "Walls" but matches the full path.
                // CompareMethod.Binary makes all three comparisons case-sensitive.
                if (LikeOperator.LikeString(layer.Name, this.layerName, CompareMethod.Binary) == true)
                    return true;
            }

            return false;





        }

        /// <summary>
        /// Returns the last "::" segment of the layer name, taken from the SelretoAttributes layer
        /// when present or else from the active document by layer index. "A::B::C" yields "C", and
        /// RemoveEmptyEntries means "A::B::" yields "B" rather than an empty string.
        /// </summary>
        private string shortName(ObjectAttributes att)
        {
            string ln = "";

            //is it a referenced object?

            if (att is SelretoAttributes)
            {
                ln = ((SelretoAttributes)att).Layer.Name;
            }
            else
            {
                ln = RhinoDoc.ActiveDoc.Layers[att.LayerIndex].Name;
            }


            //Convert the Fullpath into an array and return the last value
            if (ln.Contains("::"))
            {
                string[] ar = ln.Split(new string[] { "::" }, StringSplitOptions.RemoveEmptyEntries);
                if (ar.Length > 0)
                    ln = ar[ar.Length - 1];

            }

            return ln;
        }

        private string fullName(ObjectAttributes att)
        {

            string ln = "";

            //is it a referenced object?

            if (att is SelretoAttributes)
            {
                ln = ((SelretoAttributes)att).Layer.Value.FullPath;
            }
            else
            {
                ln = RhinoDoc.ActiveDoc.Layers[att.LayerIndex].FullPath;
            }

            return ln;
        }
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Selreto.Properties.Resources.Selreto_FilterLayer;
            }
        }

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{6FD4CD6B-FBC6-49B4-9748-9ACDDA5EBABB}"); }
        }
    }
}
