/*
 * Adds a pressable button to Grasshopper canvas objects in two forms: a strip under a component's
 * body, and a floating parameter drawn entirely as a button. Both follow one cycle. A left press
 * inside the button sets a pressed flag, expires the owner's solution so a new one runs while the
 * flag is set, and captures the mouse. The matching release clears the flag and releases the
 * mouse. The component form keeps the flag on the attributes, the parameter form on its
 * Param_BakeButton owner.
 */
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;

namespace Selreto
{
    /// <summary>
    /// Component attributes with a button under the body. Activate is true from the press of the
    /// button, through the solution that the press starts, until the release.
    /// </summary>
    public class AttributesButton : GH_ComponentAttributes
    {
        private readonly string _label;
        /// <summary>
        /// Set by Layout and read by Render and the mouse handlers, so a press is only tested
        /// against the button once the object has been laid out.
        /// </summary>
        private RectangleF _buttonBounds;

        public AttributesButton(GH_Component owner, string label) : base(owner)
        {
            _label = label;
        }

        public bool Activate { get; private set; }

        /// <summary>
        /// The body from the base layout grows 22 units, and the button sits 2 in from each side
        /// and 2 above the new bottom. A 60 x 40 body at (0,0) becomes 60 x 62, with the button at
        /// (2,42), 56 x 18.
        /// </summary>
        protected override void Layout()
        {
            base.Layout();
            RectangleF body = Bounds;
            body.Height += 22;
            _buttonBounds = new RectangleF(body.X + 2, body.Bottom - 20, body.Width - 4, 18);
            Bounds = body;
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            base.Render(canvas, graphics, channel);
            // The button is drawn only on the objects channel, grey while pressed and black
            // otherwise.
            if (channel != GH_CanvasChannel.Objects) return;
            using (GH_Capsule button = GH_Capsule.CreateTextCapsule(_buttonBounds, _buttonBounds, Activate ? GH_Palette.Grey : GH_Palette.Black, _label, 2, 0))
            {
                button.Render(graphics, Selected, Owner.Locked, false);
            }
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button == MouseButtons.Left && _buttonBounds.Contains(e.CanvasLocation))
            {
                // The flag is set before expiring, so the solution started by ExpireSolution(true)
                // already sees it pressed. Capture routes the matching mouse-up back here.
                Activate = true;
                Owner.ExpireSolution(true);
                return GH_ObjectResponse.Capture;
            }
            return base.RespondToMouseDown(sender, e);
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // A release without a press of the button goes to the base handling. Clearing the flag
            // does not start another solution.
            if (!Activate) return base.RespondToMouseUp(sender, e);
            Activate = false;
            return GH_ObjectResponse.Release;
        }
    }

    /// <summary>
    /// The button of the "Bake All" parameter: pressed while the mouse is held on it.
    /// </summary>
    public class EF_ButtonObjectAttributes : GH_FloatingParamAttributes
    {
        public EF_ButtonObjectAttributes(Param_BakeButton owner) : base(owner) { }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            // The base rendering is not called, so the whole object is the capsule, labelled with
            // the owner's nickname.
            if (channel != GH_CanvasChannel.Objects) return;
            Param_BakeButton button = (Param_BakeButton)Owner;
            using (GH_Capsule capsule = GH_Capsule.CreateTextCapsule(Bounds, Bounds, button.ButtonPressed ? GH_Palette.Grey : GH_Palette.Black, button.NickName, 2, 0))
            {
                capsule.Render(graphics, Selected, Owner.Locked, false);
            }
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button != MouseButtons.Left || !Bounds.Contains(e.CanvasLocation)) return base.RespondToMouseDown(sender, e);
            ((Param_BakeButton)Owner).ButtonPressed = true;
            Owner.ExpireSolution(true);
            return GH_ObjectResponse.Capture;
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            Param_BakeButton button = (Param_BakeButton)Owner;
            if (!button.ButtonPressed) return base.RespondToMouseUp(sender, e);
            button.ButtonPressed = false;
            return GH_ObjectResponse.Release;
        }
    }
}
