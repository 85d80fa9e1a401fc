/*
 * Tests the Selreto attribute components one at a time. Each test builds a fresh Host, often fills
 * its Rhino document through Seed, adds a component, wires constant or referenced inputs, solves,
 * and then reads outputs with Out or Host.Values and messages with Host.Messages. Grow adds
 * optional parameters before anything is wired to them. Some assertions follow a Host.ClickMenu or
 * ExpireSolution(true) with no further Solve, so they rely on that step to recompute the
 * component.
 */
using System;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Rhino.DocObjects;
using Rhino.Geometry;
using Selreto.Component.Attributes;
using Selreto.Component.Parameter;
using Xunit;

namespace Selreto.Tests
{
    /// <summary>
    /// The Seed data is chosen so that every colour source resolves to a different colour: object
    /// Lime, layer Red and material Blue.
    /// </summary>
    public class AttributeTests
    {
        // A document with layers Default, Walls, Walls::Ext (red), material Glass (blue) and one
        // point on Walls::Ext named "P1" with user text a=1, b=2 and bake name "Wall".
        static Guid Seed(Host host, ObjectColorSource source = ObjectColorSource.ColorFromObject)
        {
            var doc = host.Rhino;
            int walls = doc.Layers.Add(new Layer { Name = "Walls" });
            // Ext is made a child of Walls, so its full path is "Walls::Ext" while its own name is
            // "Ext". The full-path menu tests tell the two apart through this difference.
            int ext = doc.Layers.Add(new Layer { Name = "Ext", Color = Color.Red, ParentLayerId = doc.Layers[walls].Id });
            // Glass is the only material, and its diffuse Blue is what ColorFromMaterial must
            // resolve to.
            int glass = doc.Materials.Add(new Material { Name = "Glass", DiffuseColor = Color.Blue });
            var att = new ObjectAttributes { Name = "P1", LayerIndex = ext, MaterialIndex = glass, ColorSource = source, ObjectColor = Color.Lime };
            att.SetUserString("a", "1");
            att.SetUserString("b", "2");
            // The components read this key as the bake name: GetUT outputs "Wall" from it and
            // lists only a and b as user text.
            att.SetUserString("BakeName(Wall)", "{0}(0)");
            // The returned id lets Ref build a referenced point, and lets tests delete the object
            // to leave that reference dangling.
            return doc.Objects.AddPoint(new Point3d(1, 2, 3), att);
        }

        /// <summary>
        /// The geometry only carries the id. Components are expected to look up attributes through
        /// ReferenceID rather than read the point itself.
        /// </summary>
        static IGH_GeometricGoo Ref(Guid id) { return new GH_Point(new Point3d(1, 2, 3)) { ReferenceID = id }; }

        /// <summary>
        /// Flattens every branch and takes the one item. Single throws when there are zero or
        /// several items, and the cast throws on another type, so either failure fails the calling
        /// test.
        /// </summary>
        static T Out<T>(IGH_Param output) { return (T)output.VolatileData.AllData(true).Single(); }

        /// <summary>
        /// Adds parameters through the component's own CreateParameter at the current end until the
        /// chosen side has count of them. Maintenance then runs once, even when nothing was added.
        /// For example, DefineLayer is grown to 6 inputs so its name, colour, linetype, plot
        /// weight, plot colour and material inputs can all be wired.
        /// </summary>
        static void Grow(GH_Component c, GH_ParameterSide side, int count)
        {
            var v = (IGH_VariableParameterComponent)c;
            var list = side == GH_ParameterSide.Input ? c.Params.Input : c.Params.Output;
            while (list.Count < count)
            {
                IGH_Param p = v.CreateParameter(side, list.Count);
                if (side == GH_ParameterSide.Input) c.Params.RegisterInputParam(p); else c.Params.RegisterOutputParam(p);
            }
            v.VariableParameterMaintenance();
        }

