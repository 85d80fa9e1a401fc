/*
 * Bakes text objects or text dots into the active Rhino document from Grasshopper data trees, but
 * only while the Bake input is true. SolveInstance walks the branches of the Plane tree. It pairs
 * each branch and item with text, size, font and attribute data from the other trees by wrapping
 * indices with modulo. Each baked object can get attributes, a layer and a material through
 * FrontUTFunctions, a nickname user string, and membership in a per-branch group. The
 * justification mode and the dot-or-text choice are component state set by the context menu
 * handlers, and Write and Read save and restore only the justification.
 */
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Selreto.Obsolete
{
    /// <summary>
    /// The component has no outputs; its only effects are the objects it adds to and removes from
    /// the Rhino document.
    /// </summary>
    public class AddText_OBSOLETE : GH_Component
    {

        public AddText_OBSOLETE()
          : base("Add Text (Dot) [OBSOLETE]", "AddText(dot)",
              "Add text or text dot to Rhino document",
              "Selreto", "Annotations")
        {
            // Text mode is the starting state, and Read does not restore this flag, so a component
            // loaded from a file also starts in text mode.
            addTextDot = false;
        }
        /// <summary>
        /// Hidden exposure keeps the component off the toolbar, while existing definitions that
        /// contain it are still matched by ComponentGuid.
        /// </summary>
        public override GH_Exposure Exposure { get { return GH_Exposure.hidden; } }
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Text", "T", "Text to bake to Rhino document", GH_ParamAccess.tree);
            pManager.AddPlaneParameter("Plane", "P", "Plane for text placement", GH_ParamAccess.tree, (Rhino.Geometry.Plane.WorldXY));
            pManager.AddNumberParameter("Size", "S", "Text size", GH_ParamAccess.tree, 180.0);
            pManager.AddTextParameter("Font", "F", "Text font", GH_ParamAccess.tree, "Arial");
            pManager.AddGenericParameter("Attributes", "A", "Attributes to assign to baked text", GH_ParamAccess.tree);
            pManager.AddTextParameter("Nickname", "N", "Specify this name for the component to be compatible with Grasshopper Geometry Cache. Also lets you delete all objects that were previously baked with the same Nickname", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Bake", "B", "Activate. Bake all text to Rhino", GH_ParamAccess.item, false);
            // Indices 1 to 5 are Plane, Size, Font, Attributes and Nickname. Text and Bake stay
            // required, and Bake defaults to false, so nothing bakes until it is switched on.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {

        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {

            //initializing data
            bool bakeit = false;
            // Bake is read before any tree is collected, so ordinary recomputes touch neither the
            // inputs nor the document unless Bake is true.
            if (!DA.GetData("Bake", ref bakeit)) { return; }
            if (!bakeit) { return; }
            // All objects go to whichever document is active when the solution runs.
            RhinoDoc actDoc = RhinoDoc.ActiveDoc;

            //list of text:
            GH_Structure<GH_String> text_tree = new GH_Structure<GH_String>();
            GH_Structure<GH_Plane> plane_tree = new GH_Structure<GH_Plane>();
            GH_Structure<GH_Number> sizes_tree = new GH_Structure<GH_Number>();
            GH_Structure<GH_String> fonts_tree = new GH_Structure<GH_String>();

            if (!DA.GetDataTree("Text", out text_tree)) { return; }
            // Every input tree is simplified the same way, because branches are paired below by
            // their index in the tree and not by matching path names.
            text_tree.Simplify(GH_SimplificationMode.CollapseAllOverlaps);
            if (!DA.GetDataTree("Plane", out plane_tree)) { return; }
            plane_tree.Simplify(GH_SimplificationMode.CollapseAllOverlaps);
            // Size and Font have defaults (180 and Arial), so their return values are not checked.
            DA.GetDataTree("Size", out sizes_tree);
            sizes_tree.Simplify(GH_SimplificationMode.CollapseAllOverlaps);
            DA.GetDataTree("Font", out fonts_tree);
            fonts_tree.Simplify(GH_SimplificationMode.CollapseAllOverlaps);


            GH_Structure<IGH_Goo> attr_tree = new GH_Structure<IGH_Goo>();
            // An unconnected Attributes input leaves an empty tree. A tree with more than one item
            // whose branch count differs from the Plane tree only raises a warning, and baking
            // continues with wrapped indices.
            if (!DA.GetDataTree("Attributes", out attr_tree))
            {
                attr_tree = new GH_Structure<IGH_Goo>();
            }
            else if ((attr_tree.DataCount > 1) && (attr_tree.Branches.Count != plane_tree.Branches.Count))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The Attribute Data Tree does not match the Objects Data Tree. Attributes are not assigned as expected");
            }
            attr_tree.Simplify(GH_SimplificationMode.CollapseAllOverlaps);

            GH_String nickname = new GH_String();
            DA.GetData("Nickname", ref nickname);
            string nick_str = nickname.Value;

            //Geometry Cache Test
            bool obj_to_be_deleted = false;
            // A non-empty nickname turns on deletion of earlier bakes. getObjectsToBeDeleted
            // receives the flag by reference and builds its list now, before this run adds
            // anything.
            if (String.IsNullOrEmpty(nick_str))
            {
                obj_to_be_deleted = false;
            }
            else
            {
                obj_to_be_deleted = true;
            }
            List<RhinoObject> objects_to_delete = new List<RhinoObject>();
            objects_to_delete = FrontUTFunctions.getObjectsToBeDeleted(nick_str, ref obj_to_be_deleted, ref actDoc);

            //check for empty trees
            if (plane_tree.DataCount.Equals(0)) { return; }


            //Iterate Tree:
            IList<GH_Path> paths = plane_tree.Paths;
            // Branches follow the Plane tree, and each other tree is indexed by h modulo its own
            // branch count, so shorter trees repeat. With 3 plane branches and 2 text branches, h
            // = 0, 1, 2 reads text branches 0, 1, 0.
            for (int h = 0; h <= (paths.Count - 1); h++)
            {
                GH_Path a_path = paths[h];
                // With no text data at all, every branch is skipped.
                if (text_tree.DataCount.Equals(0)) { continue; }
                List<GH_String> data_here = text_tree.get_DataList((h % text_tree.PathCount));

                List<GH_Plane> planes_data = new List<GH_Plane>();
                if (!plane_tree.DataCount.Equals(0))
                {
                    planes_data = plane_tree.get_DataList((h % plane_tree.PathCount));
                }
                List<GH_Number> sizes_data = new List<GH_Number>();
                if (!sizes_tree.DataCount.Equals(0))
                {
                    sizes_data = sizes_tree.get_DataList((h % sizes_tree.PathCount));
                }
                List<GH_String> fonts_data = new List<GH_String>();
                if (!fonts_tree.DataCount.Equals(0))
                {
                    fonts_data = fonts_tree.get_DataList((h % fonts_tree.PathCount));
                }

                List<IGH_Goo> attr_data = new List<IGH_Goo>();
                if (!attr_tree.DataCount.Equals(0))
                {
                    attr_data = attr_tree.get_DataList((h % attr_tree.PathCount));
                }

                int groupIDX = -1;
                // A branch with two or more texts gets a new group so its objects select together.
                // A single text stays ungrouped, with groupIDX left at -1.
                if (data_here.Count > 1)
                {
                    groupIDX = actDoc.Groups.Add();
                }

                // Items are counted by the text branch, while planes, sizes, fonts and attributes
                // wrap with i modulo their own counts, so a one-item list applies to every text in
                // the branch.
                for (int i = 0; i <= (data_here.Count - 1); i++)
                {
                    //text
                    string txt = null;
                    // A null text item throws when Value is read and is skipped by the catch, so
                    // no object is made for that index.
                    try
                    {
                        txt = data_here[(i % data_here.Count)].Value;
                    }
                    catch (Exception)
                    {
                        continue;
                    }

                    //plane
                    Rhino.Geometry.Plane plane;
                    // An empty plane branch (i % 0 throws DivideByZeroException) or a null plane
                    // item falls back to the world XY plane.
                    try
                    {
                        plane = planes_data[(i % planes_data.Count)].Value;
                    }
                    catch (Exception)
                    {
                        plane = Rhino.Geometry.Plane.WorldXY;
                    }

                    //size
                    double size = sizes_data[(i % sizes_data.Count)].Value;

                    //font
                    string font = fonts_data[(i % fonts_data.Count)].Value;

                    //attributes
                    SelretoAttributes att = new SelretoAttributes();

                    if (!attr_data.Count.Equals(0) && (attr_data[(i % attr_data.Count)] != null))
                    {
                        // The incoming item is duplicated and cast into att. Then layer and
                        // material are set up through FrontUTFunctions, which take att by
                        // reference.
                        attr_data[(i % attr_data.Count)].Duplicate().CastTo(out att);

                        //creating layer
                        FrontUTFunctions.addLayer(ref att, actDoc);

                        //creating material
                        FrontUTFunctions.addMaterial(ref att, actDoc);
                    }

                    //nicks
                    if (!String.IsNullOrEmpty(nick_str))
                    {
                        string nick_id_tag = FrontUTFunctions.nickTag(nick_str);
                        // The value records the Plane-tree path and the item index, so each object
                        // from one nickname gets its own tag. For example, path {0;1} with i = 2
                        // gives "{0;1}(2)".
                        string nick_value = a_path + "(" + i.ToString() + ")";
                        if (!String.IsNullOrEmpty(nick_id_tag) & !String.IsNullOrEmpty(nick_value))
                        {
                            att.SetUserString(nick_id_tag, nick_value);
                        }
                    }

                    // A font that is not installed on this machine falls back to Arial, and the
                    // list of face names is rebuilt for every text item.
                    if (!(new List<string>(Rhino.DocObjects.Font.AvailableFontFaceNames()).Contains(font)))
                    {
                        font = "Arial";
                    }

                    Guid addedId;
                    // Dots use only the text, the plane origin and the attributes; size, font,
                    // plane orientation and justification are ignored in this mode.
                    if (addTextDot)
                    {
                        addedId = actDoc.Objects.AddTextDot(txt, plane.Origin, att);
                    }
                    else
                    {
                        TextJustification just = just_mode;
                        // Bold and italic are always off, and the justification comes from the
                        // menu state.
                        addedId = actDoc.Objects.AddText(txt, plane, size, font, false, false, just, att);
                    }

                    if (!groupIDX.Equals(-1))
                    {
                        actDoc.Groups.AddToGroup(groupIDX, addedId);
                    }

                    // Every new object, dot or text, is passed to dealWithGB with its attributes
                    // after grouping.
                    FrontUTFunctions.dealWithGB(addedId, att, actDoc, false);

                }
            }

            // Deletion runs last, so objects from the earlier bake are removed only after this
            // run's objects exist.
            if (obj_to_be_deleted)
            {
                FrontUTFunctions.deleteObjects(objects_to_delete, ref actDoc);
            }

        }
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // Justification is stored as its integer enum value under "JustificationMode"; the
            // text-dot flag is not written.
            int just_writer = (int)just_mode;
            writer.SetInt32("JustificationMode", just_writer);
            return base.Write(writer);
        }
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // Files without the key leave 1, cast to TextJustification, in place of the
            // MiddleCenter field default.
            int just_reader = 1;
            reader.TryGetInt32("JustificationMode", ref just_reader);
            just_mode = (Rhino.Geometry.TextJustification)just_reader;
            return base.Read(reader);
        }
        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            // Each entry shows as checked when it matches the current state. Justification entries
            // stay enabled in dot mode even though AddTextDot ignores them.
            Menu_AppendItem(menu, "Create text dot", onAddTextDot, true, addTextDot).ToolTipText = "When checked, a text dot will be created rather than a text object";
            Menu_AppendSeparator(menu);
            Menu_AppendItem(menu, "BottomLeft", Menu_BottomLeftClicked, true, (just_mode == TextJustification.BottomLeft));
            Menu_AppendItem(menu, "MiddleLeft", Menu_MiddleLeftClicked, true, (just_mode == TextJustification.MiddleLeft));
            Menu_AppendItem(menu, "TopLeft", Menu_TopLeftClicked, true, (just_mode == TextJustification.TopLeft));
            Menu_AppendItem(menu, "BottomCenter", Menu_BottomCenterClicked, true, (just_mode == TextJustification.BottomCenter));
            Menu_AppendItem(menu, "MiddleCenter", Menu_MiddleCenterClicked, true, (just_mode == TextJustification.MiddleCenter));
            Menu_AppendItem(menu, "TopCenter", Menu_TopCenterClicked, true, (just_mode == TextJustification.TopCenter));
            Menu_AppendItem(menu, "BottomRight", Menu_BottomRightClicked, true, (just_mode == TextJustification.BottomRight));
            Menu_AppendItem(menu, "MiddleRight", Menu_MiddleRightClicked, true, (just_mode == TextJustification.MiddleRight));
            Menu_AppendItem(menu, "TopRight", Menu_TopRightClicked, true, (just_mode == TextJustification.TopRight));
        }
        void onAddTextDot(Object sender, EventArgs e)
        {
            // Undo is recorded before the flip, so undoing restores the previous mode.
            // ExpireSolution(true) recomputes, which bakes again only if Bake is true.
            RecordUndoEvent("Text Dot Filter");
            addTextDot = !addTextDot;
            ExpireSolution(true);
        }
        void Menu_BottomLeftClicked(Object sender, EventArgs e)
        {
            // Choosing the justification already active returns early, which avoids an empty undo
            // entry and a recompute that could bake again. The other eight handlers follow the
            // same pattern.
            if (just_mode == TextJustification.BottomLeft) { return; }
            RecordUndoEvent("BottomLeft");
            just_mode = TextJustification.BottomLeft;
            this.ExpireSolution(true);
        }
        void Menu_MiddleLeftClicked(Object sender, EventArgs e)
        {
            if (just_mode == TextJustification.MiddleLeft) { return; }
            RecordUndoEvent("MiddleLeft");
            just_mode = TextJustification.MiddleLeft;
            this.ExpireSolution(true);
        }
        void Menu_TopLeftClicked(Object sender, EventArgs e)
        {
            if (just_mode == TextJustification.TopLeft) { return; }
            RecordUndoEvent("TopLeft");
            just_mode = TextJustification.TopLeft;
            this.ExpireSolution(true);
        }
        void Menu_BottomCenterClicked(Object sender, EventArgs e)
        {
            if (just_mode == TextJustification.BottomCenter) { return; }
            RecordUndoEvent("BottomCenter");
            just_mode = TextJustification.BottomCenter;
            this.ExpireSolution(true);
        }
        void Menu_MiddleCenterClicked(Object sender, EventArgs e)
        {
            if (just_mode == TextJustification.MiddleCenter) { return; }
            RecordUndoEvent("MiddleCenter");
            just_mode = TextJustification.MiddleCenter;
            this.ExpireSolution(true);
        }
        void Menu_TopCenterClicked(Object sender, EventArgs e)
        {
            if (just_mode == TextJustification.TopCenter) { return; }
            RecordUndoEvent("TopCenter");
            just_mode = TextJustification.TopCenter;
            this.ExpireSolution(true);
        }
        void Menu_BottomRightClicked(Object sender, EventArgs e)
        {
            if (just_mode == TextJustification.BottomRight) { return; }
            RecordUndoEvent("BottomRight");
            just_mode = TextJustification.BottomRight;
            this.ExpireSolution(true);
        }
        void Menu_MiddleRightClicked(Object sender, EventArgs e)
        {
            if (just_mode == TextJustification.MiddleRight) { return; }
            RecordUndoEvent("MiddleRight");
            just_mode = TextJustification.MiddleRight;
            this.ExpireSolution(true);
        }
        void Menu_TopRightClicked(Object sender, EventArgs e)
        {
            if (just_mode == TextJustification.TopRight) { return; }
            RecordUndoEvent("TopRight");
            just_mode = TextJustification.TopRight;
            this.ExpireSolution(true);
        }
        /// <summary>
        /// Menu-controlled justification passed to AddText and persisted through Write and Read.
        /// </summary>
        TextJustification just_mode = TextJustification.MiddleCenter;
        /// <summary>
        /// Chooses AddTextDot over AddText in SolveInstance and is flipped only by onAddTextDot.
        /// </summary>
        private bool addTextDot;

        protected override Bitmap Icon
        {
            get
            {
                return Properties.Resources.addText;
            }
        }

        public override Guid ComponentGuid
        {
            // This GUID identifies the component in saved definitions; changing it stops existing
            // files from finding it.
            get { return new System.Guid("{f3ce8c9a-a185-4f2a-bdaf-9b29061b6458}"); }
        }
    }
}
