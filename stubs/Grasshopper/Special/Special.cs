// Stand-in for Grasshopper's SDK: value lists, buttons and panels, which output their own data when solved.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.GUI.Canvas;

namespace Grasshopper.Kernel.Special
{
    public enum GH_ValueListMode { CheckList, DropDown, Sequence, Cycle }

    // The expression is evaluated plainly: "quoted" gives text, numbers give GH_Number, true/false GH_Boolean,
    // anything else its text.
    public class GH_ValueListItem
    {
        public GH_ValueListItem(string name, string expression) { Name = name; Expression = expression; }
        public string Name { get; set; }
        public string Expression { get; set; }
        public bool Selected { get; set; }
        public IGH_Goo Value
        {
            get
            {
                string e = (Expression ?? string.Empty).Trim();
                if (e.Length >= 2 && e.StartsWith("\"") && e.EndsWith("\"")) return new GH_String(e.Substring(1, e.Length - 2));
                double d;
                // An expression such as 1+2 is not quoted, not a number and not a boolean, so here
                // it comes out as the text "1+2", whereas Grasshopper evaluates value list
                // expressions and would give the number 3.
                if (double.TryParse(e, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return new GH_Number(d);
                bool b;
                if (bool.TryParse(e, out b)) return new GH_Boolean(b);
                return new GH_String(e);
            }
        }
        public override string ToString() { return Name; }
    }

    public class GH_ValueList : GH_Param<IGH_Goo>
    {
        readonly List<GH_ValueListItem> m_items = new List<GH_ValueListItem>();

        public GH_ValueList() : base(new GH_InstanceDescription("Value List", "List", "Provides a list of preset values to choose from", "Params", "Input"))
        {
            m_items.Add(new GH_ValueListItem("One", "1"));
            m_items.Add(new GH_ValueListItem("Two", "2"));
            m_items.Add(new GH_ValueListItem("Three", "3"));
            m_items.Add(new GH_ValueListItem("Four", "4"));
            m_items[0].Selected = true;
        }

        public override Guid ComponentGuid { get { return new Guid("00027467-0d24-4fa7-b178-8dc0ac5f42ec"); } }
        public List<GH_ValueListItem> ListItems { get { return m_items; } }
        public GH_ValueListMode ListMode { get; set; } = GH_ValueListMode.DropDown;

        public List<GH_ValueListItem> SelectedItems { get { return m_items.Where(i => i.Selected).ToList(); } }

        // Selects only this item.
        public void SelectItem(int index)
        {
            if (index < 0 || index >= m_items.Count) return;
            for (int i = 0; i < m_items.Count; i++) m_items[i].Selected = i == index;
            ExpireSolution(false);
        }

        // In a check list the item flips; in the other modes it becomes the only selected one.
        public void ToggleItem(int index)
        {
            if (index < 0 || index >= m_items.Count) return;
            if (ListMode == GH_ValueListMode.CheckList) { m_items[index].Selected = !m_items[index].Selected; ExpireSolution(false); }
            else SelectItem(index);
        }

        public override void CreateAttributes() { m_attributes = new GH_ValueListAttributes(this); }

        // A check list outputs every selected value, the other modes the first selected (or the first item).
        protected override void CollectVolatileData_Custom()
        {
            var path = new GH_Path(0);
            m_data.EnsureBranch(path);
            if (ListMode == GH_ValueListMode.CheckList)
            {
                foreach (var item in SelectedItems) m_data.Append(item.Value, path);
                return;
            }
            var sel = m_items.FirstOrDefault(i => i.Selected) ?? m_items.FirstOrDefault();
            if (sel != null) m_data.Append(sel.Value, path);
        }

        public override bool Write(GH_IWriter writer)
        {
            base.Write(writer);
            writer.SetInt32("ListMode", (int)ListMode);
            writer.SetInt32("ListCount", m_items.Count);
            for (int i = 0; i < m_items.Count; i++)
            {
                var c = writer.CreateChunk("ListItem", i);
                c.SetString("Name", m_items[i].Name);
                c.SetString("Expression", m_items[i].Expression);
                c.SetBoolean("Selected", m_items[i].Selected);
            }
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            base.Read(reader);
            int mode = 0;
            if (reader.TryGetInt32("ListMode", ref mode)) ListMode = (GH_ValueListMode)mode;
            int n = 0;
            if (!reader.TryGetInt32("ListCount", ref n)) return true;
            m_items.Clear();
            for (int i = 0; i < n; i++)
            {
                var c = reader.FindChunk("ListItem", i);
                if (c == null) continue;
                m_items.Add(new GH_ValueListItem(c.GetString("Name"), c.GetString("Expression")) { Selected = c.GetBoolean("Selected") });
            }
            return true;
        }
    }

    // Outputs true while pressed, false otherwise.
    public class GH_ButtonObject : GH_Param<GH_Boolean>
    {
        public GH_ButtonObject() : base(new GH_InstanceDescription("Button", "Button", "Button object with two values", "Params", "Input")) { }
        public override Guid ComponentGuid { get { return new Guid("a8b97322-2d53-47cd-905e-b932c3ccd74e"); } }
        public bool ButtonDown { get; set; }
        public override void CreateAttributes() { m_attributes = new GH_ButtonObjectAttributes(this); }
        protected override void CollectVolatileData_Custom()
        {
            m_data.Append(new GH_Boolean(ButtonDown), new GH_Path(0));
        }
    }

    // A left press inside the box holds the button down and solves; releasing lets it up and solves again.
    public class GH_ButtonObjectAttributes : GH_FloatingParamAttributes
    {
        public GH_ButtonObjectAttributes(GH_ButtonObject owner) : base(owner) { }
        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button != MouseButtons.Left || !Bounds.Contains(e.CanvasLocation)) return base.RespondToMouseDown(sender, e);
            ((GH_ButtonObject)Owner).ButtonDown = true;
            Owner.ExpireSolution(true);
            return GH_ObjectResponse.Capture;
        }
        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            var button = (GH_ButtonObject)Owner;
            if (!button.ButtonDown) return base.RespondToMouseUp(sender, e);
            button.ButtonDown = false;
            Owner.ExpireSolution(true);
            return GH_ObjectResponse.Release;
        }
    }

    // Outputs its text as one item, or passes on its sources' data as text when wired.
    public class GH_Panel : GH_Param<GH_String>
    {
        public GH_Panel() : base(new GH_InstanceDescription("Panel", "", "A panel for custom notes and text values", "Params", "Input")) { }
        public override Guid ComponentGuid { get { return new Guid("59e0b89a-e487-49f8-bab8-b5bab16be14c"); } }
        public string UserText { get; private set; } = string.Empty;
        public void SetUserText(string text)
        {
            UserText = text ?? string.Empty;
            ExpireSolution(false);
        }
        protected override void CollectVolatileData_Custom()
        {
            m_data.Append(new GH_String(UserText), new GH_Path(0));
        }
        public override bool Write(GH_IWriter writer)
        {
            base.Write(writer);
            writer.SetString("UserText", UserText);
            return true;
        }
        public override bool Read(GH_IReader reader)
        {
            base.Read(reader);
            string t = null;
            if (reader.TryGetString("UserText", ref t)) UserText = t;
            return true;
        }
    }
}