        [Fact]
        public void DefineObjectAttributesBuildsAttributesWithoutTouchingTheDocument()
        {
            var host = new Host();
            Seed(host);
            // Both counts are taken after Seed, so the asserts at the end prove that defining
            // attributes added no layer or object, even though the "Walls" layer is looked up.
            int layers = host.Rhino.Layers.Count, objects = host.Rhino.Objects.Count();
            var c = host.Add(new Component_ObjAtt());
            // The keys and values carry surrounding spaces, and the asserts expect them trimmed
            // ("Floor" maps to "2").
            host.Wire(c.Params.Input[0], "Room", " Floor ");
            host.Wire(c.Params.Input[1], "101", " 2 ");
            host.Wire(c.Params.Input[2], " Slab ");
            host.Wire(c.Params.Input[3], "Walls");
            var dc = host.Add(new Component_DefineColor());
            host.Wire(dc.Params.Input[0], Color.Red);
            host.Wire(dc.Params.Input[1], "layer");
            // The colour comes from a live DefineColor output rather than a constant. Its "layer"
            // source must arrive as ColorFromLayer while the red value is kept.
            c.Params.Input[4].AddSource(dc.Params.Output[0]);
            host.Wire(c.Params.Input[5], "Glass");
            host.Solve();

            var att = Out<SelretoAttributes2>(c.Params.Output[0]);
            Assert.Equal("101", att.Attributes.GetUserString("Room"));
            Assert.Equal("2", att.Attributes.GetUserString("Floor"));
            Assert.Equal("Slab", att.Attributes.Name);
            Assert.Equal("Walls", att.Layer.Name);
            Assert.Equal(ObjectColorSource.ColorFromLayer, att.Attributes.ColorSource);
            Assert.Equal(Color.Red.ToArgb(), att.Attributes.ObjectColor.ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), att.Material.DiffuseColor.ToArgb());
            // Only the attributes component's messages are checked. A warning from DefineColor
            // over the "layer" source stays on that component.
            Assert.Empty(Host.Messages(c, GH_RuntimeMessageLevel.Warning));
            Assert.Equal(layers, host.Rhino.Layers.Count);
            Assert.Equal(objects, host.Rhino.Objects.Count());
        }

        /// <summary>
        /// The first row has 2 keys against 1 value, so nothing is written and a warning is raised.
        /// The second drops keys that start with "@" and trims " k " to "k". The third skips "m"
        /// because its value is blank.
        /// </summary>
        [Theory]
        [InlineData(new[] { "k", "m" }, new[] { "v" }, "", true)]             // counts differ: nothing written, warning
        [InlineData(new[] { "@BakeName", "@Nickname", " k " }, new[] { "x", "y", " v " }, "k=v", false)]
        [InlineData(new[] { "k", "m" }, new[] { "v", "  " }, "k=v", false)]   // blank value skipped
        public void UserTextRules(string[] keys, string[] values, string expected, bool warns)
        {
            var host = new Host();
            var c = host.Add(new Component_ObjAtt());
            host.Wire(c.Params.Input[0], keys);
            host.Wire(c.Params.Input[1], values);
            host.Solve();

            var u = Out<SelretoAttributes2>(c.Params.Output[0]).Attributes.GetUserStrings();
            // Builds "key=value" pairs joined by commas, so an empty set of user strings compares
            // as "".
            Assert.Equal(expected, string.Join(",", u.AllKeys.Select(k => k + "=" + u[k])));
            Assert.Equal(warns, Host.Messages(c, GH_RuntimeMessageLevel.Warning).Any());
        }

        /// <summary>
        /// Names and the numbers 0 to 3 pick the same sources: 0 layer, 1 object, 2 material, 3
        /// parent. Every source except object is expected to warn.
        /// </summary>
        [Theory]
        [InlineData("object", ObjectColorSource.ColorFromObject, false)]
        [InlineData("layer", ObjectColorSource.ColorFromLayer, true)]
        [InlineData("0", ObjectColorSource.ColorFromLayer, true)]
        [InlineData("1", ObjectColorSource.ColorFromObject, false)]
        [InlineData("2", ObjectColorSource.ColorFromMaterial, true)]
        [InlineData("parent", ObjectColorSource.ColorFromParent, true)]
        [InlineData("3", ObjectColorSource.ColorFromParent, true)]
        [InlineData("material", ObjectColorSource.ColorFromMaterial, true)]
        public void DefineColorTakesItsSourceByNameOrNumber(string source, ObjectColorSource expected, bool warns)
        {
            var host = new Host();
            var c = host.Add(new Component_DefineColor());
            host.Wire(c.Params.Input[0], Color.Orange);
            host.Wire(c.Params.Input[1], source);
            host.Solve();

            var col = Out<SelretoColor>(c.Params.Output[0]);
            Assert.Equal(expected, col.source);
            Assert.Equal(Color.Orange.ToArgb(), col.Value.ToArgb());
            Assert.Equal(warns, Host.Messages(c, GH_RuntimeMessageLevel.Warning).Any());
        }

