/*
 * Passes one geometry item to the output only when its type name matches a text filter; otherwise
 * the output stays empty for that iteration. A numeric filter is first turned into the matching
 * EF_ObjectTypes.EFObjectTypeInternal member name. The text is then wrapped in "*", so any type
 * name containing it matches. Wiring a source into the type input fills that input's value list
 * from EF_ObjectTypes.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Drawing;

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
using Selreto.Properties;

namespace Selreto.Component.Attributes
{
    public class Component_FilterType : EF_Component
    {

        public Component_FilterType()
            : base("Filter By Type (R6)", "FilterType (R6)", "Filter Objects by their Object Type", "Selreto (R6)", "02 Filter")
        {
            // Removing before adding avoids a duplicate subscription to the parameter server
            // event.
            Params.ParameterSourcesChanged -= AnyParamChanged;
            Params.ParameterSourcesChanged += AnyParamChanged;
        }

        private void AnyParamChanged(object sender, GH_ParamServerEventArgs e)
        {

            if (e.ParameterSide != GH_ParameterSide.Input)
                return;
            if (e.OriginalArguments.Type != GH_ObjectEventType.Sources)
                return;
            // Only a source change on input 1, the Object Type input, rebuilds its value list.
            if (e.ParameterIndex == 1)
                FillTypeList(1);
        }


        public override void RemovedFromDocument(GH_Document document)
        {
            Params.ParameterSourcesChanged -= AnyParamChanged;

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
            // Item access makes SolveInstance run once per geometry item, so each item is filtered
            // on its own.
            AddParameter<Param_ExtendedGeometry>(pManager, "Geometry", "G", "Geometry to evaluate", GH_ParamAccess.item);
            pManager.AddTextParameter("Object Type", "[]T", "Object Type to match. Connect ValueList for possible types.", GH_ParamAccess.item, "*");
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            AddParameter<Param_ExtendedGeometry>(pManager, "Geometry", "G", "Geometry of passed object", GH_ParamAccess.item);
        }

        protected void FillTypeList(int listInput)
        {

            EF_ObjectTypes types = new EF_ObjectTypes();
            List<GH_ValueListItem> items = types.GetListItems();
            UpdateValList(listInput, items);

        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {

            IGH_GeometricGoo inGeo = null;

            if (!DA.GetData(0, ref inGeo))
                return;
            // A null item or null filter ends this iteration with no output.
            if (inGeo == null)
                return;

            GH_String TypeFilterGH = null;

            if (!DA.GetData(1, ref TypeFilterGH))
                return;
            if (TypeFilterGH == null)
                return;

            string TypeFilterString = ((GH_String)TypeFilterGH.Duplicate()).Value;

            //Does the string match the enum value? if so, let's get the enum value and then continue

            int filterVal = -2;

            // A filter such as "3" is read as an enum value and replaced by that member's name. A
            // number with no member gives null, which the concatenation below treats as empty,
            // leaving the pattern "**".
            if ((int.TryParse(TypeFilterString, out filterVal)))
            {
                TypeFilterString = Enum.GetName(typeof(EF_ObjectTypes.EFObjectTypeInternal), filterVal);
            }

            //This is to assume that, unless the wildcard "*" is passed. Then you will get an any match thing.

            TypeFilterString = "*" + TypeFilterString + "*";



            // For filter text "Mesh" the pattern becomes "*Mesh*", so the item passes if its type
            // name contains "Mesh" anywhere. On no match the method returns without setting the
            // output.
            if (!FrontUTFunctions.isPatternMatch(EF_FilterFunctions.getTypeName(inGeo), TypeFilterString, false))
                return;




            DA.SetData(0, inGeo);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Selreto.Properties.Resources.Selreto_FilterType;
            }
        }

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{397636B3-96E5-4640-8962-178E92533C4C}"); }
        }
    }
}
