// Stand-in for Grasshopper's SDK: object attributes (layout boxes and mouse handling; rendering draws nothing).
using System;
using System.Drawing;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;

namespace Grasshopper.Kernel.Attributes
{
    public abstract class GH_Attributes<T> : IGH_Attributes where T : class, IGH_DocumentObject
    {
        protected GH_Attributes(T owner) { Owner = owner; }

        public T Owner { get; private set; }
        public IGH_DocumentObject DocObject { get { return Owner; } }
        public IGH_Attributes Parent { get; set; }
        public virtual PointF Pivot { get; set; }
        public virtual RectangleF Bounds { get; set; }
        public virtual bool Selected { get; set; }

        public virtual void ExpireLayout() { }
        public virtual void PerformLayout() { Layout(); }
        // Centres the box on the pivot, keeping its size (50 x 20 when it has none); derived attributes size it further.
        protected virtual void Layout()
        {
            float w = Bounds.Width > 0 ? Bounds.Width : 50, h = Bounds.Height > 0 ? Bounds.Height : 20;
            Bounds = new RectangleF(Pivot.X - w / 2, Pivot.Y - h / 2, w, h);
        }

        protected virtual void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel) { }

        public virtual GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e) { return GH_ObjectResponse.Ignore; }
        public virtual GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e) { return GH_ObjectResponse.Ignore; }
        public virtual GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e) { return GH_ObjectResponse.Ignore; }
    }

    // Component box: 60 wide with 20 per row of the larger side, from the pivot; params stack at its left and right.
    public class GH_ComponentAttributes : GH_Attributes<IGH_Component>
    {
        public GH_ComponentAttributes(IGH_Component owner) : base(owner) { }

        protected override void Layout()
        {
            int rows = Math.Max(1, Math.Max(Owner.Params.Input.Count, Owner.Params.Output.Count));
            float h = rows * 20f;
            var box = new RectangleF(Pivot.X - 30, Pivot.Y - h / 2, 60, h);
            LayoutSide(Owner.Params.Input, box.Left - 50, box.Top);
            LayoutSide(Owner.Params.Output, box.Right, box.Top);
            Bounds = box;
        }

        private void LayoutSide(System.Collections.Generic.IList<IGH_Param> ps, float x, float top)
        {
            for (int i = 0; i < ps.Count; i++)
            {
                if (ps[i].Attributes == null) continue;
                ps[i].Attributes.Pivot = new PointF(x + 25, top + i * 20 + 10);
                ps[i].Attributes.Bounds = new RectangleF(x, top + i * 20, 50, 20);
            }
        }
    }

    public class GH_LinkedParamAttributes : GH_Attributes<IGH_Param>
    {
        public GH_LinkedParamAttributes(IGH_Param owner, IGH_Attributes parent) : base(owner) { Parent = parent; }
    }

    public class GH_FloatingParamAttributes : GH_Attributes<IGH_Param>
    {
        public GH_FloatingParamAttributes(IGH_Param owner) : base(owner) { }
    }
}

namespace Grasshopper.Kernel.Special
{
    using Grasshopper.Kernel.Attributes;

    // Value list box: wide enough for the longest item name, 20 high per row (a check list shows every item).
    public class GH_ValueListAttributes : GH_Attributes<GH_ValueList>
    {
        public GH_ValueListAttributes(GH_ValueList owner) : base(owner) { }
        protected override void Layout()
        {
            int rows = Owner.ListMode == GH_ValueListMode.CheckList ? Math.Max(1, Owner.ListItems.Count) : 1;
            int longest = 0;
            foreach (var item in Owner.ListItems) longest = Math.Max(longest, (item.Name ?? "").Length);
            Bounds = new RectangleF(Pivot.X, Pivot.Y, Math.Max(80, 40 + 7 * longest), 20 * rows);
        }
    }
}