        /// <summary>
        /// With the colour input left unwired, the value falls back to black. The "layer" source
        /// then raises no warning, unlike the same source with a colour wired.
        /// </summary>
        [Fact]
        public void DefineColorWithoutAColourGivesBlackAndNoWarning()
        {
            var host = new Host();
            var c = host.Add(new Component_DefineColor());
            host.Wire(c.Params.Input[1], "layer");
            host.Solve();

            var col = Out<SelretoColor>(c.Params.Output[0]);
            Assert.Equal(ObjectColorSource.ColorFromLayer, col.source);
            Assert.Equal(Color.Black.ToArgb(), col.Value.ToArgb());
            Assert.Empty(Host.Messages(c, GH_RuntimeMessageLevel.Warning));
        }

        /// <summary>
        /// The six inputs are read by position: name, colour, linetype, plot weight, plot colour,
        /// material. The linetype and material are compared by the index the document's own Find
        /// returns.
        /// </summary>
        [Fact]
        public void DefineLayerReadsItsOptionalInputsByPosition()
        {
            var host = new Host();
            Seed(host);
            var c = host.Add(new Component_DefineLayer());
            Grow(c, GH_ParameterSide.Input, 6);
            host.Wire(c.Params.Input[0], "Roof");
            host.Wire(c.Params.Input[1], Color.Green);
            host.Wire(c.Params.Input[2], "Dashed");
            host.Wire(c.Params.Input[3], 0.35);
            host.Wire(c.Params.Input[4], Color.Gray);
            host.Wire(c.Params.Input[5], "Glass");
            host.Solve();

            var layer = Out<SelretoLayer>(c.Params.Output[0]);
            Assert.Equal("Roof", layer.Name);
            Assert.Equal(Color.Green.ToArgb(), layer.Value.Color.ToArgb());
            Assert.Equal(host.Rhino.Linetypes.Find("Dashed"), layer.Value.LinetypeIndex);
            Assert.Equal(0.35, layer.Value.PlotWeight);
            Assert.Equal(Color.Gray.ToArgb(), layer.Value.PlotColor.ToArgb());
            Assert.Equal(host.Rhino.Materials.Find("Glass", true), layer.Value.RenderMaterialIndex);
            // The material name is expected both as the render material index and as a "material"
            // user string on the layer.
            Assert.Equal("Glass", layer.Value.GetUserString("material"));
            // The defined layer is only a value: "Roof" must not be added to the document's layer
            // table.
            Assert.Equal(-1, host.Rhino.Layers.FindByFullPath("Roof", -1));
        }

        [Fact]
        public void GetSelretoAttributesReadsTheObjectAndFollowsTheFullPathSetting()
        {
            var host = new Host();
            Guid id = Seed(host);
            var c = host.Add(new Component_GetObjAtt());
            host.Wire(c.Params.Input[0], Ref(id));
            host.Solve();

            // By default the layer reads back under its own name "Ext", not its full path.
            var att = Out<SelretoAttributes2>(c.Params.Output[0]);
            Assert.Equal("P1", att.Attributes.Name);
            Assert.Equal("1", att.Attributes.GetUserString("a"));
            Assert.Equal("Ext", att.Layer.TrimmedName);
            Assert.Equal("Glass", att.Material.Name);

            // The menu click switches to full paths, and the next read gives "Walls::Ext" with
            // "Full Path" as the component message.
            Host.ClickMenu(c, "Read full layer path");
            Assert.Equal("Walls::Ext", Out<SelretoAttributes2>(c.Params.Output[0]).Layer.TrimmedName);
            Assert.Equal("Full Path", c.Message);
        }

