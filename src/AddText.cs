/*
 * Builds a Rhino TextEntity from text, a plane and a dimension style, and outputs it as a
 * SelretoText or, depending on an "OutputType" value chosen from the context menu, as curves or
 * surfaces. Up to five optional override inputs (justification, size, font, mask color, mask
 * margin) can be added at the end of the input list. SolveInstance reads each override only when
 * the input count reaches its index, so a missing input leaves the style's value in place. The
 * style input, and the justification input when present, fill a connected value list when their
 * wiring changes, through handlers hooked in the constructor and in VariableParameterMaintenance.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;

using Grasshopper.Kernel;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Parameters;

using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Selreto
{
    public partial class AddText : EF_Component, IGH_VariableParameterComponent
    {        
        /// <summary>
        /// The Exposure property controls where in the panel a component icon 
        /// will appear. There are seven possible locations (primary to septenary), 
        /// each of which can be combined with the GH_Exposure.obscure flag, which 
        /// ensures the component will only be visible on panel dropdowns.
        /// </summary>
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.primary; }
        }

        /// <summary>
        /// Each implementation of GH_Component must provide a public 
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear, 
        /// Subcategory the panel. If you use non-existing tab or panel names, 
        /// new tabs/panels will automatically be created.
        /// </summary>
        public AddText()
          : base("Define Text Object (R6)", "Text (R6)",
              "Define text object.",
              "Selreto (R6)", "04 Annotations")
        {
            // Removing the handler before adding it keeps StyleParamChanged attached only once to
            // the style input.
            Params.Input[2].ObjectChanged -= new IGH_DocumentObject.ObjectChangedEventHandler(this.StyleParamChanged);
            Params.Input[2].ObjectChanged += new IGH_DocumentObject.ObjectChangedEventHandler(this.StyleParamChanged);

            // The output mode starts as "Text" under the key "OutputType", and Message shows the
            // current mode on the component.
            SetValue("OutputType", "Text");            
            Message = GetValue("OutputType", "Text");
        }

        /// <summary>
        /// Fills the value list attached to input 3 with the nine justification names. Unlike
        /// StyleParamChanged, it does not check the event type, so it refills on every
        /// ObjectChanged event of that input.
        /// </summary>
        private void JustParamChanged(IGH_DocumentObject sender, GH_ObjectChangedEventArgs e)
        {
            int listInput = 3;
            List<Grasshopper.Kernel.Special.GH_ValueListItem> justList = new List<Grasshopper.Kernel.Special.GH_ValueListItem>();

            // Each name pairs a vertical position (Bottom, Middle, Top) with a horizontal one
            // (Left, Center, Right). These are the strings SolveInstance later hands to
            // MapJustification.
            string[] justListString = new string [] { "BottomLeft", "MiddleLeft", "TopLeft", "BottomCenter", "MiddleCenter", "TopCenter", "BottomRight", "MiddleRight", "TopRight" };
            string[] justListValue = new string [] { "BottomLeft", "MiddleLeft", "TopLeft", "BottomCenter", "MiddleCenter", "TopCenter", "BottomRight", "MiddleRight", "TopRight" };

            for (int i = 0; i < justListString.Length; i++)
            {
                // The value is wrapped in quotes, so the list item evaluates to a text literal.
                // For example, the item labelled MiddleCenter yields the string MiddleCenter.
                justList.Add(new GH_ValueListItem(justListString[ i ], "\"" + justListValue[ i ] + "\""));
            }
            
            UpdateValList(listInput, justList);
        }

        protected void StyleParamChanged(object sender, EventArgs e)
        {
            // Reacts only to Sources events, which fire when wires to the style input are added or
            // removed. Other changes do not rebuild the list.
            if (((GH_ObjectChangedEventArgs)e).Type != GH_ObjectEventType.Sources) { return; }
            FillStyleList(2);
        }

        protected void FillStyleList(int listInput)
        {
            List<Grasshopper.Kernel.Special.GH_ValueListItem> styleList = new List<Grasshopper.Kernel.Special.GH_ValueListItem>();
            // Lists the active document's dimension styles by name, each quoted so the selected
            // item outputs the exact name that FindStyleByName looks up.
            foreach (Rhino.DocObjects.DimensionStyle style in Rhino.RhinoDoc.ActiveDoc.DimStyles)
            {
                string dimStyle = style.Name;
                string dimStyleExpr = "\"" + dimStyle + "\"";
                Grasshopper.Kernel.Special.GH_ValueListItem li = new Grasshopper.Kernel.Special.GH_ValueListItem(dimStyle, dimStyleExpr);
                styleList.Add(li);
            }
            UpdateValList(listInput, styleList);
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Text", "T", "Text", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Plane", "P", "Plane for text placement", GH_ParamAccess.item, Plane.WorldXY);
            pManager.AddTextParameter("Dimension style", "[]S", "Dimension style. Connect ValueList for active dimstyles.", GH_ParamAccess.item, "Default");

            pManager[0].Optional = false;
            pManager[1].Optional = true;
            // The plane defaults to World XY and the style defaults to "Default", so only the text
            // has to be supplied.
            pManager[2].Optional = true;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Text", "T", "Text object  to be fed into the Selreto Bake component");
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);

            GH_DocumentObject.Menu_AppendSeparator(menu);

            // Each mode item is shown checked when it matches the stored OutputType, with "Text"
            // assumed when nothing is stored.
            GH_DocumentObject.Menu_AppendItem(menu, "Text Output", Text_Clicked,     true, this.GetValue("OutputType", "Text") == "Text");
            GH_DocumentObject.Menu_AppendItem(menu, "Curve Output", Curve_Clicked,    true, this.GetValue("OutputType", "Text") == "Curve");
            GH_DocumentObject.Menu_AppendItem(menu, "Surface Output", Surface_Clicked, true, this.GetValue("OutputType", "Text") == "Surface");

            GH_DocumentObject.Menu_AppendSeparator(menu);
        }

        void Text_Clicked(object sender, System.EventArgs e)
        {
            // Recording the undo event before SetValue lets the mode switch be undone.
            // ExpireSolution(true) then recomputes the output in the new form.
            this.RecordUndoEvent("output mode");
            SetValue("OutputType", "Text");

            Message = GetValue("OutputType", "Text");
            this.ExpireSolution(true);
        }

        void Curve_Clicked(object sender, System.EventArgs e)
        {
            this.RecordUndoEvent("output mode");
            SetValue("OutputType", "Curve");

            Message = GetValue("OutputType", "Text");
            this.ExpireSolution(true);
        }
        void Surface_Clicked(object sender, System.EventArgs e)
        {
            this.RecordUndoEvent("output mode");
            SetValue("OutputType", "Surface");

            Message = GetValue("OutputType", "Text");
            this.ExpireSolution(true);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // declare input variables
            string text = null;
            

            // Text is required; without it the component produces no output.
            if (!DA.GetData(0, ref text)) { return; }

            var plane = Plane.Unset;
            string dimstyle = "";
            string justification = "";
            double size = 0;
            string font = string.Empty;
            Color mask = Color.Empty;
            double maskMargin = 0.0;

            // The plane has a World XY default, so this returns early only when the plane input
            // cannot supply a plane.
            if (!DA.GetData(1, ref plane)) { return; }            
            DA.GetData(2, ref dimstyle);
            // Each optional override is read only if enough inputs exist for its index. A present
            // input with no data falls back to the neutral value that the later checks treat as
            // "keep the style's setting".
            if(Params.Input.Count > 3)
            {
                if (!DA.GetData(3, ref justification))
                { justification = ""; }
            }
            if (Params.Input.Count > 4) {
                if (!DA.GetData(4, ref size))
                { size = 0; }
            }
            if (Params.Input.Count > 5)
            {
                if (!DA.GetData(5, ref font))
                { font = string.Empty; }
            }
            if (Params.Input.Count > 6)
            {
                // Two different "no mask" values are used here. If the mask input is absent, mask
                // stays Color.Empty and no mask is applied. If the input exists but is empty, mask
                // becomes ColorUnset, which enables a mask that uses the dimension style's color.
                if (!DA.GetData(6, ref mask))
                { mask = FrontUTFunctions.ColorUnset; }
            }
            if (Params.Input.Count > 7)
            {
                if (!DA.GetData(7, ref maskMargin))
                { maskMargin = 0.0; }
            }               

            TextVerticalAlignment vert;
            TextHorizontalAlignment horiz;
            TextEntity textEntity = new TextEntity();
            textEntity.PlainText = text;
            textEntity.Plane = plane;

            bool dimstyleNotFound;
            // if no dimstyle set to first dimstyle
            if(dimstyle == "") { dimstyle = RhinoDoc.ActiveDoc.DimStyles[0].Name; }
            textEntity.ParentDimensionStyle = FrontUTFunctions.FindStyleByName(dimstyle, RhinoDoc.ActiveDoc, out dimstyleNotFound);            
            if (dimstyleNotFound) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Dimension Style: " + dimstyle + " is not found in the Rhino Document."); }


            
            // A size of 0 keeps the style's text height. For example, a size of 2.5 sets
            // TextHeight to 2.5.
            if (size != 0)
            {                
                textEntity.TextHeight = size;
            }
            if (mask != Color.Empty)
            {
                // Any mask value other than Color.Empty turns the mask on. Only an explicit color
                // switches the color source to MaskColor, while the margin is applied in both
                // cases.
                textEntity.MaskEnabled = true;
                // if color unset, use dimstyle color, else use specified
                if (mask != FrontUTFunctions.ColorUnset)
                {
                    textEntity.MaskColorSource = DimensionStyle.MaskType.MaskColor;
                    textEntity.MaskColor = mask;
                }
                textEntity.MaskOffset = maskMargin;
            }
            // An empty justification keeps the style's alignment. Otherwise, MapJustification
            // splits the name into vertical and horizontal alignment.
            if (justification != "")
            {
                MapJustification(justification, out vert, out horiz);
                textEntity.TextHorizontalAlignment = horiz;
                textEntity.TextVerticalAlignment = vert;
            }

            // Like size and justification, an empty font keeps the style's font.
            if (!string.IsNullOrEmpty(font))
                textEntity.Font = new Rhino.DocObjects.Font(font);            

            // Without a stored value, the mode is "Text".
            string outputType = GetValue("OutputType", "Text");
            SelretoText selretoText = new SelretoText(textEntity);

            if (textEntity != null) {
                if (outputType == "Text") {                    
                    DA.SetData(0, selretoText);
                    return;
                }
                else if (outputType == "Curve") {
                    // Curve and Surface modes output geometry built with the entity's dimension
                    // style instead of an SelretoText.
                    Rhino.Geometry.Curve[] outcurves = textEntity.CreateCurves(textEntity.DimensionStyle, true);
                    // Curve and Surface modes output a list of geometry, one item per generated
                    // curve or surface, instead of the single SelretoText.
                    DA.SetDataList(0, outcurves);
                    return;
                }
                else if (outputType == "Surface") { 
                    Brep[] outSrfs = textEntity.CreateSurfaces(textEntity.DimensionStyle);
                    DA.SetDataList(0, outSrfs);
                    return;
                }
            }
        }

        /// <summary>
        /// Inputs may be added only on the input side and only at the end, up to eight in total.
        /// For example, with four inputs, index 4 is the only allowed insertion point, and it gets
        /// the Size parameter.
        /// </summary>
        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            if (side != GH_ParameterSide.Input)
                return false;
            if (Params.Input.Count >= 8)
                return false;
            return (index == Params.Input.Count);
        }

        /// <summary>
        /// Only the last input can be removed, and never when just three remain. This means text,
        /// plane and style always stay, and each override keeps its fixed index.
        /// </summary>
        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            if (side == GH_ParameterSide.Output)
                return false;
            if (Params.Input.Count - 1 != index) // only can remove last parameter
                return false;
            // first three params cannot be removed
            if (Params.Input.Count <= 3)
                return false;
            return true;
        }

        /// <summary>
        /// The index decides the type and meaning of the new input, matching the indices
        /// SolveInstance reads: 3 justification, 4 size, 5 font, 6 mask color, 7 mask margin. Any
        /// other index gets a plain string parameter.
        /// </summary>
        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            Param_String param = new Param_String();
            // we have more parameters possible
            if(index == 3)
            {
                return new Param_String
                {
                    Name = "Justification",
                    NickName = "[]J",
                    Description = "Override justification",
                    Optional = true
                };
            }else if(index == 4)
            {
                return new Param_Number
                {
                    Name = "Size",
                    NickName = "S",
                    Description = "Override font size",
                    Optional = true
                };
            }else if (index == 5)
            {
                return new Param_String
                {
                    Name = "Font",
                    NickName = "F",
                    Description = "Override Font",
                    Optional = true
                };
            } else if (index == 6)
            {
                return new Param_Colour
                {
                    Name = "MaskColor",
                    NickName = "C",
                    Description = "Set text mask color",
                    Optional = true
                };
            } else if (index == 7)
            {
                return new Param_Number
                {
                    Name = "MaskMargin",
                    NickName = "M",
                    Description = "Set text mask margin",
                    Optional = true
                };
            }
            return param;            
        }

        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            // Returning true allows the removal permitted by CanRemoveParameter without extra
            // cleanup.
            return true;
        }

        public void VariableParameterMaintenance()
        {
            // Runs after inputs change. Whenever a justification input exists, JustParamChanged is
            // re-attached to it, and removing it first prevents duplicate subscriptions across
            // repeated maintenance calls.
            if (Params.Input.Count > 3)
            {
                Params.Input[3].ObjectChanged -= new IGH_DocumentObject.ObjectChangedEventHandler(this.JustParamChanged);
                Params.Input[3].ObjectChanged += new IGH_DocumentObject.ObjectChangedEventHandler(this.JustParamChanged);
            }            
        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Selreto.Properties.Resources.addText;
            }
        }

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{8f63cbaa-fcf8-44d0-9cdd-ddd68643e89b}"); }
        }
    }
}
