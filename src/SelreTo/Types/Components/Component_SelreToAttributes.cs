/*
 * Grasshopper components and canvas helpers for SelreTo data. The attributes component writes
 * incoming keys, values, name, layer, colour, print, material and linetype settings onto one
 * SelreToData object's Rhino attributes, then reads the result back out to each output whose name
 * it recognises. DescMessage draws a row of shift icons beside a Param_DataDesc parameter: the
 * boxes are sized from the shift count during Layout and painted during Render.
 * ComponentStateToggle wraps a checkable menu item that flips a boolean and raises an event
 * carrying the matching message. SelreToFilterComponent is a base for filters whose secondary
 * inputs, from index 2 on, are paired with same-index outputs and thinned in step with the primary
 * list.
 */
using SelreTo.Properties;

using System;
using System.Collections.Generic;

using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Collections;
using Rhino.DocObjects;
using Rhino.Render;
using Rhino.Runtime;
using RH_C = Rhino.DocObjects.ObjectColorSource;
using Rhino.Geometry;

using System.Drawing;
using System.Linq;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Parameters;
using SelreTo.Data.DataCache;
using System.ComponentModel;
using Rhino.Geometry.Collections;
using Rhino.FileIO;
using Rhino.DocObjects.Tables;

namespace SelreTo.Types.Components
{
    /// <summary>
    /// Pass-through component whose inputs and outputs are registered in pairs, one input and one
    /// output per entry of ParamNames, so each property can be set and read back at the same
    /// position.
    /// </summary>
    public class Component_SelreToAttributes : SelreToPassThroughComponent
    {

        public Component_SelreToAttributes() : base("SelreTo Attributes", "EF Att", "Create, Modify, or Deconstruct Attributes.", "selreTo", "03 Attributes") { }

        /// <summary>
        /// Reads one user text value from the current att. It dereferences att, so it can only be
        /// called while att is set; within SolveInstance that holds from the null check at the top
        /// until the reset at the end.
        /// </summary>
        string GetUserStringValue(string k) => att.Attributes.GetUserString(k);
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The loop below registers one input and one output per name, so InputParamDict and
            // OutputParamDict need an entry for every index from 0 to 12.
            ParamNames = new List<string>() {"Attributes", "Keys", "Values", "Name", "Layer", "Colour Source", "Object Colour", "Material Source", "Material Name",
                "Linetype", "Print Colour",  "Print Width", "Print Colour Source"};

            CreateParams();
            for (int i = 0; i < ParamNames.Count; i++)
            {
                Params.RegisterInputParam(InputParamDict[i]);
                Params.RegisterOutputParam(OutputParamDict[i]);
            }

            RegisterAutoFills();
        }
        internal override void RegisterAutoFills()
        {
            base.RegisterAutoFills();
        }

        /// <summary>
        /// Outputs are registered alongside the inputs in RegisterInputParams, so nothing is added
        /// here.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The fields read below (att, keys, values, _name, colourSource and the rest) are not
            // assigned anywhere in this class.
            base.SolveInstance(DA);
            
            // A missing att gets a new empty SelreToData so the rest of the method has something
            // to write to.
            if (att == null) att = new SelreToData();