        [Fact]
        public void GetUserAttributesSplitsOffTheBakeName()
        {
            var host = new Host();
            Guid id = Seed(host);
            var c = host.Add(new Component_GetUT());
            host.Wire(c.Params.Input[0], Ref(id));
            host.Solve();

            Assert.Equal(new object[] { "a", "b" }, Host.Values(c.Params.Output[0]));
            Assert.Equal(new object[] { "1", "2" }, Host.Values(c.Params.Output[1]));
            Assert.Equal(new object[] { "Wall" }, Host.Values(c.Params.Output[2]));
        }

        [Fact]
        public void GetUserValueReturnsOneSlotPerKeyAndNamesTheOutputAfterASingleKey()
        {
            var host = new Host();
            Guid id = Seed(host);
            var c = host.Add(new Component_GetUV());
            host.Wire(c.Params.Input[0], Ref(id));
            // Wire returns the parameter it feeds, and its persistent data is replaced further
            // down.
            var keys = host.Wire(c.Params.Input[1], "b", "missing", "@BakeName", "a");
            host.Solve();
            // Four keys give three values. "missing" yields a null slot, while "@BakeName" yields
            // no slot at all. With more than one key, the output is named "Values".
            Assert.Equal(new object[] { "2", null, "1" }, Host.Values(c.Params.Output[0]));
            Assert.Equal("Values", c.Params.Output[0].Name);

            // Swaps in a single key "a" and expires the parameter with recompute, so the output is
            // renamed after that key without calling Solve.
            keys.PersistentData.Clear();
            keys.PersistentData.Append(new GH_String("a"));
            keys.ExpireSolution(true);
            Assert.Equal(new object[] { "1" }, Host.Values(c.Params.Output[0]));
            Assert.Equal("a", c.Params.Output[0].Name);
        }

        /// <summary>
        /// A plain string and a reference to a deleted object raise different warnings, and in both
        /// cases every output item is null.
        /// </summary>
        [Theory]
        [InlineData(false, "Only Selreto attributes or referenced objects are allowed as inputs")]
        [InlineData(true, "The referenced object may have been removed from the model. Refresh your reference components")]
        public void GetUserValueWarnsWhenNoAttributesCanBeRead(bool deletedReference, string warning)
        {
            var host = new Host();
            Guid id = Seed(host);
            var c = host.Add(new Component_GetUV());
            // The object is deleted before wiring, so Ref(id) points at nothing in the document.
            if (deletedReference) host.Rhino.Objects.Delete(id, true);
            host.Wire(c.Params.Input[0], deletedReference ? (object)Ref(id) : "text");
            host.Wire(c.Params.Input[1], "a");
            host.Solve();

            Assert.Equal(new[] { warning }, Host.Messages(c, GH_RuntimeMessageLevel.Warning));
            Assert.All(Host.Values(c.Params.Output[0]), Assert.Null);
        }

        [Theory]
        [InlineData(ObjectColorSource.ColorFromObject, "Lime")]
        [InlineData(ObjectColorSource.ColorFromLayer, "Red")]
        [InlineData(ObjectColorSource.ColorFromMaterial, "Blue")]
        public void GetRhinoAttributesResolvesTheColourBySource(ObjectColorSource source, string colour)
        {
            var host = new Host();
            Guid id = Seed(host, source);
            var c = host.Add(new Component_RhinoAtt());
            host.Wire(c.Params.Input[0], Ref(id));
            host.Solve();

            Assert.Equal("P1", Out<GH_String>(c.Params.Output[0]).Value);
            Assert.Equal("Ext", Out<SelretoLayer>(c.Params.Output[1]).ToString());
            var col = Out<SelretoColor>(c.Params.Output[2]);
            // The colour is resolved from the Seed data: Lime from the object, Red from the Ext
            // layer, Blue from the Glass material. The mode is ByColor until the menu is clicked.
            Assert.Equal(Color.FromName(colour).ToArgb(), col.Value.ToArgb());
            Assert.Equal(source, col.source);
            Assert.Equal(SelretoColor.ColorMode.ByColor, col.mode);

            Host.ClickMenu(c, "Read full layer path");
            // After both menu items are clicked, the layer reads its full path and the colour
            // output switches to BySource mode.
            Host.ClickMenu(c, "Read Color Source");
            Assert.Equal("Walls::Ext", Out<SelretoLayer>(c.Params.Output[1]).ToString());
            Assert.Equal(SelretoColor.ColorMode.BySource, Out<SelretoColor>(c.Params.Output[2]).mode);
        }

