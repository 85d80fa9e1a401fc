using System;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Attributes;
using System.Runtime.InteropServices;
using Grasshopper.GUI;

namespace Selreto.Component.Test
{
    /// <summary>
    /// Responsible for re-looking the attributes of the component onto the canvas level.
    /// </summary>
    public class AutorunAttributes : GH_ComponentAttributes
    {
        [DllImport("USER32.DLL")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
        /// <summary>
        /// Contructor. Instantiates an instance of the <see cref="AutorunAttributes"/> class.
        /// </summary>
        /// <param name="owner"></param>
        public AutorunAttributes(Component_Workflow owner) : base(owner)
        {
        

        }

        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (this.Owner.Locked) return GH_ObjectResponse.Ignore;

            // More than one error always ignores the double-click. A single error is let through
            // only if its text contains "permission", so the file can still be brought up or
            // reopened.
            if (this.Owner.RuntimeMessages(GH_RuntimeMessageLevel.Error).Count > 1) return GH_ObjectResponse.Ignore;
            if (this.Owner.RuntimeMessages(GH_RuntimeMessageLevel.Error).Count == 1)
            {
                if (!this.Owner.RuntimeMessages(GH_RuntimeMessageLevel.Error)[0].ToString().Contains("permission")) return GH_ObjectResponse.Ignore;
                // error message of file permission is allowed but no other error messages

            }
            var thisOwner = (Component_Workflow)this.Owner;
            
            // A running linked process is brought to the front instead of starting another. The
            // file is opened only when no process is running and CheckPath succeeds.
            if (thisOwner.RhinoProcess != null && !thisOwner.RhinoProcess.HasExited)
            {
                var ptr = thisOwner.RhinoProcess.MainWindowHandle;
                // The handle is zero while the process has no main window. The click still counts
                // as handled.
                if (ptr == IntPtr.Zero)
                {
                    return GH_ObjectResponse.Handled;
                }

                AutorunAttributes.SetForegroundWindow(ptr);
            }
            else
            {
                if (thisOwner.CheckPath())
                    thisOwner.OpenFile(true);
            }

            

            return GH_ObjectResponse.Handled;
        }
        

    }
}
