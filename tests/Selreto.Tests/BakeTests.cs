/*
 * These tests check the Selreto bake, layer, attribute-editing and user-text components inside an
 * in-process Grasshopper host. They look at the Rhino document objects, layers, materials, user
 * strings and runtime messages that result. Each test builds a new Host, adds components, wires
 * literal values or data trees into inputs, then solves or presses a button and inspects h.Rhino.
 * Shared helpers build attributes, a two-branch point tree and the per-bake "BakeName(name)" tag.
 * BakeToFilePressed runs the write, read and delete cycle on a temporary 3dm file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using Selreto.Component.Attributes;
using Xunit;

namespace Selreto.Tests
{
    public class BakeTests
    {
        /// <summary>
        /// A null layer or null key leaves that part unset, so callers can build layer-only,
        /// text-only or empty attributes from one helper.
        /// </summary>
        static SelretoAttributes2 Att(string layer, string key, string value)
        {
            SelretoAttributes2 a = new SelretoAttributes2();
            if (layer != null) a.Layer = new SelretoLayer(layer);
            if (key != null) a.Attributes.SetUserString(key, value);
            return a;
        }

        /// <summary>
        /// Three points: items 0 and 1 in branch {0} and item 0 in branch {1}. The tags expected
        /// from baking this tree are therefore "{0}(0)", "{0}(1)" and "{1}(0)", the branch path
        /// followed by the item index.
        /// </summary>
        static Dictionary<GH_Path, object[]> TwoBranches()
        {
            return new Dictionary<GH_Path, object[]> {
                { new GH_Path(0), new object[] { new Point3d(1, 0, 0), new Point3d(2, 0, 0) } },
                { new GH_Path(1), new object[] { new Point3d(3, 0, 0) } } };
        }

        /// <summary>
        /// Reads the user string under "BakeName(" + name + ")", for example "BakeName(B1)" for
        /// "B1". Tests compare the result with null when an object carries no tag.
        /// </summary>
        static string Tag(RhinoObject o, string name) { return o.Attributes.GetUserString("BakeName(" + name + ")"); }

        [Fact]
        public void BakeObjects_ButtonBakesTreeWithLayerMaterialUserTextAndTags()
        {
            Host h = new Host();
            BakeAtt bake = h.Add(new BakeAtt());
            h.Wire(bake.Params.Input[0], TwoBranches());
            SelretoAttributes2 att = Att("Walls::Ext", "Type", "Wall");
            att.Material = new Material { Name = "Brick" };
            h.Wire(bake.Params.Input[1], att);
            h.Wire(bake.Params.Input[2], " B1 ");
            h.Solve();
            // Solving alone must not bake; objects appear only after the button press on the next
            // line.
            Assert.Empty(h.Rhino.Objects);
            Host.PressButton(bake);
            List<RhinoObject> objs = h.Rhino.Objects.ToList();
            // The name was wired as " B1 " but the key is looked up as "B1", so the bake name must
            // be trimmed before it becomes part of the key.
            Assert.Equal(new[] { "{0}(0)", "{0}(1)", "{1}(0)" }, objs.Select(o => Tag(o, "B1")).ToArray());
            Assert.All(objs, o => Assert.Equal("Wall", o.Attributes.GetUserString("Type")));
            Assert.All(objs, o => Assert.Equal("Walls::Ext", h.Rhino.Layers[o.Attributes.LayerIndex].FullPath));
            Assert.All(objs, o => Assert.Equal("Brick", h.Rhino.Materials[o.Attributes.MaterialIndex].Name));
            // MaterialFromObject is checked alongside the index, since Rhino only uses an object's
            // MaterialIndex when its material source is the object.
            Assert.All(objs, o => Assert.Equal(ObjectMaterialSource.MaterialFromObject, o.Attributes.MaterialSource));
            Assert.Empty(Host.Messages(bake, GH_RuntimeMessageLevel.Warning));
        }

        [Fact]
        public void BakeObjects_LeavesTheAttributesWiredIntoItUnchanged()
        {
            Host h = new Host();
            var define = h.Add(new Component_ObjAtt());
            h.Wire(define.Params.Input[0], "Type");
            h.Wire(define.Params.Input[1], "Wall");
            BakeAtt bake = h.Add(new BakeAtt());
            h.Wire(bake.Params.Input[0], new Point3d(1, 0, 0));
            // The attributes come straight from Component_ObjAtt's output rather than from a
            // literal, so the bake receives the same instance that the defining component holds.
            bake.Params.Input[1].AddSource(define.Params.Output[0]);
            h.Wire(bake.Params.Input[2], "Run1");
            Host.PressButton(bake);

            Assert.Equal("{0}(0)", Tag(h.Rhino.Objects.Single(), "Run1"));
            // If the bake wrote its tag onto the incoming instance instead of a copy, the
            // definer's output would now carry "BakeName(Run1)".
            var defined = (SelretoAttributes2)define.Params.Output[0].VolatileData.AllData(true).Single();
            Assert.Null(defined.Attributes.GetUserString("BakeName(Run1)"));
        }

        [Fact]
        public void BakeObjects_RebakeUnderSameNameDeletesEarlierObjectsAndGroupsBranches()
        {
            Host h = new Host();
            BakeAtt bake = h.Add(new BakeAtt());
            h.Wire(bake.Params.Input[0], TwoBranches());
            h.Wire(bake.Params.Input[2], "B1");
            // The run input is kept so that expiring it later re-solves with run true, which
            // rebakes without a button press.
            Param_GenericObject run = h.Wire(bake.Params.Input[3], true);
            Host.ClickMenu(bake, "Group Objects in Same Branch"); // re-solves: the first bake
            List<Guid> first = h.Rhino.Objects.Select(o => o.Id).ToList();
            int added = 0, deleted = 0;
            // The counters cover only the second bake. The handlers are removed in finally because
            // RhinoDoc events are static and would otherwise leak into later tests.
            EventHandler<RhinoObjectEventArgs> onAdd = (s, e) => added++, onDel = (s, e) => deleted++;
            RhinoDoc.AddRhinoObject += onAdd;
            RhinoDoc.DeleteRhinoObject += onDel;
            try { run.ExpireSolution(true); }
            finally { RhinoDoc.AddRhinoObject -= onAdd; RhinoDoc.DeleteRhinoObject -= onDel; }
            Assert.Equal(3, first.Count);
            Assert.Equal(new[] { 3, 3 }, new[] { added, deleted });
            List<RhinoObject> objs = h.Rhino.Objects.ToList();
            Assert.Equal(3, objs.Count);
            Assert.DoesNotContain(objs, o => first.Contains(o.Id));
            // Single() requires each object to sit in exactly one group. The two items of branch
            // {0} share a group and the item of {1} gets another.
            int[] groups = objs.Select(o => o.Attributes.GetGroupList().Single()).ToArray();
            Assert.Equal(groups[0], groups[1]);
            Assert.NotEqual(groups[0], groups[2]);
        }

        /// <summary>
        /// null leaves the name input unwired, and "  " is whitespace only; both are expected to
        /// behave as no bake name.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("  ")]
        public void BakeObjects_WithoutBakeNameKeepsEarlierObjectsAndTagsNothing(string name)
        {
            Host h = new Host();
            BakeAtt bake = h.Add(new BakeAtt());
            h.Wire(bake.Params.Input[0], new Point3d(1, 2, 3));
            if (name != null) h.Wire(bake.Params.Input[2], name);
            h.Solve();
            Host.PressButton(bake);
            // The second press must not delete the first press's object, because nothing ties them
            // by name, so two objects remain.
            Host.PressButton(bake);
            List<RhinoObject> objs = h.Rhino.Objects.ToList();
            Assert.Equal(2, objs.Count);
            // With no attributes wired, objects land on whatever layer is current.
            Assert.All(objs, o => Assert.Equal(h.Rhino.Layers.CurrentLayerIndex, o.Attributes.LayerIndex));
            Assert.All(objs, o => Assert.DoesNotContain(o.Attributes.GetUserStrings().AllKeys, k => k.StartsWith("BakeName(")));
            Assert.Equal(new string[0], Host.Messages(bake, GH_RuntimeMessageLevel.Warning).ToArray());
        }

        [Fact]
        public void BakeObjects_ItemThatCannotBakeStopsTheBakeAndKeepsEarlierObjects()
        {
            Host h = new Host();
            BakeAtt bake = h.Add(new BakeAtt());
            Param_GenericObject geo = h.Wire(bake.Params.Input[0], new Point3d(1, 0, 0));
            h.Wire(bake.Params.Input[2], "B1");
            h.Solve();
            Host.PressButton(bake);
            Guid first = h.Rhino.Objects.Single().Id;
            // Appending a string to branch {0} makes the next bake meet an item that is not
            // geometry after the point.
            geo.PersistentData.Append(new GH_String("not geometry"), new GH_Path(0));
            geo.ExpireSolution(true);
            Host.PressButton(bake);
            Assert.Contains("Something went wrong. Please double-triple check your data tree structures to see if they all line up", Host.Messages(bake, GH_RuntimeMessageLevel.Warning));
            // The first object is still found, so the failed bake did not delete earlier "B1"
            // objects. The count of two includes one object from the second bake.
            Assert.Equal(2, h.Rhino.Objects.Count());
            Assert.NotNull(h.Rhino.Objects.Find(first));
        }

        [Fact]
        public void BakeObjects_AttributesCycleOverItemsUpdateLayersAndMismatchedTreeWarns()
        {
            Host h = new Host();
            // Layer "A" already exists and is red; the attribute below asks for blue on the same
            // name.
            int existing = h.Rhino.Layers.Add(new Layer { Name = "A", Color = Color.Red });
            SelretoAttributes2 a = Att("A", null, null);
            a.Layer.Value.Color = Color.Blue;
            BakeAtt bake = h.Add(new BakeAtt());
            h.Wire(bake.Params.Input[0], TwoBranches());
            // The attribute tree has three branches against two in the geometry, and {0} holds a
            // null second item. Expected layers A, A, B show the null item reusing the preceding
            // attribute in its branch. Branch {2} has no geometry and produces the mismatch
            // warning.
            h.Wire(bake.Params.Input[1], new Dictionary<GH_Path, object[]> {
                { new GH_Path(0), new object[] { a, null } },
                { new GH_Path(1), new object[] { Att("B", null, null) } },
                { new GH_Path(2), new object[] { Att("C", null, null) } } });
            h.Solve();
            Host.PressButton(bake);
            Assert.Equal(new[] { "A", "A", "B" }, h.Rhino.Objects.Select(o => h.Rhino.Layers[o.Attributes.LayerIndex].Name).ToArray());
            // Baking onto an existing layer reuses its index, and the next assertion shows its
            // colour is overwritten from red to blue.
            Assert.Equal(existing, h.Rhino.Objects.First().Attributes.LayerIndex);
            Assert.Equal(Color.Blue.ToArgb(), h.Rhino.Layers[existing].Color.ToArgb());
            Assert.Contains("The Attribute Data Tree does not match the Objects Data Tree. Attributes are not assigned as expected", Host.Messages(bake, GH_RuntimeMessageLevel.Warning));
        }

        [Fact]
        public void BakeAll_PressBakesEveryBakeComponentAndSecondButtonIsRefused()
        {
            Host h = new Host();
            // a gets one point and b gets two, so baking every component yields three objects.
            BakeAtt a = h.Add(new BakeAtt()), b = h.Add(new BakeAtt());
            h.Wire(a.Params.Input[0], new Point3d(1, 0, 0));
            h.Wire(b.Params.Input[0], new Point3d(2, 0, 0), new Point3d(3, 0, 0));
            Param_BakeButton button = h.Add(new Param_BakeButton());
            h.Solve();
            Assert.Empty(h.Rhino.Objects);
            // PerformLayout fills Bounds so the click at the rectangle's centre lands on the
            // button.
            button.Attributes.PerformLayout();
            RectangleF r = button.Attributes.Bounds;
            Host.Click(button, new PointF(r.X + r.Width / 2, r.Y + r.Height / 2));
            Assert.Equal(3, h.Rhino.Objects.Count());
            // The button reports released once the click's bake is done.
            Assert.False(button.ButtonPressed);
            // Setting Data and expiring acts as a second press. The count goes from 3 to 6 because
            // no bake name is set, so earlier objects stay, and Data is reset to false afterwards.
            button.Data = true;
            button.ExpireSolution(true);
            Assert.Equal(6, h.Rhino.Objects.Count());
            Assert.False(button.Data);

            List<string> shown = new List<string>();
            // Adding a second button opens a modal form. The Idle handler copies every non-null
            // private string field of each open form, such as its message text, then closes the
            // form so AddObject can return.
            EventHandler close = (s, e) => { foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) { shown.AddRange(f.GetType().GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Select(x => x.GetValue(f) as string).Where(x => x != null)); f.Close(); } };
            Application.Idle += close;
            try { h.Document.AddObject(new Param_BakeButton(), false); }
            finally { Application.Idle -= close; }
            // Only the original button remains on the canvas after the refused addition.
            Assert.Single(h.Document.Objects.OfType<Param_BakeButton>());
            Assert.Contains(shown, s => s.Contains("Only one bake all component is allowed on the canvas"));
        }

        [Fact]
        public void BakeLayer_CreatesThenModifiesLayer()
        {
            Host h = new Host();
            Component_BakeLayer comp = h.Add(new Component_BakeLayer());
            // A nested path with a colour; the second solve below changes the colour on the same
            // SelretoLayer instance.
            SelretoLayer layer = new SelretoLayer("Site::Trees");
            layer.Value.Color = Color.Green;
            Param_GenericObject src = h.Wire(comp.Params.Input[0], layer);
            h.Wire(comp.Params.Input[1], true);
            h.Solve();
            int index = h.Rhino.Layers.FindByFullPath("Site::Trees", -1);
            Assert.True(index > 0);
            Assert.Equal(Color.Green.ToArgb(), h.Rhino.Layers[index].Color.ToArgb());
            layer.Value.Color = Color.Red;
            src.ExpireSolution(true);
            // Re-solving must update the existing layer's colour in place, keeping the same index
            // rather than adding another "Site::Trees".
            Assert.Equal(index, h.Rhino.Layers.FindByFullPath("Site::Trees", -1));
            Assert.Equal(Color.Red.ToArgb(), h.Rhino.Layers[index].Color.ToArgb());
        }

        [Fact]
        public void ModifyAttributes_WritesLayerMaterialNameColourAndUserText()
        {
            Host h = new Host();
            ObjectAttributes start = new ObjectAttributes();
            // "Keep" is set beforehand so the test can show that modifying merges user text
            // instead of replacing it.
            start.SetUserString("Keep", "1");
            Guid id = h.Rhino.Objects.AddPoint(new Point3d(1, 1, 0), start);
            Component_ModifyAtt comp = h.Add(new Component_ModifyAtt());
            h.Wire(comp.Params.Input[0], id);
            SelretoAttributes2 att = Att("Rooms::Kitchen", "Use", "Cook");
            att.Material = new Material { Name = "Tile" };
            // The padded name is expected back as "Wall", so names are trimmed when written.
            att.Attributes.Name = "  Wall ";
            att.Attributes.ColorSource = ObjectColorSource.ColorFromObject;
            att.Attributes.ObjectColor = Color.Blue;
            h.Wire(comp.Params.Input[1], att);
            h.Solve();
            // Solving without the button press must not create the layer.
            Assert.Equal(-1, h.Rhino.Layers.FindByFullPath("Rooms::Kitchen", -1));
            int events = 0;
            EventHandler<RhinoModifyObjectAttributesEventArgs> onMod = (s, e) => events++;
            RhinoDoc.ModifyObjectAttributes += onMod;
            try { Host.PressButton(comp); }
            finally { RhinoDoc.ModifyObjectAttributes -= onMod; }
            ObjectAttributes a = h.Rhino.Objects.Find(id).Attributes;
            Assert.Equal("Rooms::Kitchen", h.Rhino.Layers[a.LayerIndex].FullPath);
            Assert.Equal("Tile", h.Rhino.Materials[a.MaterialIndex].Name);
            Assert.Equal("Wall", a.Name);
            Assert.Equal(Color.Blue.ToArgb(), a.ObjectColor.ToArgb());
            // The plot colour is expected to follow the object colour, both blue.
            Assert.Equal(Color.Blue.ToArgb(), a.PlotColor.ToArgb());
            Assert.Equal(new[] { "1", "Cook" }, new[] { a.GetUserString("Keep"), a.GetUserString("Use") });
            // The edit goes through the document, so ModifyObjectAttributes fires at least once.
            Assert.True(events > 0);
        }

        [Fact]
        public void ModifyAttributes_UnreferencedGeometryWarnsAndChangesNothing()
        {
            Host h = new Host();
            Component_ModifyAtt comp = h.Add(new Component_ModifyAtt());
            // A plain Point3d instead of a document Guid gives geometry with no referenced object.
            // Input 2 set to true makes the component act during the solve.
            h.Wire(comp.Params.Input[0], new Point3d(1, 1, 0));
            h.Wire(comp.Params.Input[1], Att("X", "K", "V"));
            h.Wire(comp.Params.Input[2], true);
            h.Solve();
            Assert.Contains("The object needs to be referenced from the active Rhino document. Otherwise use Modeify Selreto Attributes", Host.Messages(comp, GH_RuntimeMessageLevel.Warning));
            // The warning comes without side effects: layer "X" is never created.
            Assert.Equal(-1, h.Rhino.Layers.FindByFullPath("X", -1));
        }

        [Fact]
        public void RemoveUserText_ClearsObjectUserText()
        {
            Host h = new Host();
            ObjectAttributes start = new ObjectAttributes();
            start.SetUserString("A", "1");
            start.SetUserString("B", "2");
            Guid id = h.Rhino.Objects.AddPoint(new Point3d(0, 0, 5), start);
            // A geometry-level user string is added as well. The attribute count stays 2, but
            // after the press both sets are empty, and the output reports only the two attribute
            // strings.
            h.Rhino.Objects.Find(id).Geometry.SetUserString("G", "3");
            Component_RemoveUserText comp = h.Add(new Component_RemoveUserText());
            h.Wire(comp.Params.Input[0], id);
            h.Solve();
            Assert.Equal(2, h.Rhino.Objects.Find(id).Attributes.UserStringCount);
            Host.PressButton(comp);
            Assert.Equal(0, h.Rhino.Objects.Find(id).Attributes.UserStringCount);
            Assert.Equal(0, h.Rhino.Objects.Find(id).Geometry.UserStringCount);
            Assert.Equal(new object[] { "Removed 2 user attributes from object" }, Host.Values(comp.Params.Output[0]).ToArray());
        }

        [Fact]
        public void ExtendedGeometry_HoldsDocumentObjectByReferenceAndBakes()
        {
            Host h = new Host();
            Guid id = h.Rhino.Objects.AddPoint(new Point3d(4, 5, 6), new ObjectAttributes());
            Param_ExtendedGeometry param = h.Add(new Param_ExtendedGeometry());
            // Wiring a Guid of an existing point makes the parameter hold it as referenced
            // geometry with that ReferenceID.
            h.Wire(param, id);
            h.Solve();
            IGH_GeometricGoo goo = (IGH_GeometricGoo)param.VolatileData.AllData(true).Single();
            Assert.True(goo.IsReferencedGeometry);
            Assert.Equal(id, goo.ReferenceID);
            Assert.True(param.IsBakeCapable);
            List<Guid> ids = new List<Guid>();
            ObjectAttributes att = new ObjectAttributes { Name = "copy" };
            // BakeGeometry adds a new object with the passed attributes; its Id differs from the
            // referenced original, and its location is copied.
            param.BakeGeometry(h.Rhino, att, ids);
            RhinoObject baked = h.Rhino.Objects.Find(ids.Single());
            Assert.NotEqual(id, baked.Id);
            Assert.Equal("copy", baked.Attributes.Name);
            Assert.Equal(new Point3d(4, 5, 6), ((Rhino.Geometry.Point)baked.Geometry).Location);
        }

        [Fact]
        public void CreateAttributedGeometry_DetachesReferenceAndBakesWithItsAttributes()
        {
            Host h = new Host();
            Guid id = h.Rhino.Objects.AddPoint(new Point3d(7, 0, 0), new ObjectAttributes());
            Component_CreateAttributeGeometry comp = h.Add(new Component_CreateAttributeGeometry());
            Param_ExtendedGeometry geo = h.Add(new Param_ExtendedGeometry());
            h.Wire(geo, id);
            // The referenced goo flows from the parameter into the component's first input.
            comp.Params.Input[0].AddSource(geo);
            h.Wire(comp.Params.Input[1], Att(null, "Kind", "Tree"));
            h.Solve();
            Assert.Equal(new string[0], Host.Messages(comp, GH_RuntimeMessageLevel.Error).Concat(Host.Messages(comp, GH_RuntimeMessageLevel.Warning)).ToArray());
            SelretoAttributedGeometry ag = (SelretoAttributedGeometry)comp.Params.Output[0].VolatileData.AllData(true).Single();
            // The output is detached while the upstream goo stays referenced. Detaching therefore
            // produces a new item and does not change the source.
            Assert.False(ag.IsReferencedGeometry);
            Assert.True(((IGH_GeometricGoo)geo.VolatileData.AllData(true).Single()).IsReferencedGeometry);
            Guid bakedId;
            // With null attributes the baked object still carries "Kind", so the attributes held
            // by the attributed geometry are used.
            Assert.True(ag.BakeGeometry(h.Rhino, null, out bakedId));
            RhinoObject baked = h.Rhino.Objects.Find(bakedId);
            Assert.NotEqual(id, baked.Id);
            Assert.Equal("Tree", baked.Attributes.GetUserString("Kind"));
        }

        [Fact]
        public void BakeObsolete_WaitsForTheButtonWithUndoRecordingOn()
        {
            Host h = new Host();
            Component_Bake2_OBSOLETE bake = h.Add(new Component_Bake2_OBSOLETE());
            h.Wire(bake.Params.Input[0], TwoBranches());
            h.Solve();
            Assert.Empty(h.Rhino.Objects);
            // Undo recording stays enabled after a solve that did not bake.
            Assert.True(h.Rhino.UndoRecordingEnabled);
            Host.PressButton(bake);
            Assert.Equal(3, h.Rhino.Objects.Count());
        }

        [Fact]
        public void BakeToFile_WritesObjectsWithAttributesAndLayersToFile()
        {
            Host h = new Host();
            // A unique base path without extension; the component is expected to append ".3dm", as
            // the checks on path + ".3dm" show.
            string path = Path.Combine(Path.GetTempPath(), "selreto-bake-" + Guid.NewGuid().ToString("N"));
            BakeToFile comp = h.Add(new BakeToFile());
            h.Wire(comp.Params.Input[0], new Point3d(1, 0, 0), new Point3d(2, 0, 0));
            h.Wire(comp.Params.Input[1], Att("Out::Pts", "Type", "Pt"));
            h.Wire(comp.Params.Input[2], "F1");
            h.Wire(comp.Params.Input[3], path);
            h.Solve();
            Assert.False(File.Exists(path + ".3dm"));
            Assert.True(h.Rhino.UndoRecordingEnabled);
            Host.PressButton(comp);
            File3dm file = File3dm.Read(path + ".3dm");
            File.Delete(path + ".3dm");
            Assert.Empty(Host.Messages(comp, GH_RuntimeMessageLevel.Warning));
            List<File3dmObject> objs = file.Objects.ToList();
            Assert.Equal(new[] { "{0}(0)", "{0}(1)" }, objs.Select(o => o.Attributes.GetUserString("BakeName(F1)")).ToArray());
            Assert.All(objs, o => Assert.Equal("Pt", o.Attributes.GetUserString("Type")));
            Assert.All(objs, o => Assert.Equal("Out::Pts", file.AllLayers.FindIndex(o.Attributes.LayerIndex).FullPath));
            // Baking to file adds nothing to the active document and does not leave the "Out::Pts"
            // layer behind.
            Assert.Empty(h.Rhino.Objects);
            Assert.Equal(-1, h.Rhino.Layers.FindByFullPath("Out::Pts", -1));
        }
    
        /// <summary>
        /// Unlike the previous test, the path already ends in ".3dm" and no Solve precedes the
        /// press. Three points with the given attributes spread as a flat list into input 1.
        /// </summary>
        static File3dm BakeToFilePressed(Host h, params object[] atts)
        {
            string path = Path.Combine(Path.GetTempPath(), "selreto-bake-" + Guid.NewGuid().ToString("N") + ".3dm");
            BakeToFile comp = h.Add(new BakeToFile());
            h.Wire(comp.Params.Input[0], new Point3d(1, 0, 0), new Point3d(2, 0, 0), new Point3d(3, 0, 0));
            h.Wire(comp.Params.Input[1], atts);
            h.Wire(comp.Params.Input[2], "F1");
            h.Wire(comp.Params.Input[3], path);
            Host.PressButton(comp);
            File3dm file = File3dm.Read(path);
            File.Delete(path);
            return file;
        }

        [Fact]
        public void BakeToFile_EachItemStartsFromItsOwnAttributes()
        {
            File3dm file = BakeToFilePressed(new Host(), Att("A", "Zone", "North"), Att("B", "Fire", "EI60"));
            List<File3dmObject> objs = file.Objects.ToList();
            // With attributes A and B over three points, item 2 cycles back to "North". Item 1 has
            // no "Zone", so user text from item 0 does not carry over into the next item.
            Assert.Equal(new[] { "North", null, "North" }, objs.Select(o => o.Attributes.GetUserString("Zone")).ToArray());
            Assert.Equal(new[] { null, "EI60", null }, objs.Select(o => o.Attributes.GetUserString("Fire")).ToArray());
        }

        [Fact]
        public void BakeToFile_ItemWithoutAttributesKeepsThePreviousItemsLayer()
        {
            File3dm file = BakeToFilePressed(new Host(), Att("A", null, null), null);
            // The null second attribute still leaves every object on "A": item 1 keeps the
            // previous item's layer and item 2 cycles back to the first attribute.
            Assert.All(file.Objects, o => Assert.Equal("A", file.AllLayers.FindIndex(o.Attributes.LayerIndex).FullPath));
        }

        [Fact]
        public void BakeToFile_DeletesOnlyTheLayersItCreated()
        {
            Host h = new Host();
            int keep = h.Rhino.Layers.Add(new Layer { Name = "Keep" });
            h.Rhino.Layers.Add(new Layer { Name = "Me", ParentLayerId = h.Rhino.Layers[keep].Id });
            // "Keep::Me" existed before the bake and must survive. "Arch::Walls" exists only while
            // writing the file and is removed afterwards.
            BakeToFilePressed(h, Att("Keep::Me", null, null), Att("Arch::Walls", null, null));
            Assert.NotEqual(-1, h.Rhino.Layers.FindByFullPath("Keep::Me", -1));
            Assert.Equal(-1, h.Rhino.Layers.FindByFullPath("Arch::Walls", -1));
        }
    }
}
