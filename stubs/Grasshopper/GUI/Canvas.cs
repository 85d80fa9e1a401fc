// Stand-in for Grasshopper's SDK: canvas, mouse events, capsules and small GUI controls (nothing is drawn).
using System;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.Kernel;

namespace Grasshopper.GUI.Canvas
{
    public enum GH_ObjectResponse { Ignore, Capture, Release, Handled }
    public enum GH_CanvasChannel { First, Groups, Wires, Objects, Overlay, Last }
    public enum GH_Palette { Normal, Hidden, Locked, Warning, Error, White, Grey, Black, Blue, Pink, Brown, Transparent }

    public class GH_Viewport
    {
        public PointF MidPoint { get; set; }
        public float Zoom { get; set; } = 1f;
    }

    public class GH_Canvas
    {
        public GH_Document Document { get; set; }
        public GH_Viewport Viewport { get; } = new GH_Viewport();
    }

    public class GH_CanvasMouseEvent
    {
        public GH_CanvasMouseEvent() { }
        public GH_CanvasMouseEvent(MouseButtons button, PointF canvasLocation) { Button = button; CanvasLocation = canvasLocation; }
        public MouseButtons Button { get; set; }
        public PointF CanvasLocation { get; set; }
    }

    // Capsules are only drawn, so they hold nothing and rendering draws nothing.
    public class GH_Capsule : IDisposable
    {
        public static GH_Capsule CreateTextCapsule(RectangleF box, RectangleF textbox, GH_Palette palette, string text, int radius, int highlight)
        {
            return new GH_Capsule();
        }
        public void Render(Graphics graphics, bool selected, bool locked, bool hidden) { }
        public void Dispose() { }
    }

    public enum GH_NamedViewType { Position, Region }

    // Moving the view of a canvas only moves its viewport midpoint and zoom.
    public class GH_NamedView
    {
        public GH_NamedViewType Type { get; set; }
        public PointF Point { get; set; }
        public float Zoom { get; set; }
        /// <summary>
        /// The steps argument is ignored here, so the viewport jumps at once. Grasshopper animates
        /// the change over that many steps.
        /// </summary>
        public void SetToViewport(GH_Canvas canvas, int steps)
        {
            if (canvas == null) return;
            canvas.Viewport.MidPoint = Point;
            canvas.Viewport.Zoom = Zoom;
        }
    }
}

namespace Grasshopper.GUI
{
    public class GH_MenuTextBox
    {
        public delegate void KeyDownEventHandler(GH_MenuTextBox sender, KeyEventArgs e);
        public delegate void TextChangedEventHandler(GH_MenuTextBox sender, string text);
        public string Text { get; set; }
    }

    public class GH_ColourPickerEventArgs : EventArgs
    {
        public GH_ColourPickerEventArgs(Color colour, bool intermediate) { Colour = colour; Intermediate = intermediate; }
        public Color Colour { get; private set; }
        public bool Intermediate { get; private set; }
    }

    public class GH_ColourPicker : Control
    {
        public delegate void ColourChangedEventHandler(object sender, GH_ColourPickerEventArgs e);
        public event ColourChangedEventHandler ColourChanged;
        private Color m_colour;
        public bool AllowNumericInput { get; set; }
        public int DesiredHeight { get { return 200; } }
        public Color Colour
        {
            get { return m_colour; }
            set { m_colour = value; ColourChanged?.Invoke(this, new GH_ColourPickerEventArgs(value, false)); }
        }
    }
}