            // Keys and values pair by index, so lists of different length are rejected before any
            // user string is written. Two empty lists pass and write nothing.
            if (values.Count != keys.Count) throw SelreToException.KeyValueCountMistmatch();
            {
                for (int i = 0; i < keys.Count; i++)
                {
                    // Keys beginning with "BakeName" are never written as user strings. For
                    // example, "BakeName1" is skipped while "Floor" is stored.
                    if (keys[i].StartsWith("BakeName"))
                    {
                    }
                    else
                        att.Attributes.SetUserString(keys[i], values[i]);
                }

            }
            if (!string.IsNullOrEmpty(_name))
            {
                att.Attributes.Name = _name;
            }
            if(selreToLayer != null)
            {
                att.Layer = selreToLayer;
            }
            // Matching is exact and case sensitive. "Object" selects ColorFromObject, but "object"
            // or any other unlisted text falls to the default and selects ColorFromLayer.
            if (!string.IsNullOrEmpty(colourSource))
            {
                switch (colourSource)
                {
                    case "Object":
                        att.Attributes.ColorSource = RH_C.ColorFromObject;
                        break;
                    case "Layer":
                        att.Attributes.ColorSource = RH_C.ColorFromLayer;
                        break;
                    case "Parent":
                        att.Attributes.ColorSource = RH_C.ColorFromParent;
                        break;
                    case "Material":
                        att.Attributes.ColorSource = RH_C.ColorFromMaterial;
                        break;
                    default:
                        att.Attributes.ColorSource = RH_C.ColorFromLayer;
                        break;
                }
            }
            if (colorIsSet)
            {
                // Warns when a source other than "Object" was given, or when no source was given
                // and the attributes already take their colour from the layer. For example,
                // "Layer" warns, "Object" does not, and an empty string never warns. The colour is
                // assigned in every case.
                if (!(string.IsNullOrEmpty(colourSource) || colourSource.Equals("Object")) || (colourSource == null && att.Attributes.ColorSource == RH_C.ColorFromLayer))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "If the Colour Source is not set to 'Object', then the Display Colour will not be the specified Object Colour");
                }
                att.Attributes.ObjectColor = objectColor;
            }
            if (!string.IsNullOrEmpty(printColorSource))
            {
                // Uses the same exact matching as the colour source, with "Display" as an extra
                // choice; unknown text selects PlotColorFromLayer.
                switch (printColorSource)
                {
                    case "Object":
                        att.Attributes.PlotColorSource = ObjectPlotColorSource.PlotColorFromObject;
                        break;
                    case "Layer":
                        att.Attributes.PlotColorSource = ObjectPlotColorSource.PlotColorFromLayer;
                        break;
                    case "Parent":
                        att.Attributes.PlotColorSource = ObjectPlotColorSource.PlotColorFromParent;
                        break;
                    case "Display":
                        att.Attributes.PlotColorSource = ObjectPlotColorSource.PlotColorFromDisplay;
                        break;
                    default:
                        att.Attributes.PlotColorSource = ObjectPlotColorSource.PlotColorFromLayer;
                        break;
                }
            }
            if (printColorIsSet)
            {
                // Mirrors the display colour warning: it warns unless the print source is "Object"
                // or empty, and also when none was given and the plot colour already comes from
                // the layer.
                if (!(string.IsNullOrEmpty(printColorSource) || printColorSource.Equals("Object")) || (printColorSource == null && att.Attributes.PlotColorSource == ObjectPlotColorSource.PlotColorFromLayer))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "If the Print Colour Source is not set to 'Object', then the Print Colour will not be used");
                }
                att.Attributes.PlotColor = printColor;
            }
          
            if (!string.IsNullOrEmpty(materialSource))
            {
                // Only Object, Layer and Parent are recognised here; anything else, including
                // "Display", selects MaterialFromLayer.
                switch (materialSource)
                {
                    case "Object":
                        att.Attributes.MaterialSource = ObjectMaterialSource.MaterialFromObject;
                        break;
                    case "Layer":
                        att.Attributes.MaterialSource = ObjectMaterialSource.MaterialFromLayer;
                        break;
                    case "Parent":
                        att.Attributes.MaterialSource = ObjectMaterialSource.MaterialFromParent;
                        break;
                    default:
                        att.Attributes.MaterialSource = ObjectMaterialSource.MaterialFromLayer;
                        break;
                }
            }
            if (!string.IsNullOrEmpty(linetypeName))
            {
                // Looks the name up in the GlobalModelReference line type table and stores the
                // match on att only when one is found, so an unknown name leaves att.Linetype
                // unchanged.
                var ll = GlobalModelReference.ActiveModel.LineTypeTable.GetMatch(GlobalModelReference.ActiveModel.LineTypeTable.FindByName(linetypeName));
                if(ll != null)
                {
                    att.Linetype = ll;
                }
            }

            if (printColorIsSet)
                att.Attributes.PlotColor = printColor;
            
            if (printWidthIsSet)
            {
                att.Attributes.PlotWeight = printWidth;
            }
            if (renderMaterial != null)
            {
                att.renderMaterial = renderMaterial;
                // A material is stored whenever one arrives; the warning fires only when a source
                // other than "Object" was given explicitly.
                if (!string.IsNullOrEmpty(materialSource))
                {
                    if(!materialSource.Equals("Object"))
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "If the Material Source is not set to 'Object', then the returned Material will not match.");
                }
            }
            // This check is on null rather than empty. An empty linetypeName therefore still
            // switches LinetypeSource to LinetypeFromObject and then searches the active document
            // for a linetype named "", keeping the old index if none is found.
            if (linetypeName != null)
            {
                att.Attributes.LinetypeSource = ObjectLinetypeSource.LinetypeFromObject;
                var foundLinetype = RhinoDoc.ActiveDoc.Linetypes.FindName(linetypeName);
                if (foundLinetype != null)
                    att.Attributes.LinetypeIndex = foundLinetype.Index;
            }
            

            // Once all inputs are applied, every user string whose key starts with "BakeName" is
            // cleared by setting its value to null. This covers keys that arrived on att as well
            // as new ones, and it happens before any output is written.
            var custy = att.Attributes.GetUserStrings();

            foreach (string s in custy)
            {
                if (s.StartsWith("BakeName"))
                {
                    att.Attributes.SetUserString(s, null);
                }
            }
            // Outputs are matched by their Name rather than by index, so reordering them does not
            // change what each one receives. An output whose Name matches no case below is left
            // without data.
            for (int i = 0; i < Params.Output.Count; i++)
            {
                string s = Params.Output[i].Name;
                switch (s)
                {
                    case "Keys":
                        DA.SetDataList(i, att.GetUserStrings());
                        break;
                    case "Attributes":
                        DA.SetData(i, att);
                        break;
                    case "Values":
                        // Values are listed in the order of AllKeys, so they line up one to one
                        // with a key list taken in that same order.
                        DA.SetDataList(i, att.Attributes.GetUserStrings().AllKeys.Select(k => att.Attributes.GetUserString(k)));
                        break;
                    case "Layer":
                        DA.SetData(i, att.Layer);
                        break;
                    case "Name":
                        DA.SetData(i, att.Attributes.Name);
                        break;
                    case "Display Colour":
                        // Nothing is written when the colour comes from the parent object.
                        if(att.Attributes.ColorSource != RH_C.ColorFromParent)DA.SetData(i, att.GetColor());
                        break;
                    case "Colour Source":
                        DA.SetData(i, att.Attributes.ColorSource);
                        break;
                    case "Material Name":
                        if (att.renderMaterial != null)
                        {
                            DA.SetData(i, att.renderMaterial.Name);
                        }
                        break;
                    case "Material Source":
                        DA.SetData(i, att.Attributes.MaterialSource);
                        break;
                    case "Linetype":
                        // Skips the output when no linetype was resolved. Otherwise the name is
                        // read from the active document using the index on the attributes, which
                        // the linetype step above sets.
                        if (att.Linetype == null || att.Linetype.Value == null) break;
                        DA.SetData(i, RhinoDoc.ActiveDoc.Linetypes.FindIndex(att.Attributes.LinetypeIndex).Name);
                        break;
                    case "Print Colour":
                        DA.SetData(i, att.Attributes.PlotColor);
                        break;
                    case "Print Width":
                        DA.SetData(i, att.Attributes.PlotWeight);
                        break;
                }
            }
            // Clearing att makes the null check at the top build a fresh SelreToData on the next
            // run, unless it is assigned again before then.
            att = null;
        }
        protected override System.Drawing.Bitmap Icon => Resources.ef_selreTo_Attributes;

        public override Guid ComponentGuid
        {
            // Grasshopper identifies this component in saved definitions by this value, so it must
            // stay fixed.
            get { return new Guid("24DE38D3-0246-4ACE-9928-E47BC7447891"); }
        }
    }

    /// <summary>
    /// Canvas attributes for a Param_DataDesc that add one small icon box to the left of the
    /// parameter for each unit of shift.
    /// </summary>
    public class DescMessage : Grasshopper.Kernel.Attributes.GH_FloatingParamAttributes
    {


        public bool Pressed { get; set; }
        public bool Active { get; set; }

        internal int shift;
        /// <summary>
        /// Reads the owner's current shift when the owner is a Param_DataDesc, so the drawing
        /// follows later changes. The field copied in the constructor is only the fallback, and it
        /// alone feeds DisplayText.
        /// </summary>
        internal int Shift => Owner is SelreTo.Components.Params.Param_DataDesc ? ((SelreTo.Components.Params.Param_DataDesc)Owner).shift : this.shift;
        public string DisplayText { get => "Shift: " + shift.ToString(); }
        private List<RectangleF> boxes = new List<RectangleF>();
        public DescMessage(SelreTo.Components.Params.Param_DataDesc owner) : base(owner)
        {
            this.Pressed = false;
            this.Active = false;
            shift = owner.shift;
        }

        protected override void Layout()
        {
            base.Layout();
            boxes = new List<RectangleF>();
            // boxes is rebuilt on every layout, so with a zero shift the list stays empty and
            // Render draws nothing extra.
            if (Shift == 0) return;

            // Snaps the pivot to whole canvas units before the boxes are placed.
            this.Pivot = GH_Convert.ToPoint(this.Pivot);
            var right = this.Bounds.Right;

            // Each pass places a 14 by 14 box against the current left edge, then widens Bounds 18
            // units further left, so the boxes march outward. For example, Shift -2 with Left 100
            // gives boxes at x 86 and 68 and a final Left of 64. Both signs give the same number
            // of boxes.
            for (int i = 0; i < Math.Abs(Shift); i++)
            {
                boxes.Add(new RectangleF(this.Bounds.Left - 14, this.Bounds.Top + 3, 14, 14));
                var extra = new RectangleF(this.Bounds.Left - 18, this.Bounds.Top, 18, 12);
                this.Bounds = RectangleF.Union(this.Bounds, extra);
            }
        }

      

        RectangleF MessageBounds { get; set; }
        protected override void Render(GH_Canvas canvas, System.Drawing.Graphics graphics, GH_CanvasChannel channel)
        {
            base.Render(canvas, graphics, channel);
            // Boxes are painted on the wires channel, and each capsule is disposed right after it
            // is drawn.
            if (channel == GH_CanvasChannel.Wires)
            {
                foreach(var b in boxes)
                {
                    GH_Capsule capsule = Grasshopper.GUI.Canvas.GH_Capsule.CreateCapsule(b, GH_Palette.Special, 2, 4);
                    // A positive shift shows the ShiftFromStart icon and a negative one shows the
                    // ShiftFromEnd icon.
                    Image image = Shift > 0 ? Resources.ShiftFromStart : Resources.ShiftFromEnd;
                    capsule.Render(graphics, image, new GH_PaletteStyle(Color.LightGray));
                    capsule.Dispose();
                }
          
            }
        }

    }

    /// <summary>
    /// A checkable menu option holding one boolean, with a message for each state that is sent to
    /// listeners whenever the state flips.
    /// </summary>
    public class ComponentStateToggle
    {
        public string TrueStateMessage;
        public string FalseStateMessage;
        public string AttributeName;
        public string ToolTipText;
        public string MenuText;
        public bool State;
        public ComponentStateToggle(string componentAttributeName, string menuText, string falseStateMessage, string trueStateMessage, string toolTipText, bool defaultState)
        {
            TrueStateMessage = trueStateMessage;
            FalseStateMessage = falseStateMessage;
            AttributeName = componentAttributeName;
            ToolTipText = toolTipText;
            MenuText = menuText;
            State = defaultState;
        }

        public void AddToMenu(System.Windows.Forms.ToolStripDropDown menu)
        {
            // The item is enabled and checked to match State at the moment the menu is built;
            // clicking it runs OnToggleClicked.
            System.Windows.Forms.ToolStripMenuItem item = GH_DocumentObject.Menu_AppendItem(menu, MenuText, OnToggleClicked, true,
                State);
            item.ToolTipText = ToolTipText;
        }

        public event EventHandler<ToggleClickedEventArgs> ToggleClicked;

        public class ToggleClickedEventArgs : EventArgs
        {
            public string Message { get; set; }
        }

        /// <summary>
        /// Flips State first, so the message sent is the one for the new state; from false, a click
        /// sends TrueStateMessage. The handler is copied into a local before the null check so that
        /// an unsubscribe in between cannot lead to a null call.
        /// </summary>
        protected virtual void OnToggleClicked(Object sender, EventArgs e)
        {
            State = !State;
            var handler = ToggleClicked;
            var args = new ToggleClickedEventArgs {Message = State ? TrueStateMessage : FalseStateMessage };
            if (handler != null) handler(this, args);
        }

        /// <summary>
        /// Performs the same flip and raises the same event as a menu click, for use without a
        /// menu.
        /// </summary>
        public void ForceToggle()
        {
            State = !State;
            var handler = ToggleClicked;
            var args = new ToggleClickedEventArgs { Message = State ? TrueStateMessage : FalseStateMessage };
            if (handler != null) handler(this, args);
        }
    }

    /// <summary>
    /// Base for filter components. Input 0 is the primary stream and inputs from index 2 on are
    /// secondary streams; each secondary input at index i writes its filtered copy to the output at
    /// that same index.
    /// </summary>
    public abstract class SelreToFilterComponent : SelreToComponent, IGH_VariableParameterComponent
    {
        protected SelreToFilterComponent(string name, string nickname, string description, string category, string subCategory) : base(name, nickname, description, category, subCategory)
        {
            AddToggleState("invertFilter", "Invert filter", "", "Invert", "When checked, objects that satisfy the filter will be removed and all other objects will remain.", false);
            AddToggleState("returnNulls", "Return Nulls", "", "Return Nulls", "When checked, objects that would be filtered out will be replaced with nulls. If unchecked, they will simply be removed from the input.", false);
        }
        protected bool ReturnNulls => booleanToggles[1].State;
        protected bool Invert => booleanToggles[0].State;

        /// <summary>
        /// Keeps each secondary item whose position holds a primary item still present in
        /// finalList. For example, original [a,b,c], final [a,c] and secondary [x,y,z] give [x,z],
        /// or [x,null,z] with ReturnNulls on. Membership uses Contains, so a value appearing twice
        /// in originalList keeps both positions if it stays in finalList.
        /// </summary>
        public void FilterParallelStreams(List<IGH_GeometricGoo> originalList,  List<IGH_GeometricGoo> finalList, IGH_DataAccess DA)
        {
            //Param 0 is the primary input
            for (int i = 2; i < Params.Input.Count; i++)
            {
                var boi = new List<IGH_Goo>();
                DA.GetDataList(i, boi);
                List<IGH_Goo> newList = new List<IGH_Goo>();

                Grasshopper.Kernel.Data.GH_Structure<IGH_Goo> ad = new Grasshopper.Kernel.Data.GH_Structure<IGH_Goo>();
                // Each secondary list must be at least as long as originalList, since boi[j] is
                // read for every j.
                for (int j = 0; j < originalList.Count; j++)
                {
                    if (finalList.Contains(originalList[j]))
                        newList.Add(boi[j]);
                    else if (this.ReturnNulls)
                    {
                        newList.Add(null);
                    }
                    
                }
                // The result is placed on the primary input's path for the current iteration,
                // which keeps the secondary output's tree aligned with the primary.
                ad.AppendRange(newList, Params.Input[0].VolatileData.get_Path(DA.Iteration));
                DA.SetDataList(i, ad);
            }
        }
        protected override void BeforeSolveInstance()
        {
            base.BeforeSolveInstance();
            inputsAreValid = true;
            // inputsAreValid is reset before each solve and cleared if any secondary input's tree
            // differs from input 0. The warning numbers input 2 as stream 1.
            for (int i = 2; i < Params.Input.Count; i++)
            {
                if (!Utilities.Trees.DoParamTreesMatchExactly(Params.Input[i], Params.Input[0]))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, string.Format("Parallel streams must have the same tree structure as the primary. Stream {0} does not.", i - 1));
                    inputsAreValid = false;

                }
            }


        }
        protected bool inputsAreValid;

        #region IGH_VariableParameterComponent Members

        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            // Only inputs past index 1 can be added, and only while fewer than 10 inputs exist, so
            // the first two inputs stay fixed.
            return side != GH_ParameterSide.Output && index > 1 && Params.Input.Count < 10;
        }

        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            return side != GH_ParameterSide.Output && Params.Input.Count > 2 && index > 1;
        }
        /// <summary>
        /// Registers a generic output at the same index before returning the new input, keeping
        /// input i and output i paired. The empty nickname is replaced in
        /// VariableParameterMaintenance.
        /// </summary>
        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            var govi = new Grasshopper.Kernel.Parameters.Param_GenericObject();
            Params.RegisterOutputParam(govi, index);
            
            return new Grasshopper.Kernel.Parameters.Param_GenericObject()
            {
                NickName = string.Empty
            };
        }

        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            // Removes the output at the index of the input being removed, which preserves the
            // pairing; returning true lets the input removal go ahead.
            Params.UnregisterOutputParameter(Params.Output[index]);
            return true;
        }

        public void VariableParameterMaintenance()
        {
            

            // Input i is labelled "Secondary Data" i-1 and set to optional list access. For
            // example, input 2 becomes "Secondary Data 1" with nickname "1".
            for (int i = 2; i <= Params.Input.Count - 1; i++)
            {
                var param = Params.Input[i];
                param.Name = string.Format("Secondary Data {0}", i - 1);
                param.NickName = (i - 1).ToString();
                param.Description = "Optional list of branches to filter synchronously";
                param.Access = GH_ParamAccess.list;
                param.Optional = true;
            }

            // Outputs are numbered by their own index instead and use tree access. For example,
            // output 2 becomes "Secondary Data 2" with nickname "2".
            for (int i = 2; i <= Params.Output.Count - 1; i++)
            {
                Params.Output[i].Name = string.Format("Secondary Data {0}", i);
                Params.Output[i].NickName = i.ToString();
                Params.Output[i].Description = string.Format("Synchronous data in {0}", i);
                Params.Output[i].Access = GH_ParamAccess.tree;
            }


        }

        #endregion IGH_VariableParameterComponent Members
    }
}
