using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using Selreto.Component.Attributes;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Selreto.Tests
{
    /// <summary>
    /// Plays Grasshopper's part for a test, as the example does: a new GH_Document on a new
    /// RhinoDoc.ActiveDoc, components added to it, wires from source parameters, solutions.
    /// </summary>
    public class Host
    {
        public readonly GH_Document Document = new GH_Document();
        public readonly RhinoDoc Rhino = RhinoDoc.ActiveDoc = RhinoDoc.Create(null);

        public T Add<T>(T obj) where T : IGH_DocumentObject
        {
            obj.CreateAttributes();
            Document.AddObject(obj, false);
            return obj;
        }

        /// <summary>
        /// Wires a generic parameter that holds the given tree (path → items) into the input.
        /// </summary>
        public Param_GenericObject Wire(IGH_Param input, Dictionary<GH_Path, object[]> tree)
        {
            Param_GenericObject source = Add(new Param_GenericObject());
            foreach (KeyValuePair<GH_Path, object[]> branch in tree)
            {
                source.PersistentData.EnsurePath(branch.Key);
                foreach (object item in branch.Value)
                    source.PersistentData.Append(item == null ? null : GH_Convert.ToGoo(item) ?? new GH_ObjectWrapper(item), branch.Key);
            }
            input.AddSource(source);
            return source;
        }

        /// <summary>Wires the items as one branch {0}.</summary>
        public Param_GenericObject Wire(IGH_Param input, params object[] items)
        {
            return Wire(input, new Dictionary<GH_Path, object[]> { { new GH_Path(0), items } });
        }

        /// <summary>A Bake Objects component, its Bake input true, baking the output's data.</summary>
        public BakeAtt Bake(IGH_Param output)
        {
            BakeAtt bake = Add(new BakeAtt());
            bake.Params.Input[0].AddSource(output);
            Wire(bake.Params.Input[3], true);
            return bake;
        }

        public static void Near(Point3d expected, Point3d actual)
        {
            Assert.True(expected.EpsilonEquals(actual, 1e-9), expected + " <> " + actual);
        }

        public static void Near(Vector3d expected, Vector3d actual)
        {
            Assert.True((expected - actual).Length < 1e-9, expected + " <> " + actual);
        }

        public void Solve()
        {
            Document.NewSolution(false);
        }

        public static List<object> Values(IGH_Param output)
        {
            return output.VolatileData.AllData(false).Select(g => g == null ? null : g.ScriptVariable()).ToList();
        }

        /// <summary>The output's tree as "{path}: item, item" lines.</summary>
        public static List<string> Branches(IGH_Param output)
        {
            IGH_Structure data = output.VolatileData;
            List<string> lines = new List<string>();
            for (int i = 0; i < data.PathCount; i++)
                lines.Add(data.get_Path(i) + ": " + string.Join(", ", data.get_Branch(i).Cast<object>().Select(g => g == null ? "null" : g.ToString())));
            return lines;
        }

        public static List<string> Messages(IGH_ActiveObject obj, GH_RuntimeMessageLevel level)
        {
            return obj.RuntimeMessages(level).ToList();
        }

        /// <summary>Presses and releases the mouse at a point of the object's attributes.</summary>
        public static void Click(IGH_DocumentObject obj, PointF at)
        {
            GH_CanvasMouseEvent e = new GH_CanvasMouseEvent(MouseButtons.Left, at);
            obj.Attributes.RespondToMouseDown(null, e);
            obj.Attributes.RespondToMouseUp(null, e);
        }

        /// <summary>Clicks the button drawn at the bottom of a component's attributes.</summary>
        public static void PressButton(IGH_DocumentObject obj)
        {
            obj.Attributes.ExpireLayout();
            obj.Attributes.PerformLayout();
            RectangleF b = obj.Attributes.Bounds;
            Click(obj, new PointF(b.X + b.Width / 2, b.Bottom - 10));
        }

        /// <summary>Clicks the named item of the component's context menu.</summary>
        public static void ClickMenu(IGH_DocumentObject obj, string text)
        {
            ToolStripDropDown menu = new ToolStripDropDown();
            obj.AppendMenuItems(menu);
            menu.Items.OfType<ToolStripMenuItem>().First(m => m.Text == text).PerformClick();
        }
    }
}
