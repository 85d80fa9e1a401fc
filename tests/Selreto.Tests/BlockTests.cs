/*
 * Tests the block components by running them in a test host that holds a Rhino document and a
 * Grasshopper document. Each test adds components and wires either constant inputs or other
 * components' outputs into them. Some tests also attach a bake to an output. The test then solves
 * and checks the resulting definitions, instances, .3dm files, runtime messages and output values.
 * xUnit makes a new class instance per test, so each test gets its own temporary folder, created
 * in the constructor and deleted in Dispose, and file-based tests can't see each other's files.
 * The first group of tests covers the main jobs, and the second covers the rules and error paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Selreto.Block;
using Selreto.Component.Attributes;
using Xunit;

namespace Selreto.Tests
{
    public class BlockTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" format makes the folder name unique per instance, so tests that write
        /// files into it don't collide with each other.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "selreto-block-" + Guid.NewGuid().ToString("N"));

        public BlockTests() { Directory.CreateDirectory(dir); }
        /// <summary>
        /// Deletes recursively because tests leave .3dm files and a "sub.3dm" subfolder inside; a
        /// non-recursive delete would throw on a folder that isn't empty.
        /// </summary>
        public void Dispose() { Directory.Delete(dir, true); }

        /// <summary>
        /// Maps the world origin through an instance transform to get the insertion point, e.g.
        /// Transform.Translation(1, 0, 0) gives (1, 0, 0).
        /// </summary>
        static Point3d Origin(Transform xf) => xf * Point3d.Origin;
        /// <summary>
        /// A plane with world X and Y axes, so only its origin differs from WorldXY; At(5, 0)
        /// should place an instance at (5, 0, 0) with no rotation.
        /// </summary>
        static Plane At(double x, double y) => new Plane(new Point3d(x, y, 0), Vector3d.XAxis, Vector3d.YAxis);
        /// <summary>
        /// A straight curve along the world X axis at y = 0, e.g. Line(5, 15) runs from (5, 0, 0)
        /// to (15, 0, 0).
        /// </summary>
        static LineCurve Line(double x0, double x1) => new LineCurve(new Point3d(x0, 0, 0), new Point3d(x1, 0, 0));

        /// <summary>
        /// AllData(false) flattens every branch without skipping nulls, so a test can see null
        /// items an output holds.
        /// </summary>
        static List<IGH_Goo> Goos(IGH_Param output) => output.VolatileData.AllData(false).ToList();

        /// <summary>
        /// Keeps only instance objects not marked deleted, so counts reflect the live instances in
        /// the document.
        /// </summary>
        static InstanceObject[] Instances(RhinoDoc doc) =>
            doc.Objects.GetObjectList(new ObjectEnumeratorSettings()).OfType<InstanceObject>().Where(o => !o.IsDeleted).ToArray();

        static InstanceDefinition Define(RhinoDoc doc, string name, params GeometryBase[] geometry)
        {
            // Base point is the world origin and each geometry gets default attributes; Add
            // returns a negative index on failure, which the assertion catches.
            int i = doc.InstanceDefinitions.Add(name, name, Point3d.Origin, geometry, geometry.Select(g => doc.CreateDefaultAttributes()));
            Assert.True(i >= 0);
            return doc.InstanceDefinitions[i];
        }

        /// <summary>
        /// Wires input 0 with geometry, input 2 with the name and input 3 with the plane; a null
        /// name leaves input 2 unwired, and input 1 is never wired here.
        /// </summary>
        static Component_CreateBlock DefineBlock(Host host, string name, Plane plane, params object[] geometry)
        {
            var create = host.Add(new Component_CreateBlock());
            host.Wire(create.Params.Input[0], geometry);
            if (name != null) host.Wire(create.Params.Input[2], name);
            host.Wire(create.Params.Input[3], plane);
            return create;
        }

        [Fact]
        public void DefineBlock_BakeAddsDefinitionAtBasePointAndInstanceOnPlane()
        {
            var host = new Host();
            // Worked case: the plane sits at (5, 0), so the definition should hold the line
            // shifted to run from 0 to 10 and the point shifted to (1, 1, 0), with the instance
            // placed at (5, 0, 0).
            var create = DefineBlock(host, "Door", At(5, 0), Line(5, 15), new Point3d(6, 1, 0));
            var bake = host.Bake(create.Params.Output[0]);
            host.Solve();

            Assert.Empty(Host.Messages(bake, GH_RuntimeMessageLevel.Warning));
            var def = host.Rhino.InstanceDefinitions.Find("Door");
            var parts = def.GetObjects();
            Assert.Equal(2, parts.Length);
            var line = (LineCurve)parts[0].Geometry;
            Host.Near(new Point3d(0, 0, 0), line.PointAtStart);
            Host.Near(new Point3d(10, 0, 0), line.PointAtEnd);
            Host.Near(new Point3d(1, 1, 0), ((Rhino.Geometry.Point)parts[1].Geometry).Location);
            var inst = Assert.Single(Instances(host.Rhino));
            Assert.Equal(def.Id, inst.InstanceDefinition.Id);
            Host.Near(new Point3d(5, 0, 0), Origin(inst.InstanceXform));
            // A definition built from geometry is expected to be static, in contrast to the linked
            // ones made from files below.
            Assert.Equal(InstanceDefinitionUpdateType.Static, def.UpdateType);
        }

        [Fact]
        public void DefineLinkedBlock_BakeWritesFileAndLinksDefinition()
        {
            var host = new Host();
            var create = host.Add(new Component_CreateBlockEx());
            host.Wire(create.Params.Input[0], Line(0, 4));
            host.Wire(create.Params.Input[2], "Shelf");
            // Input 4 is the folder; the file is expected to be named after the block, giving
            // Shelf.3dm.
            host.Wire(create.Params.Input[4], dir);
            host.Bake(create.Params.Output[0]);
            host.Solve();

            string file = Path.Combine(dir, "Shelf.3dm");
            Assert.True(File.Exists(file));
            var def = host.Rhino.InstanceDefinitions.Find("Shelf");
            Assert.Equal(InstanceDefinitionUpdateType.Linked, def.UpdateType);
            // Backslashes are turned into forward slashes before resolving the full path, so the
            // stored archive path can compare equal to the Path.Combine result.
            Assert.Equal(file, Path.GetFullPath(def.SourceArchive.Replace('\\', '/')));
            var read = Rhino.FileIO.File3dm.Read(file);
            // With no plane wired, the line written to the file keeps its end at (4, 0, 0).
            Host.Near(new Point3d(4, 0, 0), ((Curve)read.Objects.Single().Geometry).PointAtEnd);
            Assert.Single(Instances(host.Rhino));
        }

        [Fact]
        public void InsertBlock_GivesBlockOnPlaneThatBakesAsInstance()
        {
            var host = new Host();
            // The definition is added straight to the Rhino document; the component finds it only
            // by its name.
            var def = Define(host.Rhino, "Chair", Line(0, 1));
            var insert = host.Add(new Component_InsertBlock());
            host.Wire(insert.Params.Input[0], "Chair");
            host.Wire(insert.Params.Input[1], At(5, 5));
            host.Bake(insert.Params.Output[0]);
            host.Solve();

            var block = (SelretoBlock)Goos(insert.Params.Output[0]).Single();
            Assert.Equal("Chair", block.DefName);
            var inst = Assert.Single(Instances(host.Rhino));
            Assert.Equal(def.Id, inst.InstanceDefinition.Id);
            Host.Near(new Point3d(5, 5, 0), Origin(inst.InstanceXform));
        }

        [Fact]
        public void ExportAsExternalBlock_WritesFileWithOriginAndLinksItAsBlock()
        {
            var host = new Host();
            // The exported curve runs from (10, 0, 0) to (12, 0, 0) and input 1 sets (10, 0, 0) as
            // the origin, so the file should hold the line from 0 to 2.
            Guid id = host.Rhino.Objects.AddCurve(Line(10, 12), null);
            var export = host.Add(new BlockDefinitionExport());
            host.Wire(export.Params.Input[0], id);
            host.Wire(export.Params.Input[1], new Point3d(10, 0, 0));
            host.Wire(export.Params.Input[2], dir);
            host.Wire(export.Params.Input[3], "Part");
            // Input 4 set to true lets the export write; the later test with it false shows that
            // nothing is written until then.
            host.Wire(export.Params.Input[4], true);
            host.Solve();

            string file = Path.Combine(dir, "Part.3dm");
            Assert.True(File.Exists(file));
            Assert.EndsWith("imported as block: Part", (string)Host.Values(export.Params.Output[0]).Last());
            var def = host.Rhino.InstanceDefinitions.Find("Part");
            Assert.Equal(InstanceDefinitionUpdateType.Linked, def.UpdateType);
            var line = (Curve)def.GetObjects().Single().Geometry;
            Host.Near(Point3d.Origin, line.PointAtStart);
            Host.Near(new Point3d(2, 0, 0), line.PointAtEnd);
            // No bake is attached here, so the exported definition should exist while no instance
            // is placed.
            Assert.Empty(Instances(host.Rhino));
        }

        [Fact]
        public void ImportLinkedBlock_ReadsExportedFileWithNestedBlockAndBakeInsertsItLinked()
        {
            // Export as External Block writes a line and an instance of "Leg" in one document ...
            var first = new Host();
            var leg = Define(first.Rhino, "Leg", new Rhino.Geometry.Point(Point3d.Origin));
            var export = first.Add(new BlockDefinitionExport());
            // Input 0 receives two object ids: a line from 0 to 3 and an instance of "Leg" moved
            // by (1, 0, 0), so the file nests one block inside another.
            first.Wire(export.Params.Input[0], first.Rhino.Objects.AddCurve(Line(0, 3), null), first.Rhino.Objects.AddInstanceObject(leg.Index, Transform.Translation(1, 0, 0), null));
            first.Wire(export.Params.Input[2], dir);
            first.Wire(export.Params.Input[3], "Table");
            first.Wire(export.Params.Input[4], true);
            first.Solve();

            // ... and Import Linked Block reads it into another.
            var host = new Host();
            var import = host.Add(new Component_ImportBlock());
            // Only the folder and the plane are wired; the folder holds just Table.3dm, so that is
            // the one block imported.
            host.Wire(import.Params.Input[0], dir);
            host.Wire(import.Params.Input[2], At(0, 7));
            host.Bake(import.Params.Output[0]);
            host.Solve();

            var block = (SelretoBlock)Goos(import.Params.Output[0]).Single();
            Assert.Equal("Table", block.DefName);
            // The nested "Leg" appears as a SelretoBlock among the goos of the block's
            // efInstanceDef.
            Assert.Equal("Leg", block.efInstanceDef.Goos.OfType<SelretoBlock>().Single().DefName);
            var def = host.Rhino.InstanceDefinitions.Find("Table");
            Assert.Equal(InstanceDefinitionUpdateType.Linked, def.UpdateType);
            Host.Near(new Point3d(3, 0, 0), def.GetObjects().Select(o => o.Geometry).OfType<Curve>().Single().PointAtEnd);
            var nested = def.GetObjects().OfType<InstanceObject>().Single();
            Assert.Equal("Leg", nested.InstanceDefinition.Name);
            // The nested instance keeps its (1, 0, 0) offset inside the linked definition.
            Host.Near(new Point3d(1, 0, 0), Origin(nested.InstanceXform));
            var inst = Assert.Single(Instances(host.Rhino));
            Host.Near(new Point3d(0, 7, 0), Origin(inst.InstanceXform));
        }

        [Fact]
        public void DeconstructBlock_GivesNamePlaneAndGeometryOfNestedBlocks()
        {
            var host = new Host();
            var inner = Define(host.Rhino, "Inner", new Rhino.Geometry.Point(new Point3d(1, 0, 0)));
            // Outer holds a line from 0 to 2 and a reference to Inner moved by (0, 10, 0); the
            // insert then places Outer at (100, 0).
            Define(host.Rhino, "Outer", Line(0, 2), new InstanceReferenceGeometry(inner.Id, Transform.Translation(0, 10, 0)));
            var insert = host.Add(new Component_InsertBlock());
            host.Wire(insert.Params.Input[0], "Outer");
            host.Wire(insert.Params.Input[1], At(100, 0));
            var decon = host.Add(new Component_DeconstructBlock());
            decon.Params.Input[0].AddSource(insert.Params.Output[0]);
            host.Solve();

            // By default every level is exploded: the line end becomes (2, 0, 0) + (100, 0, 0) =
            // (102, 0, 0) and the inner point becomes (1, 0, 0) + (0, 10, 0) + (100, 0, 0) = (101,
            // 10, 0).
            Assert.Equal(new object[] { "Outer" }, Host.Values(decon.Params.Output[0]));
            Host.Near(new Point3d(100, 0, 0), ((Plane)Host.Values(decon.Params.Output[1]).Single()).Origin);
            var geo = Host.Values(decon.Params.Output[2]);
            Assert.Equal(2, geo.Count);
            var line = (Curve)geo[0];
            Host.Near(new Point3d(102, 0, 0), line.PointAtEnd);
            // Exploded geometry carries the id of its source object in the definition under the
            // "(OBJECT_ID)" user string.
            Assert.Equal(host.Rhino.InstanceDefinitions.Find("Outer").GetObjects()[0].Id.ToString(), line.GetUserString("(OBJECT_ID)"));
            Host.Near(new Point3d(101, 10, 0), (Point3d)geo[1]);

            // "OneLevel" explodes only the outer level, so the nested block stays a reference
            // whose transform combines both offsets, giving an origin of (100, 10, 0).
            Host.ClickMenu(decon, "OneLevel");
            geo = Host.Values(decon.Params.Output[2]);
            Assert.Equal("OneLevel", decon.Message);
            Assert.Equal(2, geo.Count);
            Host.Near(new Point3d(100, 10, 0), Origin(((InstanceReferenceGeometry)geo[1]).Xform));
        }

        [Fact]
        public void ReferenceBlockByName_FindsTopLevelAndNestedInstances()
        {
            var host = new Host();
            // The colon-prefixed name checks that searching for "Door" matches a definition whose
            // full name is "Lib:Door".
            var door = Define(host.Rhino, "Lib:Door", Line(0, 1));
            var frame = Define(host.Rhino, "Frame", new InstanceReferenceGeometry(door.Id, Transform.Translation(0, 3, 0)));
            Guid top = host.Rhino.Objects.AddInstanceObject(door.Index, Transform.Translation(1, 0, 0), null);
            // Frame places Door at (0, 3) and this instance places Frame at (0, 50), so the nested
            // Door sits at (0, 53, 0).
            host.Rhino.Objects.AddInstanceObject(frame.Index, Transform.Translation(0, 50, 0), null);
            var reference = host.Add(new Component_ReferenceBlock());
            host.Wire(reference.Params.Input[0], "Door");
            host.Solve();

            // The default mode is "All"; the top-level instance comes first and the nested one
            // second.
            Assert.Equal("All", reference.Message);
            var blocks = Goos(reference.Params.Output[0]).Cast<SelretoBlock>().ToList();
            Assert.Equal(2, blocks.Count);
            Assert.Equal(top, blocks[0].ReferenceID);
            Assert.Equal("Lib:Door", blocks[1].DefName);
            Host.Near(new Point3d(0, 53, 0), Origin(blocks[1].xform));

            // "TopLevel" keeps only the instance placed directly in the document, and switching
            // back to "All" brings the nested one back with the same transform.
            Host.ClickMenu(reference, "TopLevel");
            Assert.Equal(top, Goos(reference.Params.Output[0]).Cast<SelretoBlock>().Single().ReferenceID);
            Host.ClickMenu(reference, "All");
            Host.Near(new Point3d(0, 53, 0), Origin(((SelretoBlock)Goos(reference.Params.Output[0])[1]).xform));
        }

        [Fact]
        public void ListBlockDocument_ListsShortOrFullNames()
        {
            var host = new Host();
            Define(host.Rhino, "Lib:Door", Line(0, 1));
            Define(host.Rhino, "Chair", Line(0, 1));
            var list = host.Add(new Component_ListBlocksDoc());
            host.Solve();
            // Short names drop the part up to the colon, and the order follows the order in which
            // the definitions were added.
            Assert.Equal(new object[] { "Door", "Chair" }, Host.Values(list.Params.Output[0]));

            Host.ClickMenu(list, "Full Name");
            Assert.Equal(new object[] { "Lib:Door", "Chair" }, Host.Values(list.Params.Output[0]));
        }

        [Fact]
        public void ListBlockFolder_ListsModelFileNames()
        {
            // The files are empty; only the extension decides what is listed, so c.txt is left out
            // and names come back without ".3dm".
            foreach (string f in new[] { "a.3dm", "b.3dm", "c.txt" })
                File.WriteAllText(Path.Combine(dir, f), "");
            var host = new Host();
            var list = host.Add(new Component_ListBlockFolder());
            host.Wire(list.Params.Input[0], dir);
            host.Solve();
            // Sorted so the comparison doesn't depend on the order the folder is read in.
            Assert.Equal(new[] { "a", "b" }, Host.Values(list.Params.Output[0]).Cast<string>().OrderBy(s => s));
        }

        // Rules and error paths the jobs rest on.

        [Fact]
        public void DefineBlock_RebakeRewritesTheSameDefinition()
        {
            var host = new Host();
            var create = DefineBlock(host, "Step", Plane.WorldXY, Line(0, 1));
            // Wiring created a generic parameter as the source of input 0; keeping it lets the
            // test change the geometry and solve again.
            var geometry = (Param_GenericObject)create.Params.Input[0].Sources[0];
            host.Bake(create.Params.Output[0]);
            host.Solve();
            geometry.SetPersistentData(Line(0, 5));
            host.Solve();

            // After the geometry changes to a line from 0 to 5 and the solve runs again, there
            // must still be exactly one definition, now holding the new line, and every instance
            // must refer to it.
            var def = Assert.Single(host.Rhino.InstanceDefinitions);
            Host.Near(new Point3d(5, 0, 0), ((Curve)def.GetObjects().Single().Geometry).PointAtEnd);
            Assert.All(Instances(host.Rhino), i => Assert.Equal(def.Id, i.InstanceDefinition.Id));
        }

        [Fact]
        public void DefineBlock_AttributesFollowTheItemIndexPastDroppedNulls()
        {
            var host = new Host();
            // The geometry list has a null between two lines while two attributes named "A" and
            // "B" are wired.
            var create = DefineBlock(host, "Rail", Plane.WorldXY, Line(0, 1), null, Line(2, 3));
            host.Wire(create.Params.Input[1], new SelretoAttributes2(new ObjectAttributes { Name = "A" }), new SelretoAttributes2(new ObjectAttributes { Name = "B" }));
            host.Bake(create.Params.Output[0]);
            host.Solve();

            var parts = host.Rhino.InstanceDefinitions.Find("Rail").GetObjects();
            // The null is dropped, leaving two parts, and both are expected to carry the name "A".
            Assert.Equal(new[] { "A", "A" }, parts.Select(p => p.Attributes.Name));
        }

        [Fact]
        public void DefineBlock_WithoutNameErrsAndBakesUnderAnUnusedName()
        {
            var host = new Host();
            // Passing a null name leaves the name input unwired.
            var create = DefineBlock(host, null, Plane.WorldXY, Line(0, 1));
            host.Bake(create.Params.Output[0]);
            host.Solve();

            Assert.Contains("Please specify a block name for each branch.", Host.Messages(create, GH_RuntimeMessageLevel.Error));
            // Despite the error, the bake still makes one definition under the name "Block 01" and
            // one instance of it.
            Assert.Equal("Block 01", Assert.Single(host.Rhino.InstanceDefinitions).Name);
            Assert.Single(Instances(host.Rhino));
        }

        [Fact]
        public void DefineBlock_RefusesTheNameOfABlockItContains()
        {
            var host = new Host();
            var inner = DefineBlock(host, "Post", Plane.WorldXY, Line(0, 1));
            var outer = host.Add(new Component_CreateBlock());
            // The outer component takes the inner block itself as its geometry and is given the
            // same name, "Post".
            outer.Params.Input[0].AddSource(inner.Params.Output[0]);
            host.Wire(outer.Params.Input[2], "Post");
            host.Solve();

            Assert.Contains("Block Name:Post is used in the nested block. Please modify input block name.", Host.Messages(outer, GH_RuntimeMessageLevel.Warning));
            // The clash gives a warning and no output at all.
            Assert.Empty(Goos(outer.Params.Output[0]));
        }

        [Fact]
        public void DefineBlock_NestedDefinitionIsBakedFirstAndRemovingTheComponentForgetsIt()
        {
            var host = new Host();
            // The inner block's plane at (1, 0) turns the line from 1 to 2 into one from 0 to 1,
            // with the block placed back at (1, 0, 0).
            var inner = DefineBlock(host, "Baluster", At(1, 0), Line(1, 2));
            var outer = host.Add(new Component_CreateBlock());
            outer.Params.Input[0].AddSource(inner.Params.Output[0]);
            host.Wire(outer.Params.Input[2], "Railing");
            // Baking the outer block must also bake the inner definition, since the outer one
            // holds an instance of it.
            host.Bake(outer.Params.Output[0]);
            host.Solve();

            var nested = (InstanceObject)host.Rhino.InstanceDefinitions.Find("Railing").GetObjects().Single();
            Assert.Equal("Baluster", nested.InstanceDefinition.Name);
            Host.Near(new Point3d(1, 0, 0), Origin(nested.InstanceXform));

            // Removing the inner component drops its definition from the per-document table that
            // EF_InstanceDefinitionTable.Find searches, while the outer definition stays.
            host.Document.RemoveObject(inner, false);
            Assert.Null(EF_InstanceDefinitionTable.Find("Baluster", host.Document.DocumentID));
            Assert.NotNull(EF_InstanceDefinitionTable.Find("Railing", host.Document.DocumentID));
        }

        [Theory]
        [InlineData("sub.3dm", "should not include .3dm extension")]
        [InlineData("missing", "does not exist")]
        [InlineData("", "contains no files that match file name Table.3dm")]
        public void ImportLinkedBlock_ReportsBadFoldersAndMissingFiles(string folder, string error)
        {
            // A real subfolder named "sub.3dm" lets the first case test a folder whose name ends
            // in the extension.
            Directory.CreateDirectory(Path.Combine(dir, "sub.3dm"));
            var host = new Host();
            var import = host.Add(new Component_ImportBlock());
            // A trailing backslash is appended to each folder. The three cases are the "sub.3dm"
            // folder, a folder that doesn't exist, and the empty string, which resolves to the
            // test folder itself, where no Table.3dm exists.
            host.Wire(import.Params.Input[0], Path.Combine(dir, folder) + "\\");
            host.Wire(import.Params.Input[1], "Table");
            host.Solve();

            Assert.Contains(Host.Messages(import, GH_RuntimeMessageLevel.Error), m => m.Contains(error));
            // Each error leaves the output empty.
            Assert.Empty(Goos(import.Params.Output[0]));
        }

        [Fact]
        public void ImportLinkedBlock_TakesOnlyFilesNamedAndEndingIn3dm()
        {
            foreach (string f in new[] { "a.3dm", "b.3dm", "c.3dmbak" })
            {
                var file = new Rhino.FileIO.File3dm();
                file.Objects.AddCurve(Line(0, 1), null);
                // Files are written in version 5 format, each holding one curve; "c.3dmbak" checks
                // that the extension must match exactly.
                Assert.True(file.Write(Path.Combine(dir, f), 5));
            }
            var host = new Host();
            var import = host.Add(new Component_ImportBlock());
            host.Wire(import.Params.Input[0], dir);
            // The name "*" matches every .3dm file; Wire returns the source parameter so the name
            // can be changed to "b" afterwards.
            var name = host.Wire(import.Params.Input[1], "*");
            host.Solve();
            Assert.Equal(new[] { "a", "b" }, Goos(import.Params.Output[0]).Cast<SelretoBlock>().Select(b => b.DefName).OrderBy(n => n));

            name.SetPersistentData("b");
            host.Solve();
            Assert.Equal("b", ((SelretoBlock)Goos(import.Params.Output[0]).Single()).DefName);
        }

        [Fact]
        public void ImportLinkedBlock_PartsTakeTheColourOfTheirLayerInTheFile()
        {
            var file = new Rhino.FileIO.File3dm();
            // The layer gets index 0, which the curve's attributes point at, and the curve takes
            // its colour from that layer.
            file.AllLayers.Add(new Layer { Name = "Red", Color = System.Drawing.Color.Red });
            file.Objects.AddCurve(Line(0, 1), new ObjectAttributes { LayerIndex = 0, ColorSource = ObjectColorSource.ColorFromLayer });
            Assert.True(file.Write(Path.Combine(dir, "Part.3dm"), 5));
            var host = new Host();
            var import = host.Add(new Component_ImportBlock());
            host.Wire(import.Params.Input[0], dir);
            var decon = host.Add(new Component_DeconstructBlock());
            decon.Params.Input[0].AddSource(import.Params.Output[0]);
            var att = host.Add(new Component_RhinoAtt());
            // The import is chained through Deconstruct Block into the attribute component, whose
            // output 1 should give the layer name and output 2 the colour.
            att.Params.Input[0].AddSource(decon.Params.Output[2]);
            host.Solve();

            Assert.Equal("Red", Goos(att.Params.Output[1]).Single().ToString());
            Assert.Equal(System.Drawing.Color.Red.ToArgb(), ((SelretoColor)Goos(att.Params.Output[2]).Single()).Value.ToArgb());
        }

        [Fact]
        public void ExportAsExternalBlock_NumbersRepeatedNamesAndWaitsForActivate()
        {
            var host = new Host();
            Guid a = host.Rhino.Objects.AddCurve(Line(0, 1), null), b = host.Rhino.Objects.AddCurve(Line(2, 3), null);
            var export = host.Add(new BlockDefinitionExport());
            // Two branches each hold one object id, and both share the name "Door", so the second
            // file must get a numbered name.
            host.Wire(export.Params.Input[0], new Dictionary<GH_Path, object[]> { { new GH_Path(0), new object[] { a } }, { new GH_Path(1), new object[] { b } } });
            host.Wire(export.Params.Input[2], dir);
            host.Wire(export.Params.Input[3], "Door");
            var activate = host.Wire(export.Params.Input[4], false);
            host.Solve();
            // With activate false, no file is written at all.
            Assert.Empty(Directory.GetFiles(dir));

            activate.SetPersistentData(true);
            host.Solve();
            // Once active, the repeated name becomes "Door 001", which is also the name of its
            // linked definition.
            Assert.Equal(new[] { "Door 001.3dm", "Door.3dm" }, Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n));
            Assert.NotNull(host.Rhino.InstanceDefinitions.Find("Door 001"));
        }

        [Fact]
        public void InsertBlock_WarnsOfUnknownName()
        {
            var host = new Host();
            var insert = host.Add(new Component_InsertBlock());
            host.Wire(insert.Params.Input[0], "Nothing");
            host.Solve();
            Assert.Contains("Input name: Nothing does not match any block name in the rhino document.", Host.Messages(insert, GH_RuntimeMessageLevel.Warning));
            // For an unknown name the output still holds items, but every one of them is null.
            Assert.All(Goos(insert.Params.Output[0]), Assert.Null);
        }

        [Theory]
        [InlineData("Full Name", "Lib:Door")]
        [InlineData("Short Name", "Door")]
        [InlineData("Full Path", null)]
        public void DeconstructBlock_NameModes(string item, string expected)
        {
            var host = new Host();
            Define(host.Rhino, "Lib:Door", Line(0, 1));
            string file = Path.Combine(dir, "Door.3dm");
            // Two command-line scripts export the definition to the file and link it to that file,
            // so "Full Path" has a file path to return.
            Assert.True(RhinoApp.RunScript("-Blockmanager E \"Lib:Door\" \"" + file + "\"", false));
            Assert.True(RhinoApp.RunScript("-Blockmanager P \"Lib:Door\" p i \"" + file + "\" Enter", false));
            var insert = host.Add(new Component_InsertBlock());
            host.Wire(insert.Params.Input[0], "Lib:Door");
            var decon = host.Add(new Component_DeconstructBlock());
            decon.Params.Input[0].AddSource(insert.Params.Output[0]);
            host.Solve();
            Host.ClickMenu(decon, item);
            // A null expected value means the mode should give the path of the linked file.
            Assert.Equal(expected ?? file, Host.Values(decon.Params.Output[0]).Single());
        }
    }
}
