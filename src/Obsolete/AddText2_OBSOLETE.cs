/*
 * Turns one text item per iteration into an object for a separate bake component. That object is
 * either a plain text carrying plane, size, justification and font, or a text dot at the plane
 * origin when the text-dot setting is on. Every item also becomes a Text3d stored in a list that
 * the viewport draws, and its box widens the clipping box; both are reset on the first iteration,
 * and the texts are disposed in ClearData. The justification lives in a field that the context
 * menu sets, with an undo record, and that Write and Read persist; the text-dot flag is kept with
 * SetValue and GetValue.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino.Display;
using Grasshopper.Kernel.Types;
using Grasshopper.GUI;
using Rhino.DocObjects;
using Grasshopper.GUI.Gradient;
using Rhino;
using System.Windows.Forms;
using System.Linq;
using Grasshopper.Kernel.Data;

namespace Selreto.Obsolete
{
    /// <summary>
    /// Hidden component that previews each input text as 3D text and outputs an SelretoText or,
    /// when the text-dot option is on, an SelretoTextDot for the Selreto bake component.
    /// </summary>
    public class AddText2_OBSOLETE : GH_Component
    {
        /// <summary>
        /// Gets the Exposure of the component.
        /// This controls where the element will show up in the toolbar panels.
        /// </summary>
        public override GH_Exposure Exposure
        {
            get
            {
                // Hidden exposure keeps the component out of the toolbar panels.
                return GH_Exposure.hidden;
            }
        }

        public override void ClearData()
        {
            // Text3d holds resources released by Dispose, so each preview is disposed before the
            // list is emptied; this runs ahead of a new solve, and SolveInstance then starts a
            // fresh list.
            base.ClearData();
            if (myPreviewTexts != null)
            {
                foreach (var item in myPreviewTexts)
                {
                    item.Dispose();
                }

                myPreviewTexts.Clear();
            }
        }

        /// <summary>
        /// Preview texts gathered over all iterations of one solve; the component owns them and
        /// disposes them in ClearData.
        /// </summary>
        private List<Text3d> myPreviewTexts = new List<Text3d>();
        /// <summary>
        /// Justification given to every output text; only the menu handlers and Read change it.
        /// </summary>
        private TextJustification just_mode = TextJustification.BottomLeft;

        /// <summary>
        /// Union of the boxes of all preview texts since iteration 0.
        /// </summary>
        private BoundingBox prevBoundingBox;

        public override bool IsPreviewCapable
        {
            get
            {
                return true;
            }
        }

        public override BoundingBox ClippingBox
        {
            get
            {
                return prevBoundingBox;
            }
        }

        /// <summary>
        /// Draws every stored preview text in the wire colour, or the selected colour when
        /// selected; a locked or empty component draws nothing.
        /// </summary>
        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            if (Locked)
            {
                return;
            }

            if (myPreviewTexts.Count.Equals(0))
            {
                return;
            }

            System.Drawing.Color wireCol = args.WireColour;

            if (Attributes.Selected)
            {
                wireCol = args.WireColour_Selected;
            }

            for (int i = 0; i <= myPreviewTexts.Count - 1; i++)
            {
                Text3d myText = myPreviewTexts[i];

                args.Display.Draw3dText(myText, wireCol);
            }
        }

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {

            // The check mark reads the stored flag, so it reflects the current text-dot state.
            GH_DocumentObject.Menu_AppendItem(menu, "Create text dot", new EventHandler(onAddTextDot), true, GetValue("TextDot", false)).ToolTipText = "When checked, a text dot will be created rather than a text object";

            GH_DocumentObject.Menu_AppendSeparator(menu);

            // Exactly one justification item is checked when the mode is one of these nine values.
            GH_DocumentObject.Menu_AppendItem(menu, "BottomLeft", new EventHandler(Menu_BottomLeftClicked), true, just_mode == TextJustification.BottomLeft);
            GH_DocumentObject.Menu_AppendItem(menu, "MiddleLeft", new EventHandler(Menu_MiddleLeftClicked), true, just_mode == TextJustification.MiddleLeft);
            GH_DocumentObject.Menu_AppendItem(menu, "TopLeft", new EventHandler(Menu_TopLeftClicked), true, just_mode == TextJustification.TopLeft);

            GH_DocumentObject.Menu_AppendItem(menu, "BottomCenter", new EventHandler(Menu_BottomCenterClicked), true, just_mode == TextJustification.BottomCenter);
            GH_DocumentObject.Menu_AppendItem(menu, "MiddleCenter", new EventHandler(Menu_MiddleCenterClicked), true, just_mode == TextJustification.MiddleCenter);
            GH_DocumentObject.Menu_AppendItem(menu, "TopCenter", new EventHandler(Menu_TopCenterClicked), true, just_mode == TextJustification.TopCenter);

            GH_DocumentObject.Menu_AppendItem(menu, "BottomRight", new EventHandler(Menu_BottomRightClicked), true, just_mode == TextJustification.BottomRight);
            GH_DocumentObject.Menu_AppendItem(menu, "MiddleRight", new EventHandler(Menu_MiddleRightClicked), true, just_mode == TextJustification.MiddleRight);
            GH_DocumentObject.Menu_AppendItem(menu, "TopRight", new EventHandler(Menu_TopRightClicked), true, just_mode == TextJustification.TopRight);
        }

        /// <summary>
        /// Picking the current mode does nothing, so no undo step or recompute is made. Otherwise
        /// the undo event is recorded before the field changes, so undo restores the old mode, and
        /// the solution is expired to rebuild the outputs; the other eight handlers follow the same
        /// steps.
        /// </summary>
        private void Menu_BottomLeftClicked(Object sender, EventArgs e)
        {
            if (just_mode == TextJustification.BottomLeft)
            {
                return;
            }

            RecordUndoEvent("BottomLeft");
            just_mode = TextJustification.BottomLeft;
            ExpireSolution(true);
        }

        private void Menu_MiddleLeftClicked(Object sender, EventArgs e)
        {
            if (just_mode == TextJustification.MiddleLeft)
            {
                return;
            }

            RecordUndoEvent("MiddleLeft");
            just_mode = TextJustification.MiddleLeft;
            ExpireSolution(true);
        }

        private void Menu_TopLeftClicked(Object sender, EventArgs e)
        {
            if (just_mode == TextJustification.TopLeft)
            {
                return;
            }

            RecordUndoEvent("TopLeft");
            just_mode = TextJustification.TopLeft;
            ExpireSolution(true);
        }

        private void Menu_BottomCenterClicked(Object sender, EventArgs e)
        {
            if (just_mode == TextJustification.BottomCenter)
            {
                return;
            }

            RecordUndoEvent("BottomCenter");
            just_mode = TextJustification.BottomCenter;
            ExpireSolution(true);
        }

        private void Menu_MiddleCenterClicked(Object sender, EventArgs e)
        {
            if (just_mode == TextJustification.MiddleCenter)
            {
                return;
            }

            RecordUndoEvent("MiddleCenter");
            just_mode = TextJustification.MiddleCenter;
            ExpireSolution(true);
        }

        private void Menu_TopCenterClicked(Object sender, EventArgs e)
        {
            if (just_mode == TextJustification.TopCenter)
            {
                return;
            }

            RecordUndoEvent("TopCenter");
            just_mode = TextJustification.TopCenter;
            ExpireSolution(true);
        }

        private void Menu_BottomRightClicked(Object sender, EventArgs e)
        {
            if (just_mode == TextJustification.BottomRight)
            {
                return;
            }

            RecordUndoEvent("BottomRight");
            just_mode = TextJustification.BottomRight;
            ExpireSolution(true);
        }

        private void Menu_MiddleRightClicked(Object sender, EventArgs e)
        {
            if (just_mode == TextJustification.MiddleRight)
            {
                return;
            }

            RecordUndoEvent("MiddleRight");
            just_mode = TextJustification.MiddleRight;
            ExpireSolution(true);
        }

        private void Menu_TopRightClicked(Object sender, EventArgs e)
        {
            if (just_mode == TextJustification.TopRight)
            {
                return;
            }

            RecordUndoEvent("TopRight");
            just_mode = TextJustification.TopRight;
            ExpireSolution(true);
        }

        /// <summary>
        /// Flips the stored flag and recomputes; unlike the justification handlers, it records no
        /// undo event.
        /// </summary>
        private void onAddTextDot(object sender, EventArgs e)
        {
            SetValue("TextDot", !GetValue("TextDot", false));
            ExpireSolution(true);
        }

        public AddText2_OBSOLETE()
          : base("Create Text (Dot)", "Text(dot)", "Create text or text dot object to send to Selreto bake component", "Selreto", "Z_Obsolete")
        {
        }

        /// <summary>
        /// Only Text is required; plane, size and font fall back to WorldXY, 180 and Arial when
        /// left empty.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Text", "T", "Text", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Plane", "P", "Plane for text placement", GH_ParamAccess.item, Plane.WorldXY);
            pManager.AddNumberParameter("Size", "S", "Text size", GH_ParamAccess.item, 180);
            pManager.AddTextParameter("Font", "F", "Text font", GH_ParamAccess.item, "Arial");

            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // A single generic output carries either kind of object.
            pManager.Register_GenericParam("Text", "G", "Text object  to be fed into the Selreto Bake component", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {

            // Only the first iteration resets the preview list and box, so each later item adds to
            // them.
            if (DA.Iteration == 0)
            {
                prevBoundingBox = BoundingBox.Empty;
                myPreviewTexts = new List<Text3d>();
            }

            string myText = null;

            // A missing text ends this iteration with no preview and no output.
            if (!DA.GetData(0, ref myText))
            {
                return;
            }

            Plane myPlane = Plane.Unset;

            // If no plane can be read, the item is dropped before any preview is made.
            if (!DA.GetData(1, ref myPlane))
            {
                return;
            }

            double myHeight = 180;

            DA.GetData(2, ref myHeight);

            string myFontName = string.Empty;
            DA.GetData(3, ref myFontName);
            // This font is used only to read its face name for the preview.
            Rhino.DocObjects.Font myFont = new Rhino.DocObjects.Font(myFontName);



            // A preview is added for every item, including those output as text dots.
            Text3d myPreviewText = new Text3d(myText, myPlane, myHeight);
            myPreviewText.FontFace = myFont.FaceName;
            myPreviewTexts.Add(myPreviewText);
            prevBoundingBox.Union(myPreviewText.BoundingBox);

            if (GetValue("TextDot", false))
            {
                // The dot uses only the text and the plane origin, ignoring size, font and
                // justification; an invalid dot leaves the output empty.
                SelretoTextDot myTextDot = new SelretoTextDot(myText, myPlane.Origin);

                if (myTextDot.IsValid)
                {
                    DA.SetData(0, myTextDot);
                }

                return;
            }



            TextJustification just_Mode = TextJustification.None;

            // The stored justification is copied into the text built below.
            just_Mode = just_mode;

            SelretoText mySelretoText = new SelretoText();


            mySelretoText.PlainText = myText;
            mySelretoText.Plane = myPlane;
            mySelretoText.TextHeight = myHeight;
            mySelretoText.Justification = just_Mode;
            mySelretoText.Font = new Rhino.DocObjects.Font(myFontName);




            if (mySelretoText != null)
            {
                DA.SetData(0, mySelretoText);
            }



        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // The enum is stored as an integer under JustificationMode, and Read casts it back.
            writer.SetInt32("JustificationMode", (int)just_mode);

            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            //set the default value first before accessing it
            int mode = 1;
            // When the file lacks the key, mode keeps its starting value of 1 before the cast; the
            // field is restored before base.Read reads the rest.
            reader.TryGetInt32("JustificationMode", ref mode);
            just_mode = (TextJustification)mode;

            return base.Read(reader);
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
            get { return new Guid("{ad7ced4e-b2de-44be-9680-a410c2406084}"); }
        }
    }
}
