/*
 * Grasshopper component that outputs references to Rhino objects whose layer name or full layer
 * path matches an input pattern. When a new source is wired into the first input, it fetches the
 * document's layer items and hands them to UpdateValList for that input. Before each solve it
 * renames the output after the single layer name given. SolveInstance walks the objects passed by
 * the base FilterSettings and tests each object's layer Name and FullPath through
 * FrontUTFunctions.isPatternMatch. The caseSensitive field, set from the stored 'ignoreCase' flag
 * at the start of each solve, is shared with both IsRelevantObject overloads.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;

using Grasshopper.Kernel;

using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Parameters.Hints;

using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;

using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.Input.Custom;

using Grasshopper;
using Selreto.Component;

namespace Selreto.Component.Reference
{
    public class Component_RefLayer : EF_RefButtonComponent
    {
        #region inititalize component
        public Component_RefLayer() : base("Reference by Layer (R6)", "RefLay (R6)", "Reference Rhino objects by layer. Also from worksessions","Selreto (R6)", "01 Reference")
        {
            // Unsubscribing first keeps the handler from being attached twice.
            Params.ParameterSourcesChanged -= AnyParamChanged;
            Params.ParameterSourcesChanged += AnyParamChanged;
        }

        private void AnyParamChanged(object sender, GH_ParamServerEventArgs e)
        {
            // Only source changes on inputs matter; output events and other event types are
            // ignored.
            if (e.ParameterSide != GH_ParameterSide.Input) return;
            if (e.OriginalArguments.Type != GH_ObjectEventType.Sources) return;

            // Input 0 is the layer name, so rewiring it refreshes the offered layers.
            if (e.ParameterIndex == 0) CallLayerList(0);
            //No other Parameters right now
        }

        public override void RemovedFromDocument(GH_Document document)
        {
            // Detaching the handler stops a removed component from reacting to parameter events.
            Params.ParameterSourcesChanged -= AnyParamChanged;
            base.RemovedFromDocument(document);

        }

        #endregion

        #region contextMenu
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            Menu_AppendSeparator(menu);
            Menu_AppendItem(menu, "Ignore Case", CaseClicked, true, GetValue("ignoreCase", true));
            Menu_AppendSeparator(menu);
        }

        /// <summary>
        /// Written by SolveInstance and read by both IsRelevantObject overloads. The
        /// ObjectAttributes test therefore uses the setting from the most recent solve, or false
        /// before any solve.
        /// </summary>
        private bool caseSensitive = false;

        private void CaseClicked(object sender, EventArgs e)
        {
            RecordUndoEvent("case mode");
            SetValue("ignoreCase", !GetValue("ignoreCase", true));
            ExpireSolution(true);
        }
        #endregion

        #region registration
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Layer name", "[]L", "Layer name to reference objects from. Connect ValueList for active layers.", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            AddParameter<Param_ExtendedGeometry>( pManager, "Geometry", "G", "Referenced object", GH_ParamAccess.list);
        }
        #endregion

        #region valuelist callback
        /// <summary>
        /// Fetches a fresh list of layer items and hands it, with the input index, to
        /// UpdateValList.
        /// </summary>
        protected void CallLayerList(int listInput)
        {
            List<GH_ValueListItem> list_ItemOfSupposedLayers = GetLayerList();
            UpdateValList(listInput, list_ItemOfSupposedLayers);
        }
        #endregion

        #region Beforesolveinstance override
        protected override void BeforeSolveInstance()
        {
            // Runs before the solve iterations, so the output name reflects all input values at
            // once.
            SetOutPutName();
        }

        private void SetOutPutName() {
            // DataCount counts items over all branches. Exactly one layer name names the output
            // after that layer, while zero or several names reset it to 'Geometry'.
            if ((Params.Input[0].VolatileData as GH_Structure<GH_String>).DataCount == 1)
            {
                string layerName = ((GH_Structure<GH_String>)Params.Input[0].VolatileData).FlattenData()[0].Value;
                Params.Output[0].Name = removeReferenceFileName(layerName);
            }
            else
            {
                Params.Output[0].Name = "Geometry";
            }
        }
        /// <summary>
        /// Returns the text after the last '::'. The separator array holds ':' twice, so the split
        /// happens on every single colon and empty pieces are dropped: 'Ref::Walls' gives 'Walls',
        /// and 'A::B::C' gives 'C'. Names without '::' come back unchanged, including 'A:B'.
        /// </summary>
        public string removeReferenceFileName(string layerName) {
            string returnstring = layerName;
            if (layerName.Contains("::")) {
                char[] charSep = new char[] { ':', ':' };
                List<string> subList = new List<string>(layerName.Split(charSep, StringSplitOptions.RemoveEmptyEntries));
                returnstring = subList[subList.Count - 1];
            }
            return returnstring;
        }
        #endregion

        #region solveinstance
        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="da">The da object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            //Get Doc
            caseSensitive = !GetValue("ignoreCase", true);
            
            // The default is never used when no data arrives, because the method returns in that
            // case.
            string layerName = "*";//in case no input is given;
            if (DA.GetData(0, ref layerName)) { }
            else { return; }
            // An empty name produces no output. The check runs before trimming, so a name of only
            // spaces passes it and is trimmed to empty.
            if(string.IsNullOrEmpty(layerName)) return;
            layerName = layerName.Trim();

            //store found geometry
            List<IGH_GeometricGoo> ids = new List<IGH_GeometricGoo>();

            RhinoDoc myDoc = RhinoDoc.ActiveDoc;
            // Without an active document there is nothing to search.
            if (myDoc == null) return;
            IEnumerable<RhinoObject> filterObjs = myDoc.Objects.GetObjectList(FilterSettings);
            
            foreach (RhinoObject obj in filterObjs)
            {
                if (obj == null) continue;
                // Each remaining object is tested against the single name of this iteration.
                if (IsRelevantObject(obj, layerName))
                {
                    ids.Add(EF_GH_Convert.IDToGoo(obj.Id));
                }
            }

            DA.SetDataList(0, ids);

        }

        protected override bool IsRelevantObject(ObjectAttributes att) 
        {
            // Unlike SolveInstance, this tests every input value across all branches and returns
            // on the first match, using the active document's layer table.
            foreach (IGH_Goo myLayerName in Params.Input[0].VolatileData.AllData(true))
            {
                string layerName = "*";
                myLayerName.CastTo(out layerName);

                // The short Name is tried first, then the FullPath, so a pattern in either form
                // can match. For a layer Walls under Building, Name is 'Walls' and FullPath is
                // 'Building::Walls'.
                if (FrontUTFunctions.isPatternMatch(RhinoDoc.ActiveDoc.Layers[att.LayerIndex].Name, layerName, caseSensitive)) return true;
                else if (FrontUTFunctions.isPatternMatch(RhinoDoc.ActiveDoc.Layers[att.LayerIndex].FullPath, layerName, caseSensitive)) return true;
            }
            return false;
        }
        /// <summary>
        /// Same two-step test as above, but for one object and one pattern, with layers taken from
        /// the object's own document.
        /// </summary>
        protected bool IsRelevantObject(RhinoObject obj, string layerName)
        {
            RhinoDoc rdoc = obj.Document;
            if (FrontUTFunctions.isPatternMatch(rdoc.Layers[obj.Attributes.LayerIndex].Name, layerName, caseSensitive)) return true;
            else if (FrontUTFunctions.isPatternMatch(rdoc.Layers[obj.Attributes.LayerIndex].FullPath, layerName, caseSensitive)) return true;

            return false;
        }
        #endregion

        #region Additional component functions, properties etc..

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.RefLay;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{fbef6069-523d-427d-94b3-91495fd64c23}"); }
        }

        #endregion
    }
}