        [Fact]
        public void DeconstructAttributesFillsEachOptionalOutput()
        {
            var host = new Host();
            Guid id = Seed(host, ObjectColorSource.ColorFromLayer);
            var c = host.Add(new Component_DeconstructAtt());
            // The seven outputs, in order, are keys, values, name, layer, colour, material and
            // bake name.
            Grow(c, GH_ParameterSide.Output, 7);
            host.Wire(c.Params.Input[0], Ref(id));
            // The full-path choice is clicked before solving, so the first solve already reports
            // "Walls::Ext".
            Host.ClickMenu(c, "Read full layer path");
            host.Solve();

            Assert.Equal(new object[] { "a", "b" }, Host.Values(c.Params.Output[0]));
            Assert.Equal(new object[] { "1", "2" }, Host.Values(c.Params.Output[1]));
            Assert.Equal(new object[] { "P1" }, Host.Values(c.Params.Output[2]));
            Assert.Equal("Walls::Ext", Out<SelretoLayer>(c.Params.Output[3]).ToString());
            // Seeded with ColorFromLayer, the colour output is the Ext layer's Red rather than the
            // object's Lime.
            Assert.Equal(Color.Red.ToArgb(), Out<SelretoColor>(c.Params.Output[4]).Value.ToArgb());
            Assert.Equal("Glass", ((Material)Host.Values(c.Params.Output[5]).Single()).Name);
            Assert.Equal(new object[] { "Wall" }, Host.Values(c.Params.Output[6]));
            Assert.Equal("Full Path", c.Message);
        }

        [Fact]
        public void DeconstructAttributesWithoutLayerOutputsADefaultLayer()
        {
            var host = new Host();
            // The attributes are defined with no layer input, so the layer output must be an
            // invalid default rather than an error.
            var att = host.Add(new Component_ObjAtt());
            host.Wire(att.Params.Input[0], "Room");
            host.Wire(att.Params.Input[1], "101");
            host.Wire(att.Params.Input[2], "Slab");
            var c = host.Add(new Component_DeconstructAtt());
            Grow(c, GH_ParameterSide.Output, 4);
            c.Params.Input[0].AddSource(att.Params.Output[0]);
            host.Solve();

            Assert.Empty(Host.Messages(c, GH_RuntimeMessageLevel.Error));
            Assert.Equal(new object[] { "Room" }, Host.Values(c.Params.Output[0]));
            Assert.False(Out<SelretoLayer>(c.Params.Output[3]).IsValid);
        }

        [Fact]
        public void DeconstructAttributesRejectsOtherInput()
        {
            var host = new Host();
            var c = host.Add(new Component_DeconstructAtt());
            host.Wire(c.Params.Input[0], "text");
            host.Solve();

            // Unlike GetUV, which only warns on the same input, deconstruction reports it as an
            // error and leaves the outputs null.
            Assert.Equal(new[] { "Only Selreto attributes or referenced objects are allowed as inputs" }, Host.Messages(c, GH_RuntimeMessageLevel.Error));
            Assert.All(Host.Values(c.Params.Output[0]), Assert.Null);
        }

