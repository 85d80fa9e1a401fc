// Stand-in for Rhino's SDK (RhinoCommon): display, render, commands, input and UI. There is no viewport,
// renderer or user here: drawing draws nothing, picking picks nothing.
using System;
using System.Collections.Generic;
using System.Drawing;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.Display
{
    public class ViewTable
    {
        public RhinoView ActiveView { get; } = new RhinoView();
    }

    public class RhinoView
    {
        public RhinoViewport ActiveViewport { get; } = new RhinoViewport();
    }

    // A fixed top view at scale 1: looks down -Z, screen Y grows downward.
    public class RhinoViewport
    {
        public Vector3d CameraDirection => new Vector3d(0, 0, -1);
        public Point2d WorldToClient(Point3d worldPoint) => new Point2d(worldPoint.X, -worldPoint.Y);
    }

    // No display here: every draw call does nothing.
    public class DisplayPipeline
    {
        public void DrawAnnotation(AnnotationBase annotation, Color color) { }
        public void DrawArrowHead(Point3d tip, Vector3d direction, Color color, double screenSize, double worldSize) { }
        public void DrawDot(TextDot dot, Color fillColor, Color textColor, Color borderColor) { }
        public void DrawHatch(Hatch hatch, Color hatchColor, Color boundaryColor) { }
        public void Draw3dText(Text3d text, Color color) { }
        public void DrawArc(Arc arc, Color color) { }
        public void DrawLine(Line line, Color color) { }
        public void DrawPolyline(IEnumerable<Point3d> polyline, Color color) { }
    }

    public class Text3d : IDisposable
    {
        readonly Plane plane;
        public Text3d(string text, Plane plane, double height) { this.plane = plane; }
        public string FontFace { get; set; } = "Arial";
        // Text extents need a font engine: the box holds only the text's origin.
        public BoundingBox BoundingBox => new BoundingBox(plane.Origin, plane.Origin);
        public void Dispose() { }
    }

    public class DisplayMaterial
    {
        public DisplayMaterial() { }
        public DisplayMaterial(Color diffuse) { Diffuse = diffuse; }
        public DisplayMaterial(Color diffuse, Color specular, Color ambient, Color emission, double shine, double transparency)
        {
            Diffuse = diffuse; Specular = specular; Emission = emission; Shine = shine; Transparency = transparency;
        }
        public Color Diffuse { get; set; } = Color.White;
        public Color Specular { get; set; } = Color.White;
        public Color Emission { get; set; } = Color.Black;
        public double Shine { get; set; }
        public double Transparency { get; set; }
    }
}

namespace Rhino.Render
{
    // No render engine: a basic render material only keeps the material it was made from.
    public class RenderMaterial
    {
        internal Material SimulatedMaterial;
        public static RenderMaterial CreateBasicMaterial(Material material) => new RenderMaterial { SimulatedMaterial = material };
    }
}

namespace Rhino.Render.ChangeQueue
{
    // Only so that src's using resolves; nothing of it is called.
    public abstract class ChangeQueue { }
}

namespace Rhino.Commands
{
    public enum Result { Success = 0, Cancel = 1, Nothing = 2, Failure = 3 }

    public class UndoRedoEventArgs : EventArgs
    {
        public bool IsEndRecording { get; internal set; }
        public bool IsEndUndo { get; internal set; }
        public bool IsEndRedo { get; internal set; }
    }

    public abstract class Command
    {
        internal static bool running;
        // Scripts run synchronously, so none is running once RunScript returns.
        public static bool InCommand() => running;
        public static bool InScriptRunnerCommand() => running;
        // There is no undo history here: never raised.
        public static event EventHandler<UndoRedoEventArgs> UndoRedo { add { } remove { } }
    }
}

namespace Rhino.Input
{
    // No user to pick objects: every pick is cancelled.
    public static class RhinoGet
    {
        public static Commands.Result GetOneObject(string prompt, bool acceptNothing, ObjectType filter, out ObjRef rhObject)
        {
            rhObject = null;
            return Commands.Result.Cancel;
        }
        public static Commands.Result GetMultipleObjects(string prompt, bool acceptNothing, ObjectType filter, out ObjRef[] rhObjects)
        {
            rhObjects = null;
            return Commands.Result.Cancel;
        }
    }
}

namespace Rhino.Input.Custom
{
    // Only so that src's using resolves; nothing of it is called.
    public abstract class GetBaseClass { }
}

namespace Rhino.UI
{
    // Only so that src's using resolves; nothing of it is called.
    public static class Dialogs { }
}

namespace Rhino.UI.Gumball
{
    // Only so that src's using resolves; nothing of it is called.
    public enum GumballMode { None = 0 }
}

namespace Rhino.PlugIns
{
    // Only so that src's using resolves; nothing of it is called.
    public abstract class PlugIn { }
}

namespace Rhino.Runtime
{
    // Only so that src's using resolves; nothing of it is called.
    public static class HostUtils { }
}

namespace Rhino.DocObjects.Custom
{
    // Only so that src's using resolves; nothing of it is called.
    public abstract class UserData { }
}
