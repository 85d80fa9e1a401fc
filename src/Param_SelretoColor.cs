using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Base;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Rhino.DocObjects;
using Color = System.Drawing.Color;

namespace Selreto
{
    /// <summary>
    /// Colour goo that also carries a colour source and a display mode. CastFrom and ToString
    /// depend on both.
    /// </summary>
    public class SelretoColor : GH_Colour
    {
        public SelretoColor()
        {
            // New colours take source ColorFromObject. Mode starts at BySource, the enum's first
            // value.
            this.source = Rhino.DocObjects.ObjectColorSource.ColorFromObject;
        }
        public SelretoColor(Color c) : base(c)
        {
            this.source = Rhino.DocObjects.ObjectColorSource.ColorFromObject;
        }
        public SelretoColor(SelretoAttributes2 att)
        {
            this.source = att.Attributes.ColorSource;
            Value = att.Attributes.ObjectColor;
        }

        public Rhino.DocObjects.ObjectColorSource source { get; set; }

        public enum ColorMode
        {
            BySource,
            ByColor
        }
        /// <summary>
        /// No constructor or cast here assigns mode, so it stays BySource unless set directly.
        /// </summary>
        public ColorMode mode { get; set; }

        /// <summary>
        /// Only GH_Colour data casts, and this includes another SelretoColor. The source is always
        /// reset to object, and mode is not copied.
        /// </summary>
        public override bool CastFrom(object data)
        {
            if (data is GH_Colour)
            {

                Value = ((GH_Colour)data).Value;
                source = Rhino.DocObjects.ObjectColorSource.ColorFromObject;
                return true;
            }


            return false;
        }
        /// <summary>
        /// Unset shows "Unset". In BySource mode, an object source shows "source : value" and any
        /// other source shows only the source name. ByColor shows only the value.
        /// </summary>
        public override string ToString()
        {
            string val = "";
            if (Value == FrontUTFunctions.ColorUnset)
            {
                val = "Unset";
            }
            else
            {
                val = base.ToString();
            }

            if (mode == ColorMode.BySource)
            {
                if (source == Rhino.DocObjects.ObjectColorSource.ColorFromObject)
                {
                    return source.ToString() + " : " + val;
                }
                else
                {
                    return source.ToString();
                }

            }
            else
            {
                return val;
            }

        }




    }
    public class Param_SelretoColor : GH_PersistentParam<SelretoColor>
    {
        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.hidden; // I don't want this component to show up on the Ribbon
            }
        }

        protected override Bitmap Icon
        {
            get
            {
                return Properties.Resources.SelretoColor;
            }
        }
        public override string TypeName
        {
            get
            {
                return "SelretoColor";
            }

        }
        public override Guid ComponentGuid // Give the param a new hardcoded GUID
        {
            get { return new Guid("{9cfa551d-649a-4b6c-9abc-493c85d2a6c5}"); }
        }
        public Param_SelretoColor() : base(new GH_InstanceDescription("SelretoColor (R6)", "eCol (R6)", "Contains a collection of RGB colours (R6)", "Selreto (R6)", "08 Params"))
        {
            // Pass a few parameters to the base class so the param has a menu drop with the the name, nickname, description, category, and subcatagory
        }
        protected override SelretoColor InstantiateT()
        {
            // If using an item for the param, return a new instance of the colour value, in this case I'm using a blank color
            return new SelretoColor();
        }
        /// <summary>
        /// Only System.Drawing.Color is handled here. Anything else returns null and goes through
        /// CastFrom instead.
        /// </summary>
        protected override SelretoColor PreferredCast(object data)
        {
            if (data is Color)
            {
                return new SelretoColor((Color)data);
            }

            return null; // If the injected data doesn't match anything then return null

        }

        // This method dictates how the data is prompted to user for singular data if there is no data injected into the param.
        protected override GH_GetterResult Prompt_Singular(ref SelretoColor value)
        {
            // There is no prompt, so a colour comes only from a wire, a cast or the picker menu.
            return GH_GetterResult.cancel;
        }

        //This method dictates how the data is prompted to user for multiple data if there is no data injected into the param
        protected override GH_GetterResult Prompt_Plural(ref List<SelretoColor> value)
        {
            return GH_GetterResult.cancel;
        }

        protected override ToolStripMenuItem Menu_CustomSingleValueItem()
        {
            ToolStripMenuItem item = new ToolStripMenuItem("Colour");
            GH_ColourPicker colorPicker = new GH_ColourPicker();
            colorPicker.AllowNumericInput = false;
            if (PersistentDataCount > 0)
            {
                // The picker starts from the first stored colour. A null item shows transparent,
                // and no stored data shows white.
                GH_Colour c = PersistentData.get_FirstItem(true);
                if (c == null)
                {
                    colorPicker.Colour = System.Drawing.Color.Transparent;
                }
                else
                {
                    colorPicker.Colour = c.Value;
                }

            }
            else
            {
                colorPicker.Colour = System.Drawing.Color.White;
            }

            colorPicker.BackColor = SystemColors.Window;
            colorPicker.Width = 200;
            colorPicker.Height = colorPicker.DesiredHeight;
            colorPicker.ColourChanged += ColourPicker_ColourChanged;
            Menu_AppendCustomItem(item.DropDown, colorPicker);
            return item;
        }

        private void ColourPicker_ColourChanged(object sender, GH_ColourPickerEventArgs e)
        {
            // Undo is recorded only for the final pick, not for each intermediate drag step.
            if (!e.Intermediate)
            {
                RecordPersistentDataEvent("Set Colour");
            }

            // Every change, intermediate or not, replaces stored data with one colour whose source
            // is object.
            PersistentData.Clear();
            PersistentData.Append(new SelretoColor(e.Colour));
            OnObjectChanged(GH_ObjectEventType.PersistentData);

            // Only the final pick triggers a new solution.
            if (!e.Intermediate)
            {
                ExpireSolution(true);
            }
        }

        protected override void PrepareForPrompt()
        {
        }

        protected override void RecoverFromPrompt()
        {
        }

    }
}
