/*
 * Takes one referenced object or attribute set, applies user key/value pairs and optional name,
 * layer, color and material values to a new SelretoAttributes2, and outputs it. Three fixed inputs
 * are followed by up to four user-added inputs in a fixed order: Name, Layer, Color, Material.
 * SolveInstance reads those inputs by their name strings. EF_FilterFunctions.ModifyEfAttributes
 * applies the gathered values through a ref parameter and returns an error text. Wiring a source
 * into the Layer or Material input fills a value list with the document's layers or materials.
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
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Parameters;

using Selreto.Properties;

namespace Selreto.Component.Attributes
{
    public class Component_ModifyEFAtt : EF_Component, IGH_VariableParameterComponent
    {
        public override GH_Exposure Exposure
        {
            get
            {
                return (GH_Exposure.septenary);
            }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Selreto.Properties.Resources.Selreto_ModifyEFAtt;
            }
        }

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{2EBFF663-2AE2-4593-8B5D-20E8414A0158}"); }
        }

        public Component_ModifyEFAtt()
            : base("Modify Selreto Attributes (R6)", "ModAtt (R6)", "Modify attributes of either Referenced Geometry or Selreto Attributes", "Selreto (R6)", "03 Attributes")
        {
            // Removing before adding keeps the handler from being attached twice.
            Params.ParameterSourcesChanged -= AnyParamChanged;
            Params.ParameterSourcesChanged += AnyParamChanged;

            SolutionExpired += IsSolutionExpired;
        }

        private void IsSolutionExpired(IGH_DocumentObject sender, GH_SolutionExpiredEventArgs e)
        {
            return;
        }

        private void AnyParamChanged(object sender, GH_ParamServerEventArgs e)
        {

            if (e.ParameterSide != GH_ParameterSide.Input)
                return;
            if (e.OriginalArguments.Type != GH_ObjectEventType.Sources)
                return;
            // Indexes 4 and 6 are the Layer and Material slots built by CreateParameter, so these
            // lists refresh only when those inputs exist and receive a new source.
            if (e.ParameterIndex == 4)
                FillLayerList(4);
            if (e.ParameterIndex == 6)
                FillMatList(6);
        }

        protected override void RegisterInputParams(Grasshopper.Kernel.GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Referenced Geometry or Selreto Attributes", "A", "Selreto Attributes to modify", GH_ParamAccess.item);
            pManager.AddTextParameter("User Keys", "K", "User keys to relate to user values of the next input", GH_ParamAccess.list);
            pManager.AddTextParameter("User Values", "V", "User values to relate to user keys of the previous input", GH_ParamAccess.list);

            // Keys and values may be left unconnected; the first input is required.
            pManager[1].Optional = true;
            pManager[2].Optional = true;



        }

        protected override void RegisterOutputParams(Grasshopper.Kernel.GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Attributes", "A", "Modified attributes");


            return;
        }

        protected override void BeforeSolveInstance()
        {
        }

        /// <summary>
        /// Each material becomes a list item whose display text is its name and whose value is the
        /// name in double quotes, so "Steel" gives the value "\"Steel\"". An exception while
        /// building one item skips that material and the loop continues.
        /// </summary>
        protected void FillMatList(int listInput)
        {
            List<GH_ValueListItem> items = new List<GH_ValueListItem>();
            foreach (Material matLoop in RhinoDoc.ActiveDoc.Materials)
            {
                try
                {
                    string description = matLoop.Name;
                    string item = "\"" + description + "\"";
                    GH_ValueListItem valItem = new GH_ValueListItem(description, item);
                    items.Add(valItem);
                }
                catch
                {
                }

            }

            UpdateValList(listInput, items);

        }



        protected override void SolveInstance(IGH_DataAccess DA)
        {

            IGH_Goo att = null;

            Boolean pass = DA.GetData("Referenced Geometry or Selreto Attributes", ref att);


            if (pass == false)
                return;

            SelretoAttributes2 eleAtt = new SelretoAttributes2();

            eleAtt = FrontUTFunctions.GetEfAtt2FromTrueGoo(att);


            //use a new Selreto Attribute to combat the weird memory from the data access. 

            //If you don't set back the Selreto Attributes, you get state where iteration
            //is unexpected (load the new value) and a full 
            eleAtt = new SelretoAttributes2(eleAtt);

            // Null Attributes means the source object could not be resolved; the error is reported
            // and the solve ends without output.
            if (eleAtt.Attributes == null)
            {

                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The referenced object may have been removed from the model. Refresh your reference components");
                eleAtt = null;
            }

            //Regardless of attribute input, correct match of outputs is expected.
            if (eleAtt == null)
                return;

            //Get all the attributes as loop functions
            //Object Name
            string name = null;

            //Object Layer
            SelretoLayer layer = null;

            //Object color
            SelretoColor color = new SelretoColor(eleAtt);

            //Object Material
            object material = null;


            // Both lists stay empty unless the keys and values inputs deliver data, and they are
            // passed on even when empty.
            List<string> keys = new List<string>();
            List<string> values = new List<string>();


            // The loop visits only inputs that exist, so GetData is never called by name for a
            // slot the user has not added. Case 2 reads keys and values together. With 5 inputs
            // the loop visits 2, 3 and 4, leaving color at its SelretoColor start value and
            // material null.
            for (int ii = 2; ii <= Params.Input.Count - 1; ii++)
                {
                    switch (ii)
                    {
                        case 2:
                            if (!pass)
                                return;
                            DA.GetDataList("User Keys", keys);
                            DA.GetDataList("User Values", values);
                            break;
                        case 3:
                            DA.GetData("Name", ref name);
                            // An empty or missing name skips the trim, so ModifyEfAttributes
                            // receives null or an empty string.
                            if (String.IsNullOrEmpty(name))
                                continue;
                            name = name.Trim();
                            break;
                        case 4:
                            DA.GetData("Layer", ref layer);
                            break;
                        case 5:
                            DA.GetData("Color", ref color);
                            break;
                        case 6:
                            DA.GetData("Material", ref material);
                            break;
                    }

                }

            //Debugging Performance

            string errorMessage = EF_FilterFunctions.ModifyEfAttributes(keys, values, name, layer, color, material, ref eleAtt);

            // The error is reported, but the attributes are still written to the output below.
            if (errorMessage != String.Empty)
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, errorMessage);


            //Finally, Set the data at the component output

            DA.SetData(0, eleAtt);

            

            return;

        }


        #region IGH_VariableParameterComponent implementation


        /// <summary>
        /// Inputs can only be appended at the end, and only while there are at most 6, which caps
        /// the component at 7 inputs (indexes 0 to 6). For example, with 3 inputs only index 3 is
        /// accepted, which creates Name.
        /// </summary>
        public bool CanInsertParameter(GH_ParameterSide side, int index) {
            if (side != GH_ParameterSide.Input)
                return false;

            if (Params.Input.Count > 6)
                return false;

            return index == Params.Input.Count;

        }

        /// <summary>
        /// Only the last input can be removed, and only while more than 3 remain. The three fixed
        /// inputs therefore stay, and added slots come off in reverse order.
        /// </summary>
        public bool CanRemoveParameter(GH_ParameterSide side, int index) {
            if (side == GH_ParameterSide.Output)
                return false;

            if ((Params.Input.Count - 1) != index)
                return false;

            if (Params.Input.Count > 3)
                return true;

            return false;
        }

        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            // The index is clamped to the range 3–6 to pick the slot. Each name set here must
            // match the string SolveInstance passes to DA.GetData, and slots 4 and 6 must stay
            // Layer and Material for AnyParamChanged.
            int slot = index;
            if (slot < 3)
                slot = 3;
            if (slot > 6)
                slot = 6;

            switch (slot)
            {
                case 3:
                    Param_String ParName = new Param_String();
                    ParName.Name = ("Name");
                    ParName.NickName = ("N");
                    ParName.Description = ("Object Name");
                    ParName.Optional = true;
                    return ParName;
                case 4:
                    Param_Layer ParLayer = new Param_Layer();
                    ParLayer.Name = ("Layer");
                    ParLayer.NickName = ("[]L");
                    ParLayer.Description = ("Object Layer. Connect ValueList for active layers.");
                    ParLayer.Optional = true;
                    return ParLayer;
                case 5:
                    Param_Colour ParCol = new Param_Colour();
                    ParCol.Name = ("Color");
                    ParCol.NickName = ("C");
                    ParCol.Description = ("Object Color");
                    ParCol.Optional = true;
                    return ParCol;
                default:
                    Param_GenericObject ParMat = new Param_GenericObject();
                    ParMat.Name = ("Material");
                    ParMat.NickName = ("[]M");
                    ParMat.Description = ("Object Material. Connect ValueList for active materials.");
                    ParMat.Optional = true;
                    return ParMat;
            }

        }

        /// <summary>
        /// Removal is always accepted here; CanRemoveParameter already limits which input can go.
        /// </summary>
        public bool DestroyParameter(GH_ParameterSide side, int index) {
            return true;
        }

        public void VariableParameterMaintenance()
        {
            return;
        }

        #endregion
    }
}
