/*
 * Runs the exportDWG component through Host. Points go into a fresh Rhino document, and the
 * component is wired with a temp folder, the base name "part", an extension, the ids and optional
 * planes before its canvas button is pressed. Each test then checks the status text on the first
 * output, the warnings or the file reread with File3dm. It also checks that the document ends with
 * only the original, unmoved objects. Every test works in its own folder and calls Clean at the
 * end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using Xunit;

namespace Selreto.Tests
{
    public class ExportTests
    {
        /// <summary>
        /// A GUID in "N" format is 32 hex digits without hyphens, so no two calls or runs share a
        /// folder. The folder is created at once so tests can place files in it before exporting.
        /// </summary>
        static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "selreto-export-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        // Without MONO_IOMAP the code's "\\" joins make names beside the folder: those go too.
        static void Clean(string folder)
        {
            // The pattern is the folder's name plus "*", so it catches the folder and any sibling
            // entry whose name begins with it. Directories are removed recursively, anything else
            // as a file.
            foreach (string p in Directory.GetFileSystemEntries(Path.GetTempPath(), Path.GetFileName(folder) + "*"))
                if (Directory.Exists(p)) Directory.Delete(p, true); else File.Delete(p);
        }

        /// <summary>
        /// Inputs are wired by position: 0 folder, 1 base name, 2 extension, 3 ids boxed for Wire,
        /// 4 planes. Input 4 is left unwired when no planes are passed.
        /// </summary>
        static exportDWG Export(Host h, string folder, string extension, Guid[] ids, params Plane[] planes)
        {
            exportDWG ex = h.Add(new exportDWG());
            h.Wire(ex.Params.Input[0], folder);
            h.Wire(ex.Params.Input[1], "part");
            h.Wire(ex.Params.Input[2], extension);
            h.Wire(ex.Params.Input[3], ids.Cast<object>().ToArray());
            if (planes.Length > 0) h.Wire(ex.Params.Input[4], planes.Cast<object>().ToArray());
            return ex;
        }

        static Guid Pt(Host h, double x, double y) => h.Rhino.Objects.AddPoint(new Point3d(x, y, 0), new ObjectAttributes());

        [Fact]
        public void Export_ButtonWritesCopiesInPlaneCoordinates_AndDeletesThem()
        {
            Host h = new Host();
            // The expected file coordinates subtract each plane's origin: 11 - 10 = 1, 22 - 20 =
            // 2, 13 - 10 = 3.
            Guid[] ids = { Pt(h, 11, 0), Pt(h, 0, 22), Pt(h, 13, 0) };
            string folder = NewFolder();
            // Planes are used cyclically: objects 0 and 2 are seen from (10,0,0), object 1 from (0,20,0).
            exportDWG ex = Export(h, folder, "dwg", ids, new Plane(new Point3d(10, 0, 0), Vector3d.XAxis, Vector3d.YAxis), new Plane(new Point3d(0, 20, 0), Vector3d.XAxis, Vector3d.YAxis));
            h.Solve();
            // A plain solution writes nothing; the status stays empty until the button is pressed.
            Assert.Empty(Host.Values(ex.Params.Output[0]));
            Host.PressButton(ex);

            string path = folder + "\\part.dwg";
            Assert.Contains("File was successfully saved to: " + path, Host.Values(ex.Params.Output[0]));
            File3dm file = File3dm.Read(path);
            Assert.NotNull(file);
            List<Point3d> points = file.Objects.Select(o => ((Rhino.Geometry.Point)o.Geometry).Location).ToList();
            Assert.Equal(new[] { new Point3d(1, 0, 0), new Point3d(0, 2, 0), new Point3d(3, 0, 0) }, points);
            Assert.All(file.Objects, o => Assert.Null(o.Attributes.GetUserString("Do_Not_Trigger_Update")));
            List<RhinoObject> left = h.Rhino.Objects.ToList();
            // Same ids in the same order mean the temporary copies are gone. The first point still
            // at (11,0,0) shows only the copies were moved into plane coordinates.
            Assert.Equal(ids, left.Select(o => o.Id).ToArray());
            Assert.Equal(new Point3d(11, 0, 0), ((Rhino.Geometry.Point)left[0].Geometry).Location);
            Assert.All(left, o => Assert.Null(o.Attributes.GetUserString("Do_Not_Trigger_Update")));
            Clean(folder);
        }

        [Theory]
        [InlineData(true, "is locked or in use")]
        [InlineData(false, "could not be created")]
        public void Export_LockedFileOrUncreatableFolder_Warns(bool locked, string warning)
        {
            Host h = new Host();
            Guid id = Pt(h, 1, 2);
            string folder = NewFolder();
            string target = folder + "\\part.3dm";
            File.WriteAllText(target, "");
            // Unlocked, the folder lies under a file and cannot be created.
            string blocker = Path.Combine(folder, "blocker");
            File.WriteAllText(blocker, "");
            // Locked: the target part.3dm in the folder is held open. Unlocked: the folder is
            // "blocker/sub", a path under a regular file.
            exportDWG ex = Export(h, locked ? folder : blocker + "/sub", ".3dm", new[] { id });
            using (locked ? new FileStream(target, FileMode.Open, FileAccess.ReadWrite, FileShare.None) : null)
                Host.PressButton(ex);
            Assert.Contains(Host.Messages(ex, GH_RuntimeMessageLevel.Warning), m => m.Contains(warning));
            Assert.DoesNotContain(Host.Values(ex.Params.Output[0]), v => v.ToString().StartsWith("File was successfully saved"));
            // The original stays as it was, and its temporary copy is gone.
            Assert.Equal(new Point3d(1, 2, 0), ((Rhino.Geometry.Point)h.Rhino.Objects.FindId(id).Geometry).Location);
            Assert.Single(h.Rhino.Objects);
            Clean(folder);
        }

        [Fact]
        public void Export_NameTypedWithExtension_IsWrittenOnce()
        {
            Host h = new Host();
            string folder = NewFolder();
            exportDWG ex = Export(h, folder, "dwg", new[] { Pt(h, 1, 2) });
            // Dropping the "part" wire leaves "parts.dwg" as the only name. The expected path
            // shows the extension is not appended a second time.
            ex.Params.Input[1].RemoveAllSources();
            h.Wire(ex.Params.Input[1], "parts.dwg");
            Host.PressButton(ex);
            Assert.Contains("File was successfully saved to: " + folder + "\\parts.dwg", Host.Values(ex.Params.Output[0]));
            Clean(folder);
        }

        [Fact]
        public void Export_UncreatableFolder_LeavesNoCopies()
        {
            Host h = new Host();
            Guid[] ids = { Pt(h, 1, 2), Pt(h, 3, 4) };
            string folder = NewFolder();
            File.WriteAllText(Path.Combine(folder, "blocker"), "");
            Host.PressButton(Export(h, Path.Combine(folder, "blocker") + "/sub", "dwg", ids));
            // Only the two originals remain, so no temporary copy is left behind after the
            // failure.
            Assert.Equal(ids, h.Rhino.Objects.Select(o => o.Id).ToArray());
            Clean(folder);
        }
    }
}
