/*
 * Tests the reference components, which pick objects from the active Rhino document by bake name,
 * user-string key and value, colour, layer, name, type or setting. It also tests the filter
 * components, which sort wired object references by the same criteria. Each test builds a fresh
 * Host, adds named points through Obj, wires inputs and solves. It reads the output back as object
 * names through Label, flat with Found or per branch with Tree. Where values come as a tree, hits
 * land on paths {0;b;i}, b being the value's branch and i its index in it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Selreto.Component.Attributes;
using Selreto.Component.Reference;
using Xunit;

namespace Selreto.Tests
{
    /// <summary>Reference (01) and filter (02) components, on document objects named after their role.</summary>
    public class ReferenceTests
    {
        /// <summary>
        /// Builds attributes with the given name, then reads userStrings as key, value pairs, so an
        /// odd count makes userStrings[i + 1] throw. The set action runs last and may override
        /// anything set before it.
        /// </summary>
        static Guid Obj(Host h, string name, Action<ObjectAttributes> set, params string[] userStrings)
        {
            ObjectAttributes a = new ObjectAttributes { Name = name };
            for (int i = 0; i < userStrings.Length; i += 2) a.SetUserString(userStrings[i], userStrings[i + 1]);
            set?.Invoke(a);
            // The x coordinate is the number of objects already in the document. Points added in a
            // row therefore sit at 0, 1, 2 and stay distinct.
            return h.Rhino.Objects.AddPoint(new Point3d(h.Rhino.Objects.Count(), 0, 0), a);
        }
        static Guid Obj(Host h, string name, params string[] userStrings) => Obj(h, name, null, userStrings);

        /// <summary>
        /// Maps a goo to the name of the document object its ReferenceID points to. A null item
        /// prints "null", which shows gaps inside a branch in Tree.
        /// </summary>
        static string Label(IGH_Goo g) => g == null ? "null" : RhinoDoc.ActiveDoc.Objects.Find(((IGH_GeometricGoo)g).ReferenceID).Attributes.Name;

        /// <summary>The output's objects by name, as "{path}: a b" lines.</summary>
        static List<string> Tree(IGH_Param output)
        {
            IGH_Structure data = output.VolatileData;
            List<string> lines = new List<string>();
            for (int i = 0; i < data.PathCount; i++)
                lines.Add(data.get_Path(i) + ": " + string.Join(" ", data.get_Branch(i).Cast<IGH_Goo>().Select(Label)));
            return lines;
        }

        /// <summary>
        /// AllData(true) skips null items, so Found lists only real hits, space-joined in output
        /// order.
        /// </summary>
        static string Found(IGH_Param output) => string.Join(" ", output.VolatileData.AllData(true).Select(Label));

        static object[] Goos(params Guid[] ids) => ids.Select(id => (object)EF_GH_Convert.IDToGoo(id)).ToArray();

        /// <summary>
        /// Branch i goes to path {i}: Branches(a, b) gives {0}: a and {1}: b.
        /// </summary>
        static Dictionary<GH_Path, object[]> Branches(params object[][] branches)
        {
            Dictionary<GH_Path, object[]> tree = new Dictionary<GH_Path, object[]>();
            for (int i = 0; i < branches.Length; i++) tree.Add(new GH_Path(i), branches[i]);
            return tree;
        }

        // ---- 01 Reference ----

        [Fact]
        public void RefBakeFindsTheBakeNameAndFiltersByKeyAndValue()
        {
            // Keys "BakeName(<name>)" hold the bake name, and their values "{path}(index)" hold
            // the object's place in the baked tree, as the maintain-tree tests show. The roof
            // object carries Type Wall but another bake name, so it is never found for "Walls".
            Host h = new Host();
            Obj(h, "wall", "BakeName(Walls)", "{0}(0)", "Type", "Wall");
            Obj(h, "door", "BakeName(Walls)", "{0}(1)", "Type", "Door");
            Obj(h, "roof", "BakeName(Roof)", "{0}(0)", "Type", "Wall");
            Component_RefBake c = h.Add(new Component_RefBake());
            h.Wire(c.Params.Input[0], "Walls");
            h.Solve();
            Assert.Equal("wall door", Found(c.Params.Output[0]));
            // The output parameter is renamed after the bake name it searched for.
            Assert.Equal("Walls", c.Params.Output[0].Name);

            h.Wire(c.Params.Input[1], "Type");
            // Lower-case "wall" still matches the value "Wall", so case is ignored by default.
            // With key and values wired, each value's hits move to {0;0;i}, i being that value's
            // index.
            h.Wire(c.Params.Input[2], Branches(new object[] { "wall", "Door" }));
            h.Solve();
            Assert.Equal(new[] { "{0;0;0}: wall", "{0;0;1}: door" }, Tree(c.Params.Output[0]));
        }

        [Fact]
        public void RefBakeMaintainingTheTreeRebuildsTheBakedTree()
        {
            Host h = new Host();
            BakeAtt bake = h.Add(new BakeAtt());
            // Two real points in branch {0} and one in {1} are baked as "Walls" by a BakeAtt whose
            // Bake input is true. The "other" object baked as Roof must not show up.
            h.Wire(bake.Params.Input[0], Branches(new object[] { new Point3d(0, 0, 0), new Point3d(1, 0, 0) }, new object[] { new Point3d(2, 0, 0) }));
            h.Wire(bake.Params.Input[2], "Walls");
            h.Wire(bake.Params.Input[3], true);
            Obj(h, "other", "BakeName(Roof)", "{0}(0)");
            Component_RefBake c = h.Add(new Component_RefBake());
            h.Wire(c.Params.Input[0], "Walls");
            Host.ClickMenu(c, "Maintain tree structure");
            h.Solve();

            Assert.Equal("Maintain Structure", c.Message);
            // With the menu on, the tree read back mirrors the baked one in referenced point goo.
            // The values keep their baked coordinates and order.
            Assert.Equal(new[] { "{0}: Referenced Point, Referenced Point", "{1}: Referenced Point" }, Host.Branches(c.Params.Output[0]));
            Assert.Equal(new object[] { new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(2, 0, 0) }, Host.Values(c.Params.Output[0]));
            Assert.All(c.Params.Output[0].VolatileData.AllData(true), g => Assert.True(((IGH_GeometricGoo)g).IsReferencedGeometry));
        }

        [Fact]
        public void RefBakeMaintainingTheTreePutsEachObjectAtItsStoredIndex()
        {
            Host h = new Host();
            // These are added in reverse, so the order "first second" can come only from the
            // stored indices (0) and (1), not from document order.
            Obj(h, "second", "BakeName(Walls)", "{0}(1)");
            Obj(h, "first", "BakeName(Walls)", "{0}(0)");
            Component_RefBake c = h.Add(new Component_RefBake());
            h.Wire(c.Params.Input[0], "Walls");
            Host.ClickMenu(c, "Maintain tree structure");
            h.Solve();
            Assert.Equal(new[] { "{0}: first second" }, Tree(c.Params.Output[0]));
        }

        /// <summary>
        /// Worked cases: in the flat list, "Wal*" matches the Walls bake name only. "*" matches
        /// both bake names but not "loose", which has no BakeName key. With the tree kept, "Wal*"
        /// finds nothing and warns, while "*" finds nothing and stays silent.
        /// </summary>
        [Theory]
        [InlineData("Wal*", false, "wall", "")]
        [InlineData("*", false, "wall roof", "")]
        [InlineData("Wal*", true, "", "* in Bake Name only works when Maintain Tree Structure is unchecked.")]
        [InlineData("*", true, "", "")]
        public void RefBakeWildcardNamesMatchOnlyInTheFlatList(string name, bool maintain, string found, string warning)
        {
            Host h = new Host();
            Obj(h, "wall", "BakeName(Walls)", "{0}(0)");
            Obj(h, "roof", "BakeName(Roof)", "{0}(0)");
            Obj(h, "loose", "Type", "Wall");
            Component_RefBake c = h.Add(new Component_RefBake());
            h.Wire(c.Params.Input[0], name);
            if (maintain) Host.ClickMenu(c, "Maintain tree structure");
            h.Solve();
            Assert.Equal(found, Found(c.Params.Output[0]));
            Assert.Equal(warning, string.Join("", Host.Messages(c, GH_RuntimeMessageLevel.Warning)));
        }

        [Fact]
        public void RefAttGroupsObjectsCarryingTheKeyByTheValueTree()
        {
            Host h = new Host();
            Obj(h, "wall", "Type", "Wall");
            Obj(h, "door", "Type", "Door");
            Obj(h, "slab", "Type", "Slab");
            Obj(h, "other", "Kind", "Wall");
            Component_RefAtt c = h.Add(new Component_RefAtt());
            h.Wire(c.Params.Input[0], "Type");
            // "D*" matches "Door". "Roof" matches nothing yet still yields the empty branch
            // {0;1;0}, so the tree keeps one path per value.
            h.Wire(c.Params.Input[1], Branches(new object[] { "Wall", "D*" }, new object[] { "Roof" }));
            h.Solve();
            Assert.Equal(new[] { "{0;0;0}: wall", "{0;0;1}: door", "{0;1;0}: " }, Tree(c.Params.Output[0]));
        }

        [Theory]
        [InlineData(false, "lower upper")]
        [InlineData(true, "lower")]
        public void RefAttIgnoreCaseMenuDecidesWhetherCaseMatters(bool caseSensitive, string found)
        {
            Host h = new Host();
            Obj(h, "lower", "type", "wall");
            Obj(h, "upper", "TYPE", "WALL");
            Component_RefAtt c = h.Add(new Component_RefAtt());
            h.Wire(c.Params.Input[0], "type");
            h.Wire(c.Params.Input[1], "wall");
            // Ignore Case is on by default. A click turns it off, and then only the exact key
            // "type" with value "wall" matches.
            if (caseSensitive) Host.ClickMenu(c, "Ignore Case");
            h.Solve();
            Assert.Equal(found, Found(c.Params.Output[0]));
        }

        [Fact]
        public void RefColorFindsObjectAndLayerColours()
        {
            Host h = new Host();
            int red = h.Rhino.Layers.Add(new Layer { Name = "Red", Color = Color.Red });
            Obj(h, "own", a => { a.ColorSource = ObjectColorSource.ColorFromObject; a.ObjectColor = Color.Red; });
            Obj(h, "layer", a => a.LayerIndex = red);
            Obj(h, "blue", a => { a.ColorSource = ObjectColorSource.ColorFromObject; a.ObjectColor = Color.Blue; });
            // "layer" takes red from the Red layer and is found along with "own". "faint" differs
            // only in alpha, 254 instead of 255, and is not found, so the comparison includes
            // alpha.
            Obj(h, "faint", a => { a.ColorSource = ObjectColorSource.ColorFromObject; a.ObjectColor = Color.FromArgb(254, Color.Red); });
            Component_RefColor c = h.Add(new Component_RefColor());
            h.Wire(c.Params.Input[0], Color.Red);
            h.Solve();
            Assert.Equal("own layer", Found(c.Params.Output[0]));
        }

        /// <summary>
        /// The short name or the full path "Parent::Child" finds the child object. "par*" matches
        /// the Parent layer and, through its full path, the child as well. Lower-case "child"
        /// matches only while Ignore Case stays on.
        /// </summary>
        [Theory]
        [InlineData("Child", true, "child")]
        [InlineData("Parent::Child", true, "child")]
        [InlineData("par*", true, "parent child")]
        [InlineData("child", true, "child")]
        [InlineData("child", false, "")]
        public void RefLayerMatchesShortNameOrFullPath(string layer, bool ignoreCase, string found)
        {
            Host h = new Host();
            int parent = h.Rhino.Layers.Add(new Layer { Name = "Parent" });
            int child = h.Rhino.Layers.Add(new Layer { Name = "Child", ParentLayerId = h.Rhino.Layers[parent].Id });
            int other = h.Rhino.Layers.Add(new Layer { Name = "Other" });
            Obj(h, "parent", a => a.LayerIndex = parent);
            Obj(h, "child", a => a.LayerIndex = child);
            Obj(h, "other", a => a.LayerIndex = other);
            Component_RefLayer c = h.Add(new Component_RefLayer());
            h.Wire(c.Params.Input[0], layer);
            if (!ignoreCase) Host.ClickMenu(c, "Ignore Case");
            h.Solve();
            Assert.Equal(found, Found(c.Params.Output[0]));
            // The output is named after the last segment of a full path, otherwise after the text
            // as typed, wildcard included.
            Assert.Equal(layer.Contains("::") ? "Child" : layer, c.Params.Output[0].Name);
        }

        /// <summary>
        /// Name matching is case sensitive, so "wall-1" finds nothing. "*" may stand at either end
        /// or in the middle, and hits follow document order, as "*2" gives "Wall-2 Door-2".
        /// </summary>
        [Theory]
        [InlineData("Wall-1", "Wall-1")]
        [InlineData("Wall*", "Wall-1 Wall-2")]
        [InlineData("*2", "Wall-2 Door-2")]
        [InlineData("*all*", "Wall-1 Wall-2")]
        [InlineData("W*2", "Wall-2")]
        [InlineData("wall-1", "")]
        public void RefNameMatchesWildcards(string name, string found)
        {
            Host h = new Host();
            foreach (string n in new[] { "Wall-1", "Wall-2", "Door-2", "" }) Obj(h, n);
            Component_RefName c = h.Add(new Component_RefName());
            h.Wire(c.Params.Input[0], name);
            h.Solve();
            Assert.Equal(found, Found(c.Params.Output[0]));
        }

        [Fact]
        public void RefTypeGroupsDocumentObjectsByTypeBranch()
        {
            Host h = new Host();
            Obj(h, "point");
            h.Rhino.Objects.AddLine(new Line(new Point3d(0, 0, 0), new Point3d(1, 0, 0)), new ObjectAttributes { Name = "line" });
            h.Rhino.Objects.AddTextDot("x", new Point3d(0, 0, 0), new ObjectAttributes { Name = "dot" });
            Component_RefType c = h.Add(new Component_RefType());
            // 13 is the value of Dot in EF_ObjectTypes.EFObjectTypeInternal.
            h.Wire(c.Params.Input[0], Branches(new object[] { "Curve" }, new object[] { "13" }));
            // Branch {0} holds "Curve" and branch {1} the number, so the line lands at {0;0;0},
            // the dot at {0;1;0} and the point nowhere.
            h.Solve();
            Assert.Equal(new[] { "{0;0;0}: line", "{0;1;0}: dot" }, Tree(c.Params.Output[0]));
        }

        [Fact]
        public void RefTypeLeavesTheTextItIsGivenUnchanged()
        {
            Host h = new Host();
            Component_RefType c = h.Add(new Component_RefType());
            var source = h.Wire(c.Params.Input[0], "Line", "13");
            h.Solve();
            // After solving, the wired source still holds "Line" and "13" as given, so the
            // component does not rewrite its input.
            Assert.Equal(new object[] { "Line", "13" }, Host.Values(source));
        }

        // ---- 02 Filter ----

        [Fact]
        public void FilterAttSortsObjectsAndTheirSecondaryStreamByValue()
        {
            Host h = new Host();
            Guid wall = Obj(h, "wall", "Type", "Wall");
            Guid door = Obj(h, "door", "Type", "Door");
            Guid slab = Obj(h, "slab", "Type", "Slab");
            Component_FilterAtt c = h.Add(new Component_FilterAtt());
            // Registering a fourth input at index 3 and running VariableParameterMaintenance adds
            // the secondary stream, whose items travel with their objects.
            c.Params.RegisterInputParam(c.CreateParameter(GH_ParameterSide.Input, 3), 3);
            c.VariableParameterMaintenance();
            h.Wire(c.Params.Input[0], Goos(wall, door, slab));
            h.Wire(c.Params.Input[1], "Type");
            h.Wire(c.Params.Input[2], "door", "Wall");
            h.Wire(c.Params.Input[3], "w", "d", "s");
            h.Solve();

            // Results follow the order of the values, not of the objects: "door" comes first
            // though wired second, and it matches "Door" regardless of case. Output 1 repeats the
            // key, output 2 gives the value as typed and output 3 the secondary items. So "w d s"
            // becomes "d w", and "s" drops with the unmatched slab.
            Assert.Equal(new[] { "{0;0;0}: door", "{0;0;1}: wall" }, Tree(c.Params.Output[0]));
            Assert.Equal(new[] { "{0;0;0}: Type", "{0;0;1}: Type" }, Host.Branches(c.Params.Output[1]));
            Assert.Equal(new[] { "{0;0;0}: door", "{0;0;1}: Wall" }, Host.Branches(c.Params.Output[2]));
            Assert.Equal(new[] { "{0;0;0}: d", "{0;0;1}: w" }, Host.Branches(c.Params.Output[3]));
        }

        [Fact]
        public void FilterAttKeepsTheSecondaryStreamInStepWithoutAKeyOrWithAPatternMatch()
        {
            // "bare" has no Type key and "W*" is a pattern. Still, "b" drops with its object and
            // "w" follows wall, with no warning raised.
            Host h = new Host();
            Guid wall = Obj(h, "wall", "Type", "Wall");
            Guid bare = Obj(h, "bare");
            Guid door = Obj(h, "door", "Type", "Door");
            Component_FilterAtt c = h.Add(new Component_FilterAtt());
            c.Params.RegisterInputParam(c.CreateParameter(GH_ParameterSide.Input, 3), 3);
            c.VariableParameterMaintenance();
            h.Wire(c.Params.Input[0], Goos(wall, bare, door));
            h.Wire(c.Params.Input[1], "Type");
            h.Wire(c.Params.Input[2], "door", "W*");
            h.Wire(c.Params.Input[3], "w", "b", "d");
            h.Solve();
            Assert.Empty(Host.Messages(c, GH_RuntimeMessageLevel.Warning));
            Assert.Equal(new[] { "{0;0;0}: d", "{0;0;1}: w" }, Host.Branches(c.Params.Output[3]));
        }

        [Fact]
        public void FilterAttReportsMixedInputsAndMismatchedSecondaryStreams()
        {
            Host h = new Host();
            Guid wall = Obj(h, "wall", "Type", "Wall");
            Component_FilterAtt c = h.Add(new Component_FilterAtt());
            c.Params.RegisterInputParam(c.CreateParameter(GH_ParameterSide.Input, 3), 3);
            c.VariableParameterMaintenance();
            Grasshopper.Kernel.Parameters.Param_GenericObject objects = h.Wire(c.Params.Input[0], Goos(wall));
            h.Wire(c.Params.Input[1], "Type");
            h.Wire(c.Params.Input[2], "Wall");
            // Two secondary items against one object raise the "identical structures" warning.
            // Filtering still goes on, and wall is found.
            h.Wire(c.Params.Input[3], "a", "b");
            h.Solve();
            Assert.Contains("identical structures", string.Join("", Host.Messages(c, GH_RuntimeMessageLevel.Warning)));
            Assert.Equal("wall", Found(c.Params.Output[0]));

            // Appending text to the object input mixes text with geometry. ExpireSolution(true)
            // re-solves at once, so the error and the empty output can be checked without calling
            // Solve.
            objects.PersistentData.Append(new GH_String("Referenced text"));
            objects.ExpireSolution(true);
            Assert.Equal(new[] { "All inputs should be either geometrical, or attributes, but not a mixture" }, Host.Messages(c, GH_RuntimeMessageLevel.Error));
            Assert.Empty(Host.Values(c.Params.Output[0]));
        }

        [Fact]
        public void FilterColorGroupsGeometryByColourBranch()
        {
            Host h = new Host();
            int red = h.Rhino.Layers.Add(new Layer { Name = "Red", Color = Color.Red });
            Guid own = Obj(h, "own", a => { a.ColorSource = ObjectColorSource.ColorFromObject; a.ObjectColor = Color.Blue; });
            Guid layer = Obj(h, "layer", a => a.LayerIndex = red);
            Guid black = Obj(h, "black");
            Component_FilterColor c = h.Add(new Component_FilterColor());
            h.Wire(c.Params.Input[0], Goos(own, layer, black));
            // Colour order sets the branches: red first, matched by "layer" through its layer,
            // then blue, matched by "own". "black" matches neither and is dropped.
            h.Wire(c.Params.Input[1], Color.Red, Color.Blue);
            h.Solve();
            Assert.Equal(new[] { "{0;0;0}: layer", "{0;0;1}: own" }, Tree(c.Params.Output[0]));
        }

        /// <summary>
        /// With visibility ignored, "*" keeps both objects. The "Only visible objects" menu then
        /// drops "other", whose layer is hidden.
        /// </summary>
        [Theory]
        [InlineData("Child", false, "child")]
        [InlineData("Parent::Child", false, "child")]
        [InlineData("*", false, "child other")]
        [InlineData("*", true, "child")]
        public void FilterLayerKeepsObjectsOnMatchingVisibleLayers(string pattern, bool onlyVisible, string found)
        {
            Host h = new Host();
            int parent = h.Rhino.Layers.Add(new Layer { Name = "Parent" });
            int child = h.Rhino.Layers.Add(new Layer { Name = "Child", ParentLayerId = h.Rhino.Layers[parent].Id });
            int other = h.Rhino.Layers.Add(new Layer { Name = "Other", IsVisible = false });
            Guid[] ids = { Obj(h, "child", a => a.LayerIndex = child), Obj(h, "other", a => a.LayerIndex = other) };
            Component_FilterLayer c = h.Add(new Component_FilterLayer());
            h.Wire(c.Params.Input[0], Goos(ids));
            h.Wire(c.Params.Input[1], pattern);
            if (onlyVisible) Host.ClickMenu(c, "Only visible objects");
            h.Solve();
            Assert.Equal(found, Found(c.Params.Output[0]));
        }

        [Fact]
        public void FilterNameGroupsGeometryByNameBranch()
        {
            Host h = new Host();
            Guid[] ids = { Obj(h, "Wall-1"), Obj(h, "Door-1"), Obj(h, "Wall-2") };
            Component_FilterName c = h.Add(new Component_FilterName());
            h.Wire(c.Params.Input[0], Goos(ids));
            // Lower-case "wall*" still finds Wall-1 and Wall-2 here, whereas RefName finds nothing
            // for "wall-1".
            h.Wire(c.Params.Input[1], Branches(new object[] { "wall*" }, new object[] { "Door-1" }));
            h.Solve();
            Assert.Equal(new[] { "{0;0;0}: Wall-1 Wall-2", "{0;1;0}: Door-1" }, Tree(c.Params.Output[0]));
        }

        [Theory]
        [InlineData("Dot", "dot dot")]
        [InlineData("13", "dot dot")]
        [InlineData("*", "point line dot dot")]
        [InlineData("Curve", "line")]
        [InlineData("Point", "point")]
        public void FilterTypePassesOnlyMatchingItems(string type, string found)
        {
            Host h = new Host();
            Guid point = Obj(h, "point");
            Guid line = h.Rhino.Objects.AddLine(new Line(new Point3d(0, 0, 0), new Point3d(1, 0, 0)), new ObjectAttributes { Name = "line" });
            Guid dot = h.Rhino.Objects.AddTextDot("x", new Point3d(0, 0, 0), new ObjectAttributes { Name = "dot" });
            Component_FilterType c = h.Add(new Component_FilterType());
            // The dot is wired twice and both copies pass, so duplicates survive. The name "Dot"
            // and the number give the same result, and "*" passes all four items.
            h.Wire(c.Params.Input[0], Goos(point, line, dot, dot));
            h.Wire(c.Params.Input[1], type);
            h.Solve();
            Assert.Equal(found, Found(c.Params.Output[0]));
        }

        /// <summary>
        /// With nothing wired, only "shown" is found. True on input 1 adds the hidden object, and
        /// false on input 4 then drops the shown one.
        /// </summary>
        [Theory]
        [InlineData(null, null, "shown")]
        [InlineData(true, null, "shown hidden")]
        [InlineData(true, false, "hidden")]
        public void FilterSettingFindsDocumentObjectsBySetting(bool? hidden, bool? normal, string found)
        {
            Host h = new Host();
            Obj(h, "shown");
            Obj(h, "hidden", a => a.Visible = false);
            Component_Filter_Setting c = h.Add(new Component_Filter_Setting());
            if (hidden.HasValue) h.Wire(c.Params.Input[1], hidden.Value);
            if (normal.HasValue) h.Wire(c.Params.Input[4], normal.Value);
            h.Solve();
            Assert.Equal(found, Found(c.Params.Output[0]));
        }

        // ---- the reference base ----

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void UpdateButtonOrMenuReReferencesWhileAutoUpdateIsOff(bool button)
        {
            Host h = new Host();
            Obj(h, "first", "Type", "Wall");
            Component_RefAtt c = h.Add(new Component_RefAtt());
            h.Wire(c.Params.Input[0], "Type");
            h.Wire(c.Params.Input[1], "Wall");
            h.Solve();
            // "second" is added after the solve, so it stays unseen until the button or the
            // "Update Component" menu re-references.
            Obj(h, "second", "Type", "Wall");
            Assert.Equal("first", Found(c.Params.Output[0]));
            if (button) Host.PressButton(c); else Host.ClickMenu(c, "Update Component");
            Assert.Equal("first second", Found(c.Params.Output[0]));
        }

        [Fact]
        public void AutoUpdateFollowsAddedChangedAndDeletedObjects()
        {
            Host h = new Host();
            Obj(h, "first", "BakeName(Walls)", "{0}(0)");
            Component_RefBake c = h.Add(new Component_RefBake());
            h.Wire(c.Params.Input[0], "Walls");
            // In this test a click on this item makes the component follow document events and
            // solves it, since the output is read without a Solve call.
            Host.ClickMenu(c, "Disable auto update referenced objects");
            Assert.Equal("first", Found(c.Params.Output[0]));

            Guid second = Obj(h, "second", "BakeName(Walls)", "{0}(1)");
            // "quiet" carries Do_Not_Trigger_Update, so adding it leaves the output at "first
            // second". It appears once the next unmarked change refreshes the whole search.
            Obj(h, "quiet", "BakeName(Walls)", "{0}(2)", "Do_Not_Trigger_Update", "True");
            Assert.Equal("first second", Found(c.Params.Output[0]));

            RhinoObject obj = h.Rhino.Objects.Find(second);
            ObjectAttributes moved = obj.Attributes.Duplicate();
            moved.DeleteUserString("BakeName(Walls)");
            h.Rhino.Objects.ModifyAttributes(obj, moved, true);
            Assert.Equal("first quiet", Found(c.Params.Output[0]));

            h.Rhino.Objects.Delete(h.Rhino.Objects.First(o => o.Attributes.Name == "first"), true);
            Assert.Equal("quiet", Found(c.Params.Output[0]));
            Host.ClickMenu(c, "Disable auto update referenced objects"); // RhinoDoc's events are static: mute it for later tests
        }

        [Theory]
        [InlineData(typeof(Component_RefBake))]
        [InlineData(typeof(Component_RefLayer))]
        [InlineData(typeof(Component_RefType))]
        [InlineData(typeof(Component_FilterLayer))]
        public void RemovedComponentStopsListeningToTheDocument(Type type)
        {
            Host h = new Host();
            int walls = h.Rhino.Layers.Add(new Layer { Name = "Walls" });
            Guid id = Obj(h, "wall", a => a.LayerIndex = walls, "BakeName(Walls)", "{0}(0)");
            var c = h.Add((GH_Component)Activator.CreateInstance(type));
            // Component_FilterLayer takes the references on input 0 and the layer text on input 1;
            // the others take their text on input 0. Component_RefType gets "*", and the others
            // get "Walls", the object's bake name and layer name.
            int input = c is Component_FilterLayer ? 1 : 0;
            if (input == 1) ((GH_PersistentParam<IGH_GeometricGoo>)c.Params.Input[0]).SetPersistentData(Goos(id));
            ((GH_PersistentParam<GH_String>)c.Params.Input[input]).SetPersistentData(c is Component_RefType ? "*" : "Walls");
            Host.ClickMenu(c, "Disable auto update referenced objects");
            Assert.Equal("wall", Found(c.Params.Output[0]));

            // After removal, the deletion and the new object must not reach the component. The
            // test passes if these document events raise nothing.
            h.Document.RemoveObject(c, false);
            h.Rhino.Objects.Delete(h.Rhino.Objects.Find(id), true);
            Obj(h, "later", a => a.LayerIndex = walls, "BakeName(Walls)", "{0}(1)");
        }

        [Fact]
        public void OnlyVisibleObjectsMenuDropsHiddenObjects()
        {
            Host h = new Host();
            // One object is shown, one is hidden itself, and one sits on a hidden layer. All three
            // are found by default; the menu drops both hidden ones and re-solves without a Solve
            // call.
            int off = h.Rhino.Layers.Add(new Layer { Name = "Off", IsVisible = false });
            Obj(h, "Wall-shown");
            Obj(h, "Wall-hidden", a => a.Visible = false);
            Obj(h, "Wall-off", a => a.LayerIndex = off);
            Component_RefName c = h.Add(new Component_RefName());
            h.Wire(c.Params.Input[0], "Wall*");
            h.Solve();
            Assert.Equal("Wall-shown Wall-hidden Wall-off", Found(c.Params.Output[0]));
            Host.ClickMenu(c, "Only visible objects");
            Assert.Equal("Wall-shown", Found(c.Params.Output[0]));
        }
    }
}
