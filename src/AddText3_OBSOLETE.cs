/*
 * Builds a Rhino text entity from a string, a placement plane, a height and a font name, and
 * outputs it wrapped in a SelretoText for the Selreto bake component. The justification is not an
 * input. It comes from a right-click menu that sets the just_mode field, and each change records
 * an undo event and re-solves the component. The field is also written to and read back from the
 * saved file, so the chosen justification survives a save and reopen.
 */
using System;

using Grasshopper.Kernel;
using Grasshopper;
using Rhino;
using Rhino.Geometry;
using System.Windows.Forms;
using Rhino.DocObjects;

namespace Selreto
{
    public class AddText3_OBSOLETE : GH_Component
    {
        /// <summary>
        /// Justification applied to every text this component outputs; it is changed only by the
        /// menu handler and by Read.
        /// </summary>
        private TextJustification just_mode = TextJustification.BottomLeft;

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        public AddText3_OBSOLETE() : base("Create Text", "Text",
                   "Create text or text dot object to send to Selreto bake component", "Selreto", "Annotations")
        { }

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {

            // Each entry's caption must match an enum name exactly, because the click handler
            // parses the caption back into a TextJustification; the entry equal to just_mode is
            // shown ticked.
            GH_DocumentObject.Menu_AppendItem(menu, "BottomLeft", Menu_Clicked, true, just_mode == TextJustification.BottomLeft);
            GH_DocumentObject.Menu_AppendItem(menu, "MiddleLeft", Menu_Clicked, true, just_mode == TextJustification.MiddleLeft);
            GH_DocumentObject.Menu_AppendItem(menu, "TopLeft", Menu_Clicked, true, just_mode == TextJustification.TopLeft);
            GH_DocumentObject.Menu_AppendItem(menu, "BottomCenter", Menu_Clicked, true, just_mode == TextJustification.BottomCenter);
            GH_DocumentObject.Menu_AppendItem(menu, "MiddleCenter", Menu_Clicked, true, just_mode == TextJustification.MiddleCenter);
            GH_DocumentObject.Menu_AppendItem(menu, "TopCenter", Menu_Clicked, true, just_mode == TextJustification.TopCenter);
            GH_DocumentObject.Menu_AppendItem(menu, "BottomRight", Menu_Clicked, true, just_mode == TextJustification.BottomRight);
            GH_DocumentObject.Menu_AppendItem(menu, "MiddleRight", Menu_Clicked, true, just_mode == TextJustification.MiddleRight);
            GH_DocumentObject.Menu_AppendItem(menu, "TopRight", Menu_Clicked, true, just_mode == TextJustification.TopRight);

        }

        private void Menu_Clicked(object sender, EventArgs e)
        {
            // The clicked item's string form is its caption, so the item labelled "TopLeft" parses
            // to TextJustification.TopLeft; a caption that is not an enum name would make
            // Enum.Parse throw.
            string text = sender.ToString();
            TextJustification mode = (TextJustification)Enum.Parse(typeof(TextJustification), text);

            // Clicking the already-ticked entry does nothing, so no empty undo step or extra
            // re-solve is produced.
            if (just_mode == mode)
                return;
            else
            {
                // The undo event is recorded before the field changes, so undoing restores the
                // previous justification; ExpireSolution(true) then re-runs the solution with the
                // new value.
                RecordUndoEvent(text);
                just_mode = mode;
                ExpireSolution(true);
            }
        }


        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Text", "T", "Text", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Plane", "P", "Plane for text placement", GH_ParamAccess.item, Plane.WorldXY);
            pManager.AddNumberParameter("Size", "S", "Text size", GH_ParamAccess.item, 180);
            pManager.AddTextParameter("Font", "F", "Text font", GH_ParamAccess.item, "Arial");
            // Plane, size and font fall back to their registered defaults (WorldXY, 180, Arial)
            // when left unconnected; only the text must be supplied.
            pManager[1].Optional = true; 
            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            // Added GenericParam to output to avoid loose differenciation of annotations input
            pManager.Register_GenericParam("Text", "G", "Text object  to be fed into the Selreto Bake component", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            //1. Inputs
            string text = null;
            // A missing text or plane ends the iteration with no output.
            if (!DA.GetData(0, ref text)) return;
            Plane plane = Plane.Unset;
            if (!DA.GetData(1, ref plane)) return;
            double size = 180;
            DA.GetData(2, ref size);
            string Font = string.Empty;
            DA.GetData(3, ref Font); // Font is optional
            TextJustification justification = just_mode;

            //2. Main algorithm
            TextEntity textEntity01 = new TextEntity()
            {
                PlainText = text,
                Plane = plane,
                TextHeight = size,
                Justification = justification,
                Font = new Rhino.DocObjects.Font(Font)
            };

            // The output is the SelretoText wrapper rather than the raw TextEntity.
            SelretoText rhtextEntity = new SelretoText(textEntity01) { };

            if (textEntity01 != null)
                DA.SetData(0, rhtextEntity);
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // The justification is stored as the enum's integer value and Read casts it straight
            // back, so the numeric values of TextJustification must stay stable for saved files to
            // reopen with the same setting.
            writer.SetInt32("JustificationMode", (int)just_mode);

            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {

            // When the file has no JustificationMode entry, TryGetInt32 leaves m at 1, and that
            // value is cast to the enum as it is.
            int m = 1;
            reader.TryGetInt32("JustificationMode", ref m);
            just_mode = (TextJustification)m;

            return base.Read(reader);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.addText;

        public override Guid ComponentGuid => new Guid("{e52dee75-00a3-42c0-952e-7806e7cab66d}");
    }
}
