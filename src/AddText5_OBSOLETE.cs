/*
 * Builds a Rhino TextEntity from text, plane, size, font and justification inputs, and outputs it
 * wrapped in a SelretoText. Changing the justification input refills a value list with the nine
 * alignment names. Two optional inputs, mask colour and mask margin, can be appended in that order
 * and removed again from the end. SolveInstance checks the input count before reading them, so
 * mask settings apply only when those inputs exist. The component is hidden from the toolbar.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Grasshopper.Kernel.Special;
using System.Drawing;

namespace Selreto
{
    public class AddText5_OBSOLETE : EF_Component
    {
        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.hidden;
            }
        }

        public AddText5_OBSOLETE()
          : base("Define Text", "Text", "Define text object. Right click for more options.", "Selreto", "04 Annotations")
        {
            // Removing the handler before adding it keeps exactly one subscription, so a change to
            // input 4 refills the list once.
            this.Params.Input[4].ObjectChanged -= KeyParamChanged;
            this.Params.Input[4].ObjectChanged += KeyParamChanged;
        }

        /// <summary>
        /// Runs whenever the justification input changes, for example when a source is wired to it.
        /// </summary>
        void KeyParamChanged(IGH_DocumentObject sender, GH_ObjectChangedEventArgs e)
        {
            FillTypeList(4);
        }


        /// <summary>
        /// Builds one value-list item per alignment name and hands the items to UpdateValList for
        /// the given input.
        /// </summary>
        protected void FillTypeList(int listInput)
        {
            List<GH_ValueListItem> _items = new List<GH_ValueListItem>();
            string[] names = { "BottomLeft", "MiddleLeft", "TopLeft", "BottomCenter", "MiddleCenter", "TopCenter",
                               "BottomRight", "MiddleRight", "TopRight"};
            string[] values = { "BottomLeft", "MiddleLeft", "TopLeft", "BottomCenter", "MiddleCenter", "TopCenter",
                                "BottomRight", "MiddleRight", "TopRight"};

            for (int i = 0; i < names.Length; i++)
            {
                // The value is wrapped in double quotes so that the value list evaluates it as a
                // text literal, such as "TopLeft", rather than as an expression.
                _items.Add(
                    new GH_ValueListItem(names[i], "\"" + values[i] + "\"")
                    );
            }

            UpdateValList(listInput, _items);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Text", "T", "Text", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Plane", "P", "Plane for text placement", GH_ParamAccess.item);
            pManager.AddNumberParameter("Size", "S", "Text size", GH_ParamAccess.item, 180);
            pManager.AddTextParameter("Font", "F", "Text font", GH_ParamAccess.item, "Arial");
            pManager.AddTextParameter("Justification", "J", "Text Justification." +
                "Connect ValueList for Options. (BottomLeft, MiddleLeft, TopLeft, BottomCenter, MiddleCenter, TopCenter, BottomRight, MiddleRight, TopRight)  ", GH_ParamAccess.item, "Bottom Left");
            pManager[0].Optional = false;
            pManager[1].Optional = false;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Text", "T", "Text object  to be fed into the Selreto Bake component", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Rhino.RhinoDoc doc = Rhino.RhinoDoc.ActiveDoc;
            string text = null;
            // Text and plane are required, and a missing one ends the solve without output.
            if (!DA.GetData(0, ref text)) return;
            Plane plane = Plane.Unset;
            if (!DA.GetData(1, ref plane)) return;
            double textSize = 180;
            DA.GetData(2, ref textSize);
            string fontString = string.Empty;
            DA.GetData(3, ref fontString);
            string textJust = "";
            DA.GetData(4, ref textJust);
            Color maskColor = Color.Empty;
            // A missing mask colour input leaves the colour Empty, which keeps the mask off. A
            // present but unconnected input gives ColorUnset, which turns the mask on but keeps
            // the default colour source.
            if (Params.Input.Count >= 6 && !DA.GetData(5, ref maskColor)) { maskColor = FrontUTFunctions.ColorUnset; }
            double maskMargin = 0.0;
            // The margin is read only when the seventh input exists, and it defaults to 0.
            if (Params.Input.Count >= 7 && !DA.GetData(6, ref maskMargin)) { maskMargin = 0; }

            Rhino.DocObjects.TextVerticalAlignment vjust;
            Rhino.DocObjects.TextHorizontalAlignment hjust;

            // Splits the single justification string into separate vertical and horizontal
            // alignments for the entity.
            MapJustification(textJust, out vjust, out hjust);
            TextEntity EFtext = new TextEntity();

            EFtext.PlainText = text;
            EFtext.Plane = plane;
            EFtext.TextHeight = textSize;

            // If Mask color is set 
            if (maskColor != System.Drawing.Color.Empty)
            {
                EFtext.MaskEnabled = true;

                // If color set, change color
                if (maskColor != FrontUTFunctions.ColorUnset)
                {
                    EFtext.MaskColorSource = Rhino.DocObjects.DimensionStyle.MaskType.Custom;
                    EFtext.MaskColor = maskColor;
                }

                // assign offset as well.
                EFtext.MaskOffset = maskMargin;
            }

            EFtext.TextHorizontalAlignment = hjust;
            EFtext.TextVerticalAlignment = vjust;
            // The font is built from the font name input, which defaults to "Arial".
            EFtext.Font = new Rhino.DocObjects.Font(fontString);
            SelretoText efT = new SelretoText(EFtext);

            if (EFtext != null)
            {
                DA.SetData(0, efT);
            }
        }

        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            // Inputs can only be appended at the end, and only up to seven. With five inputs,
            // index 5 may be inserted and becomes the mask colour; with six, index 6 becomes the
            // margin.
            return (side == GH_ParameterSide.Input) && Params.Input.Count < 7 && Params.Input.Count == index;
        }

        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            // Only the last input can be removed, and only while more than five exist, so the five
            // base inputs always stay.
            return (side != GH_ParameterSide.Output && Params.Input.Count - 1 == index && Params.Input.Count > 5);
        }

        /// <summary>
        /// The slot decides the type: index 5 gives a colour parameter and index 6 a number
        /// parameter, and any other index gets a plain string parameter.
        /// </summary>
        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            Param_String mask = new Param_String();
            if (index == 5)
            {
                return new Param_Colour()
                {
                    Name = "MaskColor",
                    NickName = "C",
                    Description = "Set text mask color",
                    Optional = true
                };
            }
            else if (index == 6)
            {
                return new Param_Number()
                {
                    Name = "MaskMargin",
                    NickName = "M",
                    Description = "Set text mask margin",
                    Optional = true
                };
            }
            else
            {
                return mask;
            }
        }

        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            return true;
        }

        public void VariableParameterMaintenance()
        {

        }



        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.addText;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{E1A7AF3C-D057-43CD-81CD-630AEE5A7AC5}"); }
        }
    }
}
