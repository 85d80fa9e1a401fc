/*
 * Returns Rhino objects whose type name matches text in the single input tree. Wiring a source
 * into that input fills it with the items from EF_ObjectTypes. A numeric entry is read as a value
 * of EFObjectTypeInternal and replaced by its name. SolveInstance converts every object passing
 * FilterSettings to geometry, wraps each type string in "*" on the first iteration, and lets
 * EF_FilterFunctions.filterGeo compare the strings with each object's type name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Display;
using Rhino.Render;
using Rhino.Collections;
using Rhino.UI;
using Rhino.UI.Gumball;

namespace Selreto.Component.Reference
{
    public class Component_RefType : EF_RefButtonComponent
    {

        public Component_RefType()
          : base("Reference by Type (R6)", "refType (R6)",
              "Reference Rhino Objects by type, also from worksession files",
              "Selreto (R6)", "01 Reference")
        {
            // Unsubscribing first keeps the handler attached at most once; RemovedFromDocument
            // removes it.
            Params.ParameterSourcesChanged -= AnyParamChanged;
            Params.ParameterSourcesChanged += AnyParamChanged;
        }

        private void AnyParamChanged(Object sender, GH_ParamServerEventArgs e)
        {
            if (e.ParameterSide != GH_ParameterSide.Input) { return; }
            if (e.OriginalArguments.Type != GH_ObjectEventType.Sources) { return; }

            // Input TypeList
            if (e.ParameterIndex == 0)
            {
                // There is only one input, so a new source at index 0 refills the attached value
                // list with the type items.
                FillTypeList(0);
            }
        }

        //Component Right-Click
        public override void RemovedFromDocument(GH_Document document)
        {
            // Detaching stops source-change events from reaching the component once it has left
            // the document.
            Params.ParameterSourcesChanged -= AnyParamChanged;
            base.RemovedFromDocument(document);

        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Object Type", "[]T", "Object Type to reference. Connect ValueList for active layers.", GH_ParamAccess.tree);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            this.AddParameter<Param_ExtendedGeometry>(pManager, "Geometry", "G", "Referenced object", GH_ParamAccess.list);
        }

        protected void FillTypeList(int listInput)
        {
            EF_ObjectTypes objTypes = new EF_ObjectTypes();
            List<GH_ValueListItem> itemList = objTypes.GetListItems();
            UpdateValList(listInput, itemList);
        }

        protected override void BeforeSolveInstance()
        {
            SetOutPutName();
        }

        /// <summary>
        /// Names the output after the single type item when there is exactly one. A numeric item
        /// becomes the enum name, so an input that parses as an integer shows the
        /// EFObjectTypeInternal name for that value; Enum.GetName gives null for values the enum
        /// does not define.
        /// </summary>
        private void SetOutPutName()
        {
            GH_Structure<GH_String> sList = Params.Input[0].VolatileData as GH_Structure<GH_String>;
            if (sList.DataCount == 1)
            {
                string name = sList.FlattenData()[0].Value;

                int i;
                if (int.TryParse(name, out i))
                {
                    name = Enum.GetName(typeof(EF_ObjectTypes.EFObjectTypeInternal), i);
                }
                Params.Output[0].Name = name;
            }
            else
            {
                Params.Output[0].Name = "Geometry";
            }
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var doc = RhinoDoc.ActiveDoc;
            if (doc == null) { return; }

            //get input Value parameters
            GH_Structure<GH_String> typeList = new GH_Structure<GH_String>();
            if (! DA.GetDataTree(0, out typeList)) { return; }
            // The wildcard form is written into a copy, so the input's own text stays as given.
            typeList = typeList.Duplicate();

            if (typeList.DataCount.Equals(0)) { return; }

            int iteration = DA.Iteration;
            // Every object passing FilterSettings is converted on each iteration, before any type
            // filtering takes place.
            IEnumerable<RhinoObject> objs = doc.Objects.GetObjectList(FilterSettings);
            List<IGH_GeometricGoo> geoObjs = new List<IGH_GeometricGoo>();
            foreach (var obj in objs)
            {
                geoObjs.Add(EF_GH_Convert.ObjRefToGeometry(new ObjRef(obj)));
            }

            // On the first iteration each entry of the copied tree is rewritten: numbers become
            // enum names, and every entry gets "*" on both sides, so "Curve" becomes "*Curve*" and
            // matches any type name containing it.
            if (iteration == 0)
            {
                foreach (GH_String type in typeList)
                {
                    int i;
                    int.TryParse(type.Value, out i);
                    if (int.TryParse(type.Value, out i))
                    {
                        type.Value = Enum.GetName(typeof(EF_ObjectTypes.EFObjectTypeInternal), i);
                    }
                    type.Value = "*" + type.Value + "*";
                }
            }

            GH_Path branchPath = FrontUTFunctions.getBranchPathByIteration(this, iteration);
            List<List<GH_Path>> countList = new List<List<GH_Path>>();


            // The key is empty because the lambda ignores it and returns the object's type name;
            // the final false is passed in the same position where the bake-name component passes
            // its case flag.
            DataTree<IGH_GeometricGoo> geo =
                                EF_FilterFunctions.filterGeo(
                                geoObjs,
                                "",
                                typeList,
                                branchPath,
                                (g, k) => EF_FilterFunctions.getTypeName(g),
                                out countList,
                                false);

            DA.SetDataTree(0, geo);
        }

        private bool IsRelevantObject(RhinoObject obj, string matchType)
        {
            string inputType = obj.ObjectType.ToString().ToLower();
            matchType = matchType.Replace(" ", String.Empty).ToLower();
            string inputGeo = obj.Geometry.ToString().ToLower().Split('.')[2];
            if (matchType == inputType) { return true; }
            if (inputType == "instancereference" && matchType == "block") { return true; }
            if (inputType == "extrusion" && matchType == "brep") { return true; }
            if (inputGeo == matchType) { return true; }
            if (inputGeo == "textentity" && matchType == "text") { return true; }

            return false;
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.RefType;
            }
        }

        public override Guid ComponentGuid
        {
            // This fixed GUID identifies the component type in saved definitions, and a different
            // value would stop existing files from finding it.
            get { return new Guid("{633cd6b6-54da-485e-8540-c687306f76fa}"); }
        }
    }
}