        [Fact]
        public void ModifySelretoAttributesChangesACopyOfTheObjectsAttributes()
        {
            var host = new Host();
            Guid id = Seed(host);
            var c = host.Add(new Component_ModifyEFAtt());
            // The seven inputs, in order, are reference, keys, values, name, layer, object colour
            // and material colour.
            Grow(c, GH_ParameterSide.Input, 7);
            host.Wire(c.Params.Input[0], Ref(id));
            host.Wire(c.Params.Input[1], "a", "c");
            host.Wire(c.Params.Input[2], "9", "3");
            host.Wire(c.Params.Input[3], " P2 ");
            host.Wire(c.Params.Input[4], "Walls");
            host.Wire(c.Params.Input[5], Color.Yellow);
            host.Wire(c.Params.Input[6], Color.Purple);
            host.Solve();

            // Key "a" is overwritten with 9, "b" keeps the seeded 2, and "c" is added with 3. The
            // name " P2 " is trimmed.
            var att = Out<SelretoAttributes2>(c.Params.Output[0]);
            Assert.Equal("9", att.Attributes.GetUserString("a"));
            Assert.Equal("2", att.Attributes.GetUserString("b"));
            Assert.Equal("3", att.Attributes.GetUserString("c"));
            Assert.Equal("P2", att.Attributes.Name);
            Assert.Equal("Walls", att.Layer.Name);
            Assert.Equal(Color.Yellow.ToArgb(), att.Attributes.ObjectColor.ToArgb());
            Assert.Equal(Color.Purple.ToArgb(), att.Material.DiffuseColor.ToArgb());
            Assert.Empty(Host.Messages(c, GH_RuntimeMessageLevel.Error));

            // The document object still has its seeded name and user text, so only a copy of the
            // attributes was changed.
            var inDoc = host.Rhino.Objects.Find(id).Attributes;
            Assert.Equal("P1", inDoc.Name);
            Assert.Equal("1", inDoc.GetUserString("a"));
            Assert.Null(inDoc.GetUserString("c"));
        }

        [Fact]
        public void ModifySelretoAttributesReportsADeletedReference()
        {
            var host = new Host();
            Guid id = Seed(host);
            host.Rhino.Objects.Delete(id, true);
            var c = host.Add(new Component_ModifyEFAtt());
            host.Wire(c.Params.Input[0], Ref(id));
            host.Solve();

            // A dangling reference is an error here, while GetUV gives the same text as a warning.
            Assert.Equal(new[] { "The referenced object may have been removed from the model. Refresh your reference components" }, Host.Messages(c, GH_RuntimeMessageLevel.Error));
            Assert.All(Host.Values(c.Params.Output[0]), Assert.Null);
        }

        [Fact]
        public void EfDataParameterPassesDataAndLinkedCopiesFollowItsName()
        {
            var host = new Host();
            var p = host.Add(new Parameter_EF_Generic());
            // The parameter is hidden from the moment it is added.
            Assert.True(p.Hidden);
            var panel = host.Add(new GH_Panel());
            panel.NickName = "Rooms";
            panel.SetUserText("A");
            p.AddSource(panel);

            // The menu click adds a second parameter of the same type, whose only source is p.
            Host.ClickMenu(p, "Link/Propagate");
            var copy = host.Document.Objects.OfType<Parameter_EF_Generic>().Single(o => o != p);
            Assert.Same(p, copy.Sources.Single());
            host.Solve();
            Assert.Equal(new object[] { "A" }, Host.Values(copy));

            // Setting the nickname has no effect: both the parameter and its linked copy keep
            // "Rooms", the nickname of the panel that feeds p.
            p.NickName = "Edited";
            Assert.Equal("Rooms", p.NickName);
            Assert.Equal("Rooms", copy.NickName);
        }

        [Fact]
        public void ValueListsWiredIntoLayerAndMaterialInputsAreFilledFromTheDocument()
        {
            var host = new Host();
            Seed(host);
            var c = host.Add(new Component_ObjAtt());
            var layers = host.Add(new GH_ValueList());
            var materials = host.Add(new GH_ValueList());
            // The value lists are filled as soon as they are attached, before any Solve. Layers
            // are listed by full path, in table order.
            c.Params.Input[3].AddSource(layers);
            c.Params.Input[5].AddSource(materials);

            Assert.Equal(new[] { "Default", "Walls", "Walls::Ext" }, layers.ListItems.Select(i => i.Name));
            Assert.Equal(new[] { "Glass" }, materials.ListItems.Select(i => i.Name));
            // Index 2 is "Walls::Ext". The material list was left as filled, and "Glass" still
            // arrives.
            layers.SelectItem(2);
            host.Solve();
            var att = Out<SelretoAttributes2>(c.Params.Output[0]);
            Assert.Equal("Walls::Ext", att.Layer.Name);
            Assert.Equal("Glass", att.Material.Name);
        }
    }
}
