/*
 * Tests the tree-reshaping data components through Host. Trees are built from path strings and
 * item arrays by Tree and Items, and outputs are compared as "path: items" strings from
 * Host.Branches or as flat values from Host.Values. InsertInput and RemoveInput replay the
 * canvas's steps on variable components, and MenuChecked reads a menu item's check state. Menu
 * clicks are expected to recompute without a further Solve, and one test writes a component to a
 * GH_Chunk and reads it into a new instance.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Selreto.Component.Data;
using Xunit;

namespace Selreto.Tests
{
    /// <summary>Panel "07 Data": components that reshape trees, solved by the stand-in GH_Document.</summary>
    public class DataTests
    {
        /// <summary>
        /// Takes pairs of path string and item array. For example, Tree("{0}", Items("a"), "{1}",
        /// Items()) gives branch {0} with "a" and an empty branch {1}. A repeated path makes
        /// Dictionary.Add throw.
        /// </summary>
        static Dictionary<GH_Path, object[]> Tree(params object[] pathsAndItems)
        {
            var tree = new Dictionary<GH_Path, object[]>();
            for (int i = 0; i < pathsAndItems.Length; i += 2)
            {
                GH_Path.TryParse((string)pathsAndItems[i], out GH_Path path);
                tree.Add(path, (object[])pathsAndItems[i + 1]);
            }
            return tree;
        }

        /// <summary>
        /// Items() gives an empty branch, and nulls inside the arguments stay as null items.
        /// </summary>
        static object[] Items(params object[] items) { return items; }

        /// <summary>Plays the user inserting an input at the end, as the canvas does for a variable component.</summary>
        static IGH_Param InsertInput(GH_Component component)
        {
            var variable = (IGH_VariableParameterComponent)component;
            int index = component.Params.Input.Count;
            // A new input is only inserted at the current end, and the component must accept that
            // index.
            Assert.True(variable.CanInsertParameter(GH_ParameterSide.Input, index));
            IGH_Param param = variable.CreateParameter(GH_ParameterSide.Input, index);
            component.Params.RegisterInputParam(param, index);
            // Maintenance runs after registration so the component can name the new input, for
            // example "2". The parameters-changed signal and the expiry follow, so the next Solve
            // recomputes with the new shape.
            variable.VariableParameterMaintenance();
            component.Params.OnParametersChanged();
            component.ExpireSolution(false);
            return param;
        }

        /// <summary>Plays the user removing an input, as the canvas does: destroy, unregister, maintain.</summary>
        static void RemoveInput(GH_Component component, int index)
        {
            var variable = (IGH_VariableParameterComponent)component;
            Assert.True(variable.CanRemoveParameter(GH_ParameterSide.Input, index));
            // The component destroys its side of the parameter first, and only then is the
            // parameter unregistered from the list, while it can still be found at that index.
            Assert.True(variable.DestroyParameter(GH_ParameterSide.Input, index));
            component.Params.UnregisterInputParameter(component.Params.Input[index]);
            variable.VariableParameterMaintenance();
            component.Params.OnParametersChanged();
            component.ExpireSolution(false);
        }

        /// <summary>
        /// Builds a new drop-down from the component's own menu and reads the first item with that
        /// exact text. First throws when no item matches.
        /// </summary>
        static bool MenuChecked(IGH_DocumentObject obj, string text)
        {
            var menu = new ToolStripDropDown();
            obj.AppendMenuItems(menu);
            return menu.Items.OfType<ToolStripMenuItem>().First(m => m.Text == text).Checked;
        }

        [Fact]
        public void CleanParallelDropsNullsInStepAndRemovesEmptyBranchesFromTheMenu()
        {
            var host = new Host();
            var clean = host.Add(new Component_CleanParallel());
            // Nulls sit at index 1 of {0} and fill all of {1}, so the secondary tree loses 2 in
            // {0} and both items in {1}.
            host.Wire(clean.Params.Input[0], Tree("{0}", Items("a", null, "b"), "{1}", Items(null, null), "{2}", Items("c")));
            host.Wire(clean.Params.Input[1], Tree("{0}", Items(1, 2, 3), "{1}", Items(4, 5), "{2}", Items(6)));
            host.Solve();

            // Empty branches are kept by default: {1} stays as an empty branch in both outputs.
            Assert.Equal("Retain Empty", clean.Message);
            Assert.Equal(new[] { "{0}: a, b", "{1}: ", "{2}: c" }, Host.Branches(clean.Params.Output[0]));
            Assert.Equal(new[] { "{0}: 1, 3", "{1}: ", "{2}: 6" }, Host.Branches(clean.Params.Output[1]));

            // Removing empty branches drops {1} from the primary and secondary outputs alike, with
            // no further Solve.
            Host.ClickMenu(clean, "Remove Empty Branches");

            Assert.Equal("Remove Empty", clean.Message);
            Assert.Equal(new[] { "{0}: a, b", "{2}: c" }, Host.Branches(clean.Params.Output[0]));
            Assert.Equal(new[] { "{0}: 1, 3", "{2}: 6" }, Host.Branches(clean.Params.Output[1]));
        }

        [Theory]
        [InlineData(true, "Input trees must have equal number of paths")]
        [InlineData(false, "Lists within branches must have equal lengths")]
        public void CleanParallelWarnsOnMismatchedSecondaryAndSetsNoPrimary(bool twoPaths, string warning)
        {
            var host = new Host();
            var clean = host.Add(new Component_CleanParallel());
            host.Wire(clean.Params.Input[0], Tree("{0}", Items("a", "b"), "{1}", Items("c"), "{2}", Items("d")));
            // The first case gives the secondary tree 2 paths against 3. The second keeps 3 paths
            // but pairs 3 items with 2 in {0}.
            host.Wire(clean.Params.Input[1], twoPaths
                ? Tree("{0}", Items(1, 2), "{1}", Items(3))
                : Tree("{0}", Items(1, 2, 3), "{1}", Items(4), "{2}", Items(5)));
            host.Solve();

            Assert.Equal(new[] { warning }, Host.Messages(clean, GH_RuntimeMessageLevel.Warning));
            // Either mismatch leaves the primary output with no branches.
            Assert.Empty(Host.Branches(clean.Params.Output[0]));
        }

        [Fact]
        public void GraftParallelGraftsPrimaryPerItemAndRepeatsTheSecondaryBranch()
        {
            var host = new Host();
            var graft = host.Add(new Component_GraftParallel());
            host.Wire(graft.Params.Input[0], Tree("{0}", Items("a", "b"), "{1}", Items("c")));
            host.Wire(graft.Params.Input[1], Tree("{0}", Items(1), "{1}", Items(2, 3)));
            host.Solve();

            Assert.Equal("No Clean", graft.Message);
            // Each primary item gets its own path {branch;index}. Branch {0} holds a and b, which
            // gives {0;0} and {0;1}.
            Assert.Equal(new[] { "{0;0}: a", "{0;1}: b", "{1;0}: c" }, Host.Branches(graft.Params.Output[0]));
            // The secondary branch is repeated onto every new path of its primary branch: {0}'s
            // single 1 appears twice, and {1}'s 2, 3 once.
            Assert.Equal(new[] { "{0;0}: 1", "{0;1}: 1", "{1;0}: 2, 3" }, Host.Branches(graft.Params.Output[1]));
        }

        [Fact]
        public void GraftParallelKeepsPrimaryAndSecondaryPathsInStepForNullsAndEmptyBranches()
        {
            var host = new Host();
            var graft = host.Add(new Component_GraftParallel());
            // Without cleaning, nulls and NaN still take paths. The empty branch {1} still yields
            // one path {1;0}, so the secondary stays in step.
            host.Wire(graft.Params.Input[0], Tree("{0}", Items(null, "a", null), "{1}", Items(), "{2}", Items("c", double.NaN, "d")));
            host.Wire(graft.Params.Input[1], Tree("{0}", Items(1), "{1}", Items(2), "{2}", Items(3)));
            host.Solve();

            var paths = new[] { "{0;0}", "{0;1}", "{0;2}", "{1;0}", "{2;0}", "{2;1}", "{2;2}" };
            Assert.Equal(paths, Host.Branches(graft.Params.Output[0]).Select(l => l.Split(':')[0]));
            Assert.Equal(paths, Host.Branches(graft.Params.Output[1]).Select(l => l.Split(':')[0]));
        }

        [Fact]
        public void GraftParallelCleanTreeGivesEveryNullAnEmptySecondaryList()
        {
            var host = new Host();
            var graft = host.Add(new Component_GraftParallel());
            host.Wire(graft.Params.Input[0], Tree("{0}", Items("a", null, "b", null)));
            host.Wire(graft.Params.Input[1], Tree("{0}", Items("s0", "s1")));
            // The click alone recomputes. A null primary item then gets an empty secondary list,
            // while every other item gets the whole secondary branch.
            Host.ClickMenu(graft, "Clean Tree");

            Assert.Equal(new[] { "{0;0}: s0, s1", "{0;1}: ", "{0;2}: s0, s1", "{0;3}: " }, Host.Branches(graft.Params.Output[1]));
        }

        [Fact]
        public void GraftParallelCleanTreeChoiceSurvivesWriteAndRead()
        {
            var first = new Host();
            var graft = first.Add(new Component_GraftParallel());
            // Only one input is wired, since this first host is used only to set the menu choice.
            first.Wire(graft.Params.Input[0], "a");
            Host.ClickMenu(graft, "Clean Tree");
            Assert.Equal("Clean", graft.Message);

            var archive = new GH_Chunk("Component");
            // The component is written to an archive and read into a new instance, which never
            // went through the menu.
            graft.Write(archive);
            var copy = new Component_GraftParallel();
            copy.Read(archive);

            Assert.Equal(graft.Message, copy.Message);
            // The read copy must show both the "Clean" message and the checked menu item.
            Assert.True(MenuChecked(copy, "Clean Tree"));

            // The read copy cleans: a null item leaves an empty primary branch and an empty secondary one.
            var second = new Host();
            second.Add(copy);
            second.Wire(copy.Params.Input[0], Tree("{0}", Items(null, "b")));
            second.Wire(copy.Params.Input[1], Tree("{0}", Items(7)));
            second.Solve();
            Assert.Equal(new[] { "{0;0}: ", "{0;1}: b" }, Host.Branches(copy.Params.Output[0]));
            Assert.Equal(new[] { "{0;0}: ", "{0;1}: 7" }, Host.Branches(copy.Params.Output[1]));
        }

        [Fact]
        public void DuplicateDataRepeatsSecondaryPerSourceItemAndTheMenuKeepsNulls()
        {
            var host = new Host();
            var dup = host.Add(new Component_DuplicateData());
            host.Wire(dup.Params.Input[0], Tree("{0}", Items("x", null), "{1}", Items("y", "z")));
            host.Wire(dup.Params.Input[1], Tree("{0}", Items("a"), "{1}", Items("b")));
            host.Solve();

            // The primary values pass through unchanged, null included.
            Assert.Equal(new object[] { "x", null, "y", "z" }, Host.Values(dup.Params.Output[0]));
            // Each primary item gets a copy of all secondary values a, b. Cleaning skips the null,
            // so 3 items times 2 gives 6.
            Assert.Equal(new object[] { "a", "b", "a", "b", "a", "b" }, Host.Values(dup.Params.Output[1]));

            Host.ClickMenu(dup, "Don't Clean Tree");

            Assert.Equal("No Clean", dup.Message);
            // Without cleaning, the null also gets its copy: 4 items times 2 gives 8.
            Assert.Equal(8, Host.Values(dup.Params.Output[1]).Count);
            Assert.False(MenuChecked(dup, "Clean Tree"));
        }

        [Fact]
        public void ShortestTrimsEveryWiredInputIncludingOneTheUserAdded()
        {
            var host = new Host();
            var shortest = host.Add(new Component_Shortest());
            host.Wire(shortest.Params.Input[0], Tree("{0}", Items(1, 2, 3), "{1}", Items(4, 5)));
            host.Wire(shortest.Params.Input[1], Items("a", "b", "c", "d", "e", "f"));
            // The inserted input sits at index 2 and comes with its own output, for 3 outputs in
            // all.
            IGH_Param added = InsertInput(shortest);
            host.Wire(added, Items("x", "y", "z"));
            host.Solve();

            Assert.Equal("2", added.NickName);
            Assert.Equal("Shortest", shortest.NickName);
            Assert.Equal(3, shortest.Params.Output.Count);
            // Every output holds three items: input 1's six values are cut to a, b, c, and output
            // 0 keeps 1, 2, 3 of its five.
            Assert.Equal(new object[] { 1, 2, 3 }, Host.Values(shortest.Params.Output[0]));
            Assert.Equal(new object[] { "a", "b", "c" }, Host.Values(shortest.Params.Output[1]));
            Assert.Equal(new object[] { "x", "y", "z" }, Host.Values(shortest.Params.Output[2]));

            // Removing input 1 takes its output along, so the added input keeps its own output.
            RemoveInput(shortest, 1);
            host.Solve();
            // The outputs left are "P" and "2", so the removed input's output went with it and the
            // added input's data stays on its own output.
            Assert.Equal(new[] { "P", "2" }, shortest.Params.Output.Select(p => p.NickName));
            Assert.Equal(new object[] { "x", "y", "z" }, Host.Values(shortest.Params.Output[1]));
        }

        [Fact]
        public void ShortestCountsAnEmptyWiredListButNotAnUnwiredInput()
        {
            var host = new Host();
            var shortest = host.Add(new Component_Shortest());
            host.Wire(shortest.Params.Input[0], Items(1, 2));
            host.Solve();
            Assert.Equal(new object[] { 1, 2 }, Host.Values(shortest.Params.Output[0]));
            // The unwired input's output has no branches, and it does not shorten the wired one.
            Assert.Empty(Host.Branches(shortest.Params.Output[1]));

            host.Wire(shortest.Params.Input[1], Items());
            host.Solve();
            // A wired empty list counts as length 0 and empties every output.
            Assert.Empty(Host.Values(shortest.Params.Output[0]));
        }

        [Fact]
        public void CreateTreePutsEachItemOnItsPathAndEnsuresEmptyPaths()
        {
            var host = new Host();
            var create = host.Add(new Component_CreateTree());
            host.Wire(create.Params.Input[0], Tree("{0}", Items("a", "b"), "{1}", Items("c")));
            // The path tree runs parallel to the item tree: a goes to {1;0}, b to {0} and c to
            // {1;0}. The extra path {5} is only required to exist and ends up empty.
            host.Wire(create.Params.Input[1], Tree("{0}", Items("{1;0}", "{0}"), "{1}", Items("{1;0}")));
            host.Wire(create.Params.Input[2], Items("{5}"));
            host.Solve();

            Assert.Equal(new[] { "{0}: b", "{1;0}: a, c", "{5}: " }, Host.Branches(create.Params.Output[0]));
        }

        [Fact]
        public void CreateTreeWarnsWhenItemAndPathCountsDiffer()
        {
            var host = new Host();
            var create = host.Add(new Component_CreateTree());
            host.Wire(create.Params.Input[0], Items("a", "b"));
            host.Wire(create.Params.Input[1], Items("{0}"));
            host.Solve();

            // Two items against one path warn, and nothing is output.
            Assert.Equal(new[] { "Input trees must have equal number of items" }, Host.Messages(create, GH_RuntimeMessageLevel.Warning));
            Assert.Empty(Host.Branches(create.Params.Output[0]));
        }

        [Fact]
        public void ShiftMatchMovesEachBranchOntoTheGuidePathsByIndex()
        {
            var host = new Host();
            var shift = host.Add(new Component_ShiftMatch());
            host.Wire(shift.Params.Input[0], Tree("{0}", Items("a", "b"), "{1}", Items("c"), "{2}", Items("d")));
            host.Wire(shift.Params.Input[1], Tree("{5;0;0}", Items("x"), "{5;0;1}", Items("y"), "{5;1;0}", Items("z")));
            host.Solve();

            // The branches are moved by index onto the guide's paths: {0} to {5;0;0}, {1} to
            // {5;0;1} and {2} to {5;1;0}. The guide's own items x, y, z do not appear in the
            // output.
            Assert.Equal(new[] { "{5;0;0}: a, b", "{5;0;1}: c", "{5;1;0}: d" }, Host.Branches(shift.Params.Output[0]));
        }

        [Theory]
        [InlineData("{9;9}", "{9;9}: a, b, c, d")]
        [InlineData("{0},{1},{2},{3}", "error")]
        public void ShiftMatchFlattensIntoOneGuidePathOrFailsWhenPathsMergeAway(string guidePaths, string expected)
        {
            var host = new Host();
            var shift = host.Add(new Component_ShiftMatch());
            host.Wire(shift.Params.Input[0], Tree("{0;0}", Items("a"), "{0;1}", Items("b"), "{1;0}", Items("c"), "{1;1}", Items("d")));
            // Every guide path gets one placeholder item "g", since only the guide's paths matter
            // here.
            host.Wire(shift.Params.Input[1], Tree(guidePaths.Split(',').SelectMany(p => new object[] { p, Items("g") }).ToArray()));
            host.Solve();

            if (expected == "error")
            {
                // Culling {0;0},{0;1} and {1;0},{1;1} to depth 1 leaves 2 paths against the guide's 4.
                Assert.Contains("Input trees must have equal number of paths", Host.Messages(shift, GH_RuntimeMessageLevel.Error));
                // Nothing is set, so the gap logic leaves one null.
                Assert.Equal(new[] { "{0}: null" }, Host.Branches(shift.Params.Output[0]));
            }
            else
                Assert.Equal(new[] { expected }, Host.Branches(shift.Params.Output[0]));
        }
    }
}
