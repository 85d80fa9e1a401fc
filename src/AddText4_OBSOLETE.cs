/*
 * Builds a Rhino text entity from text, plane, size and font inputs and outputs it wrapped in a
 * SelretoText. The justification is not an input. It is a component field that is set from the
 * right-click menu, saved and restored with the definition, and read on each solve. Picking a
 * different menu entry records an undo step, changes the field and expires the solution so the
 * text is rebuilt.
 */
using System;
using Grasshopper.Kernel;
using Rhino.Geometry;
using GH_IO;
using Rhino;
using GH_IO.Serialization;
using Rhino.DocObjects;

namespace Selreto
{
    public class AddText4_OBSOLETE : GH_Component
    {
        /// <summary>
        /// Hidden exposure keeps the component off the toolbar, while definitions that already
        /// contain it still load it.
        /// </summary>
        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }

        protected override void AppendAdditionalComponentMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            // Each of the nine entries is checked when it matches the current mode. The label text
            // is later parsed as an enum name, so each label must match a TextJustification member
            // name exactly.
            Menu_AppendItem(menu, "BottomLeft", new EventHandler(Menu_Clicked), true, just_mode== TextJustification.BottomLeft);
            Menu_AppendItem(menu, "MiddleLeft", new EventHandler(Menu_Clicked), true, just_mode == TextJustification.MiddleLeft);
            Menu_AppendItem(menu, "TopLeft", new EventHandler(Menu_Clicked), true, just_mode == TextJustification.TopLeft);
            Menu_AppendItem(menu, "BottomCenter", new EventHandler(Menu_Clicked), true, just_mode == TextJustification.BottomCenter);
            Menu_AppendItem(menu, "MiddleCenter", new EventHandler(Menu_Clicked), true, just_mode == TextJustification.MiddleCenter);
            Menu_AppendItem(menu, "TopCenter", new EventHandler(Menu_Clicked), true, just_mode == TextJustification.TopCenter);
            Menu_AppendItem(menu, "BottomRight", new EventHandler(Menu_Clicked), true, just_mode == TextJustification.BottomRight);
            Menu_AppendItem(menu, "MiddleRight", new EventHandler(Menu_Clicked), true, just_mode == TextJustification.MiddleRight);
            Menu_AppendItem(menu, "TopRight", new EventHandler(Menu_Clicked), true, just_mode == TextJustification.TopRight);
        }

        private void Menu_Clicked(object sender, EventArgs e)
        {
            // A menu item's ToString returns its text. For example, "TopCenter" becomes
            // TextJustification.TopCenter through Enum.Parse.
            var menuItem = sender.ToString();
            var mode = (TextJustification)Enum.Parse(typeof(TextJustification), menuItem);
            // Picking the mode that is already active returns before any undo record or recompute
            // is made.
            if (just_mode == mode) return;
            // The undo record is taken before the field changes, so undoing restores the previous
            // mode.
            RecordUndoEvent(menuItem);

            just_mode = mode;

            ExpireSolution(true);
        }

        TextJustification just_mode = TextJustification.BottomLeft;

        public override bool Write(GH_IWriter writer)
        {
            // The mode is stored as its integer enum value under "JustificationMode", and Read
            // casts that integer back.
            writer.SetInt32("JustificationMode", (int)just_mode);
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            // If the key is absent, this fallback value is kept and cast to TextJustification as
            // is.
            int jm = 1;

            reader.TryGetInt32("JustificationMode", ref jm);

            just_mode = (TextJustification)jm;

            return base.Read(reader);
        }

        public AddText4_OBSOLETE() : base("Define Text", "Text", "Define text object. Right click for more options.", "Selreto", "04 Annotations") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Text", "T", "Text", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Plane", "P", "Plane for text placement", GH_ParamAccess.item);
            // Size defaults to 180 and Font to "Arial" when unconnected. The Optional flags below
            // make only these last two inputs skippable.
            pManager.AddNumberParameter("Size", "S", "Text size", GH_ParamAccess.item, 180);
            pManager.AddTextParameter("Font", "F", "Text font", GH_ParamAccess.item, "Arial");
            
            pManager[0].Optional = false;
            pManager[1].Optional = false;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Text", "T", "Text object  to be fed into the Selreto Bake component", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var doc = RhinoDoc.ActiveDoc;
            string text = null;
            // Text and plane are required; if either is missing, the solve ends without setting
            // any output.
            if (!DA.GetData("Text", ref text)) return;

            Plane plane = Plane.Unset;
            if (!DA.GetData("Plane", ref plane)) return;

            double size = 180;
            // The return value is ignored, so the local 180 remains if no size arrives.
            DA.GetData("Size", ref size);

            string font = string.Empty;
            DA.GetData("Font", ref font);

            // Justification comes from the menu-driven field, not from any input, so changing it
            // only takes effect through the expire in Menu_Clicked.
            var justificationMode = just_mode;

            var textEntity = new TextEntity
            {
                PlainText = text,
                Plane = plane,
                TextHeight = size,
                Font = new Font(font),
                Justification = justificationMode, 
            };


            var efText = new SelretoText(textEntity);

            if (textEntity != null)
            {
                DA.SetData(0, efText); }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Selreto.Properties.Resources.addText;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{09d1b43a-8b02-40f9-bc77-5cb67efa35cd}"); }
        }
    }
}
