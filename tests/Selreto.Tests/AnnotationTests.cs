/*
 * Tests the annotation components: text, text dot, leader, linear, angular and radial dimensions,
 * and hatch, along with their deconstruct components. Each test builds a small definition in a
 * Host, wires constant values into the inputs it cares about and solves. It then checks the output
 * values, the runtime messages, or the objects baked into the host's Rhino document. The helpers
 * at the top create each component with the inputs most tests share, so a test only adds what it
 * checks. BakeSingle attaches the bake before it solves, so it has to run after all wiring is
 * done. The goo tests send geometry through EF_GH_Convert and BakeAtt to check casting, rebaking
 * as a copy and transforming.
 */
using System;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Selreto.Component.Annotation;
using Selreto.Component.Attributes;
using Xunit;

namespace Selreto.Tests
{
    public class AnnotationTests
    {
        // An item output the solve left unset holds nulls only.
        static void Nothing(IGH_Param output) => Assert.All(Host.Values(output), Assert.Null);
        /// <summary>
        /// The plane uses world X and Y as its axes, so its normal is world Z. LeaderOf uses At(0,
        /// 0, 2) as the plane that leader points land on, which is why those tests expect Z = 2.
        /// </summary>
        static Plane At(double x, double y, double z) => new Plane(new Point3d(x, y, z), Vector3d.XAxis, Vector3d.YAxis);
        /// <summary>
        /// Five corners with the last repeating the first make a closed square from (x, y) to (x +
        /// size, y + size). For example, Square(10, 0, 2) spans (10, 0) to (12, 2), the box that
        /// the hatch test expects.
        /// </summary>
        static PolylineCurve Square(double x, double y, double size) =>
            new PolylineCurve(new[] { new Point3d(x, y, 0), new Point3d(x + size, y, 0), new Point3d(x + size, y + size, 0), new Point3d(x, y + size, 0), new Point3d(x, y, 0) });

        // Defines through the component, bakes its output, and gives the geometry the document then holds.
        static T BakeSingle<T>(Host host, IGH_Component comp) where T : GeometryBase
        {
            // The bake is attached before solving, so that solve is what writes to the document;
            // callers therefore do not call Solve themselves.
            BakeAtt bake = host.Bake(comp.Params.Output[0]);
            host.Solve();
            Assert.Empty(Host.Messages(bake, GH_RuntimeMessageLevel.Warning));
            // Assert.Single fails unless the component produced exactly one baked object, so this
            // helper only fits definitions that yield a single item.
            RhinoObject obj = Assert.Single(host.Rhino.Objects);
            return Assert.IsType<T>(obj.Geometry);
        }

        /// <summary>
        /// A null justification and a zero size mean leave that input unwired, so a size of 0 can
        /// never be passed through this helper.
        /// </summary>
        static AddText Text(Host host, string text, Plane plane, string justification = null, double size = 0)
        {
            AddText comp = host.Add(new AddText());
            // Inputs 3 and 4 (justification and size, as wired below) are registered here before
            // anything is wired to them.
            for (int i = 3; i < 5; i++)
                comp.Params.RegisterInputParam(comp.CreateParameter(GH_ParameterSide.Input, i));
            // Called once every extra input is registered, as variable-parameter components
            // expect, and before any value is wired.
            comp.VariableParameterMaintenance();
            host.Wire(comp.Params.Input[0], text);
            host.Wire(comp.Params.Input[1], plane);
            if (justification != null) host.Wire(comp.Params.Input[3], justification);
            if (size != 0) host.Wire(comp.Params.Input[4], size);
            return comp;
        }

        static AddLinDim LinDim(Host host, Point3d p1, Point3d p2, double offset, string text = null)
        {
            AddLinDim comp = host.Add(new AddLinDim());
            host.Wire(comp.Params.Input[0], p1);
            host.Wire(comp.Params.Input[1], p2);
            // Input 2 is left unwired and the offset goes to input 3; input 5 overrides the
            // measured text only when one is given.
            host.Wire(comp.Params.Input[3], offset);
            if (text != null) host.Wire(comp.Params.Input[5], text);
            return comp;
        }

        static AddHatch HatchOf(Host host, string pattern, double rotation, double scale, params Curve[] boundary)
        {
            AddHatch comp = host.Add(new AddHatch());
            // All boundary curves go in as one list on input 0, so one component yields one hatch
            // per closed curve.
            host.Wire(comp.Params.Input[0], boundary);
            host.Wire(comp.Params.Input[1], pattern);
            host.Wire(comp.Params.Input[2], rotation);
            host.Wire(comp.Params.Input[3], scale);
            return comp;
        }

        /// <summary>
        /// Every leader from this helper lies on the plane at Z = 2, so any point given to it is
        /// expected back with that height.
        /// </summary>
        static AddLeader LeaderOf(Host host, string text, params Point3d[] pts)
        {
            AddLeader comp = host.Add(new AddLeader());
            host.Wire(comp.Params.Input[0], text);
            host.Wire(comp.Params.Input[1], pts.Cast<object>().ToArray());
            host.Wire(comp.Params.Input[2], At(0, 0, 2));
            return comp;
        }

        /// <summary>
        /// With "TopRight", the vertical alignment is expected to be Top and the horizontal one
        /// Right. Input 2 is unwired, so the style comes out as "Default".
        /// </summary>
        [Fact]
        public void DefineText_BakesTextOnPlaneWithSizeStyleAndJustification()
        {
            var host = new Host();
            var text = BakeSingle<TextEntity>(host, Text(host, "Room 1", At(1, 2, 3), "TopRight", 2.5));

            Assert.Equal("Room 1", text.PlainText);
            Host.Near(new Point3d(1, 2, 3), text.Plane.Origin);
            Assert.Equal(2.5, text.TextHeight);
            Assert.Equal("Default", text.DimensionStyle.Name);
            Assert.Equal(TextVerticalAlignment.Top, text.TextVerticalAlignment);
            Assert.Equal(TextHorizontalAlignment.Right, text.TextHorizontalAlignment);
        }

        /// <summary>
        /// Solve runs before the menu click, so the test checks the mode switch on a component that
        /// already has output. Only the Message and the absence of text objects are asserted.
        /// </summary>
        [Theory]
        [InlineData("Curve Output", "Curve")]
        [InlineData("Surface Output", "Surface")]
        public void DefineText_OutlineModesGiveNoTextObject(string menu, string message)
        {
            var host = new Host();
            var comp = Text(host, "Room 1", At(0, 0, 0));
            host.Solve();
            Host.ClickMenu(comp, menu);

            Assert.Equal(message, comp.Message);
            // Outlines need a font renderer: the stand-in gives none, and no text is left over.
            Assert.DoesNotContain(Host.Values(comp.Params.Output[0]), v => v is TextEntity || v is SelretoText);
        }

        /// <summary>
        /// Inputs 5 to 7 are added on top of the three Text registers; only input 7 is wired, with
        /// 0.5, which must come back as the mask offset. The style warning is expected on the text
        /// component itself, while BakeSingle checks that the bake component stays free of
        /// warnings.
        /// </summary>
        [Fact]
        public void DefineText_UnknownStyleWarnsAndFallsBack_MaskWithoutColourKeepsStyleColour()
        {
            var host = new Host();
            var comp = Text(host, "M", At(0, 0, 0));
            for (int i = 5; i < 8; i++)
                comp.Params.RegisterInputParam(comp.CreateParameter(GH_ParameterSide.Input, i));
            host.Wire(comp.Params.Input[2], "NoSuchStyle");
            host.Wire(comp.Params.Input[7], 0.5);
            var text = BakeSingle<TextEntity>(host, comp);

            Assert.Contains("Dimension Style: NoSuchStyle is not found in the Rhino Document.", Host.Messages(comp, GH_RuntimeMessageLevel.Warning));
            Assert.Equal("Default", text.DimensionStyle.Name);
            Assert.True(text.MaskEnabled);
            Assert.NotEqual(DimensionStyle.MaskType.MaskColor, text.MaskColorSource);
            Assert.Equal(0.5, text.MaskOffset);
        }

        /// <summary>
        /// The index of the style input differs by component type. Sorting the names makes the
        /// check independent of the order in which the list was filled. No second Solve follows
        /// AddSource, so the list must already be filled by the time it is connected.
        /// </summary>
        [Theory]
        [InlineData(typeof(AddText), 2, "Default")]
        [InlineData(typeof(AddLeader), 3, "Default")]
        [InlineData(typeof(AddLinDim), 4, "Default")]
        [InlineData(typeof(AddRadialDim), 4, "Default")]
        [InlineData(typeof(AddHatch), 1, "Dash,Grid,Grid60,Hatch1,Hatch2,Hatch3,Plus,Solid,Squares")]
        public void StyleInput_ConnectedValueListIsFilledFromTheDocument(Type type, int input, string names)
        {
            var host = new Host();
            var comp = host.Add((IGH_Component)Activator.CreateInstance(type));
            host.Solve();
            var list = host.Add(new Grasshopper.Kernel.Special.GH_ValueList());
            comp.Params.Input[input].AddSource(list);

            Assert.Equal(names, string.Join(",", list.ListItems.Select(i => i.Name).OrderBy(n => n)));
        }

        /// <summary>
        /// All nine combinations of Top/Middle/Bottom with Left/Center/Right are expected. Each
        /// item's expression is a quoted string, so the list passes text such as "TopRight" into
        /// input 3.
        /// </summary>
        [Fact]
        public void DefineText_ConnectedJustificationListGetsTheNineChoices()
        {
            var host = new Host();
            var comp = Text(host, "J", At(0, 0, 0));
            host.Solve();
            var list = host.Add(new Grasshopper.Kernel.Special.GH_ValueList());
            comp.Params.Input[3].AddSource(list);
            host.Solve();

            Assert.Equal(9, list.ListItems.Count);
            Assert.Equal("\"TopRight\"", list.ListItems.Single(i => i.Name == "TopRight").Expression);
        }

        /// <summary>
        /// The integer 20 on input 3 must come out as the dot's font height.
        /// </summary>
        [Fact]
        public void DefineTextDot_BakesDotWithFontAndSize()
        {
            var host = new Host();
            var comp = host.Add(new AddTextDot());
            host.Wire(comp.Params.Input[0], "P1");
            host.Wire(comp.Params.Input[1], new Point3d(4, 5, 6));
            host.Wire(comp.Params.Input[2], "Courier");
            host.Wire(comp.Params.Input[3], 20);
            var dot = BakeSingle<TextDot>(host, comp);

            Assert.Equal("P1", dot.Text);
            Host.Near(new Point3d(4, 5, 6), dot.Point);
            Assert.Equal("Courier", dot.FontFace);
            Assert.Equal(20, dot.FontHeight);
        }

        /// <summary>
        /// The middle point starts at Z = 7 and the others at Z = 0, yet all three come back at Z =
        /// 2, the height of the leader's plane. So every point is projected onto that plane
        /// whatever its own height.
        /// </summary>
        [Fact]
        public void DefineLeader_BakesPointsProjectedOnPlaneWithTextAndStyle()
        {
            var host = new Host();
            var leader = BakeSingle<Leader>(host, LeaderOf(host, "Note", new Point3d(0, 0, 0), new Point3d(5, 5, 7), new Point3d(9, 5, 0)));

            Assert.Equal("Note", leader.PlainText);
            Assert.Equal(new[] { new Point3d(0, 0, 2), new Point3d(5, 5, 2), new Point3d(9, 5, 2) }, leader.Points3D);
            Assert.Equal("Default", leader.DimensionStyle.Name);
        }

        /// <summary>
        /// Baking in "Arch" must not leave "Arch" as the document's current style; the current
        /// style is expected to be "Default" afterwards.
        /// </summary>
        [Fact]
        public void DefineLeader_BakesInItsOwnStyleAndKeepsTheCurrentOne()
        {
            var host = new Host();
            host.Rhino.DimStyles.Add("Arch");
            var comp = LeaderOf(host, "Note", new Point3d(0, 0, 0), new Point3d(5, 5, 0));
            host.Wire(comp.Params.Input[3], "Arch");
            var leader = BakeSingle<Leader>(host, comp);

            Assert.Equal("Arch", leader.DimensionStyle.Name);
            Assert.Equal("Default", host.Rhino.DimStyles.Current.Name);
        }

        /// <summary>
        /// The leader is built directly with no component or solve. The upper corner of its preview
        /// box should sit at the farthest point, (5, 5, 0).
        /// </summary>
        [Fact]
        public void LeaderDefinedByTextPlaneStyleAndPointsHasAPreviewBox()
        {
            var host = new Host();
            var leader = new SelretoLeader("Note", Plane.WorldXY, host.Rhino.DimStyles.Current, new[] { new Point3d(0, 0, 0), new Point3d(5, 5, 0) });

            Host.Near(new Point3d(5, 5, 0), leader.ClippingBox.Max);
        }

        /// <summary>
        /// From (1, 1, 0) to (1, 9, 0) the distance is 8, and the dimension plane's X axis runs
        /// along world Y. The offset of 2 shows up as the Y of the dimension line point in that
        /// plane's coordinates. The default style prints the value as "8.00".
        /// </summary>
        [Fact]
        public void DefineLinearDimension_BakesMeasuredLengthAlignedToPoints()
        {
            var host = new Host();
            var dim = BakeSingle<LinearDimension>(host, LinDim(host, new Point3d(1, 1, 0), new Point3d(1, 9, 0), 2));

            Assert.Equal(8, dim.NumericValue, 9);
            Host.Near(new Point3d(1, 1, 0), dim.Plane.Origin);
            Host.Near(Vector3d.YAxis, dim.Plane.XAxis);
            Assert.Equal(2, dim.DimensionLinePoint.Y);
            Assert.Equal("8.00", dim.PlainText);
            Assert.Equal("Default", dim.DimensionStyle.Name);
        }

        /// <summary>
        /// Both points are equal, so the length is zero. The component warns and still outputs one
        /// null item instead of an empty list.
        /// </summary>
        [Fact]
        public void DefineLinearDimension_ZeroLengthWarnsAndOutputsNull()
        {
            var host = new Host();
            var comp = LinDim(host, new Point3d(3, 3, 0), new Point3d(3, 3, 0), 1);
            host.Solve();

            Assert.Contains("Linear Dimension is not valid. Might be zero length.", Host.Messages(comp, GH_RuntimeMessageLevel.Warning));
            Assert.Equal(new object[] { null }, Host.Values(comp.Params.Output[0]));
        }

        /// <summary>
        /// With the center at (2, 2), the first point lies along +X and the second along +Y, so the
        /// angle is 90 degrees. Setting flip on input 4 measures the other side instead, 360 − 90 =
        /// 270. Input 6 overrides the text.
        /// </summary>
        [Theory]
        [InlineData(false, 90)]
        [InlineData(true, 270)]
        public void DefineAngularDimension_BakesAngleBetweenPoints(bool flip, double degrees)
        {
            var host = new Host();
            var comp = host.Add(new AddAngDim());
            host.Wire(comp.Params.Input[0], new Point3d(2, 2, 0));
            host.Wire(comp.Params.Input[1], new Point3d(12, 2, 0));
            host.Wire(comp.Params.Input[2], new Point3d(2, 7, 0));
            host.Wire(comp.Params.Input[3], 5.0);
            host.Wire(comp.Params.Input[4], flip);
            host.Wire(comp.Params.Input[6], "corner");
            var dim = BakeSingle<AngularDimension>(host, comp);

            Assert.Equal(degrees, dim.NumericValue, 6);
            Host.Near(new Point3d(2, 2, 0), dim.Plane.Origin);
            Assert.Equal("corner", dim.PlainText);
            Assert.Equal("Default", dim.DimensionStyle.Name);
        }

        /// <summary>
        /// The points (5, 0) and (−9, 0) lie on opposite sides of the center (0, 0), so the angle
        /// is 180 degrees. All three types take the style name on input 5. The result is read from
        /// the output without baking.
        /// </summary>
        [Theory]
        [InlineData(typeof(AddAngDim))]
        [InlineData(typeof(Selreto.Obsolete.AddAngDim3_OBSOLETE))]
        [InlineData(typeof(Selreto.Obsolete.addAngDim2_OBSOLETE))]
        public void DefineAngularDimension_StraightAngleGivesAHalfCircleInTheNamedStyle(Type type)
        {
            var host = new Host();
            host.Rhino.DimStyles.Add("Arch");
            var comp = host.Add((GH_Component)Activator.CreateInstance(type));
            host.Wire(comp.Params.Input[0], new Point3d(0, 0, 0));
            host.Wire(comp.Params.Input[1], new Point3d(5, 0, 0));
            host.Wire(comp.Params.Input[2], new Point3d(-9, 0, 0));
            host.Wire(comp.Params.Input[3], 10.0);
            host.Wire(comp.Params.Input[5], "Arch");
            host.Solve();
            var dim = (AngularDimension)Host.Values(comp.Params.Output[0]).Single();

            Assert.Equal(180, dim.NumericValue, 6);
            Assert.Equal("Arch", dim.DimensionStyle.Name);
        }

        /// <summary>
        /// No BakeAtt is added here; setting input 8 to true is expected to make this component
        /// bake the dimension into the document by itself.
        /// </summary>
        [Fact]
        public void ObsoleteAngularDimension_BakesAStraightAngle()
        {
            var host = new Host();
            var comp = host.Add(new Selreto.Obsolete.addAngDim_OBSOLETE());
            host.Wire(comp.Params.Input[0], new Point3d(0, 0, 0));
            host.Wire(comp.Params.Input[1], new Point3d(5, 0, 0));
            host.Wire(comp.Params.Input[2], new Point3d(-9, 0, 0));
            host.Wire(comp.Params.Input[3], 10.0);
            host.Wire(comp.Params.Input[8], true);
            host.Solve();

            Assert.Equal(180, Assert.IsType<AngularDimension>(Assert.Single(host.Rhino.Objects).Geometry).NumericValue, 6);
        }

        /// <summary>
        /// The points lie along +X and +Y with radius 10, so the normal arc spans the first
        /// quadrant. After the mirror, the box is expected to run from (−10, −10) to (0, 0), the
        /// opposite quadrant.
        /// </summary>
        [Fact]
        public void DefineAngularDimension_MirrorMenuPutsTheArcOnTheOtherSide()
        {
            var host = new Host();
            var comp = host.Add(new AddAngDim());
            host.Wire(comp.Params.Input[0], new Point3d(0, 0, 0));
            host.Wire(comp.Params.Input[1], new Point3d(100, 0, 0));
            host.Wire(comp.Params.Input[2], new Point3d(0, 100, 0));
            host.Wire(comp.Params.Input[3], 10.0);
            Host.ClickMenu(comp, "Mirror dimension line");
            var dim = BakeSingle<AngularDimension>(host, comp);

            Assert.Equal(90, dim.NumericValue, 6);
            Host.Near(new Point3d(-10, -10, 0), dim.GetBoundingBox(true).Min);
            Host.Near(new Point3d(0, 0, 0), dim.GetBoundingBox(true).Max);
        }

        /// <summary>
        /// Both points lie in the same direction from the center, so the angle is zero. Unlike the
        /// zero-length linear case, this is reported as an error, and the output still holds one
        /// null item.
        /// </summary>
        [Fact]
        public void DefineAngularDimension_ZeroAngleIsAnErrorAndOutputsNull()
        {
            var host = new Host();
            var comp = host.Add(new AddAngDim());
            host.Wire(comp.Params.Input[0], new Point3d(0, 0, 0));
            host.Wire(comp.Params.Input[1], new Point3d(5, 0, 0));
            host.Wire(comp.Params.Input[2], new Point3d(9, 0, 0));
            host.Solve();

            Assert.Contains("Angular Dimension is not valid. Might be zero angle.", Host.Messages(comp, GH_RuntimeMessageLevel.Error));
            Assert.Equal(new object[] { null }, Host.Values(comp.Params.Output[0]));
        }

        /// <summary>
        /// From center (1, 1) to tip (1, 6) the radius is 5. Ninety percent of the way gives (1, 1)
        /// + 0.9 × (0, 5) = (1, 5.5). DimlinePoint is in the plane's 2D coordinates, so it is
        /// mapped back with PointAt.
        /// </summary>
        [Fact]
        public void DefineRadialDimension_BakesRadiusFromCenterToTip()
        {
            var host = new Host();
            var comp = host.Add(new AddRadialDim());
            host.Wire(comp.Params.Input[0], new Point3d(1, 1, 0));
            host.Wire(comp.Params.Input[1], new Point3d(1, 6, 0));
            host.Wire(comp.Params.Input[5], "R5");
            var dim = BakeSingle<RadialDimension>(host, comp);

            Assert.Equal(5, dim.NumericValue, 9);
            Assert.Equal("R5", dim.PlainText);
            Host.Near(new Point3d(1, 1, 0), dim.Plane.Origin);
            // The dimension point defaults to 90% of the way to the tip.
            Host.Near(new Point3d(1, 5.5, 0), dim.Plane.PointAt(dim.DimlinePoint.X, dim.DimlinePoint.Y));
            Assert.Equal("Default", dim.DimensionStyle.Name);
        }

        /// <summary>
        /// The pattern name " Grid " carries spaces and is still expected to match "Grid". The
        /// rotation of 90 degrees must be stored as π/2 radians. Hatches come out in boundary
        /// order, so the second one covers the square from (10, 0) to (12, 2).
        /// </summary>
        [Fact]
        public void DefineHatch_BakesOneHatchPerBoundaryWithPatternRotationAndScale()
        {
            var host = new Host();
            var comp = HatchOf(host, " Grid ", 90, 2.5, Square(0, 0, 4), Square(10, 0, 2));
            host.Bake(comp.Params.Output[0]);
            host.Solve();

            var hatches = host.Rhino.Objects.Select(o => Assert.IsType<Hatch>(o.Geometry)).ToList();
            Assert.Equal(2, hatches.Count);
            Assert.All(hatches, h => Assert.Equal(host.Rhino.HatchPatterns.FindName("Grid").Index, h.PatternIndex));
            Assert.All(hatches, h => Assert.Equal(Math.PI / 2, h.PatternRotation, 12));
            Assert.All(hatches, h => Assert.Equal(2.5, h.PatternScale));
            Host.Near(new Point3d(12, 2, 0), hatches[1].GetBoundingBox(true).Max);
        }

        /// <summary>
        /// An unknown pattern gives an error and null items. An open line with an empty pattern
        /// name gives no error and no item at all, so the output is empty rather than holding
        /// nulls.
        /// </summary>
        [Fact]
        public void DefineHatch_UnknownPatternIsAnErrorAndOpenCurvesGiveNoHatch()
        {
            var host = new Host();
            var unknown = HatchOf(host, "Bricks", 0, 1, Square(0, 0, 1));
            var open = HatchOf(host, "", 0, 1, new LineCurve(new Point3d(0, 0, 0), new Point3d(1, 0, 0)));
            host.Solve();

            Assert.Contains("Hatch pattern not found: Bricks", Host.Messages(unknown, GH_RuntimeMessageLevel.Error));
            Nothing(unknown.Params.Output[0]);
            Assert.Empty(Host.Messages(open, GH_RuntimeMessageLevel.Error));
            Assert.Empty(Host.Values(open.Params.Output[0]));
        }

        /// <summary>
        /// One deconstruct component is wired to each source. Its outputs are expected in the order
        /// text, plane, height, justification.
        /// </summary>
        [Fact]
        public void DeconstructText_GivesTextPlaneHeightAndJustification_DotsMiddleCenterOnWorldZ()
        {
            var host = new Host();
            var text = Text(host, "Hello", At(0, 0, 4), "MiddleCenter", 3);
            var dot = host.Add(new AddTextDot());
            host.Wire(dot.Params.Input[0], "D");
            host.Wire(dot.Params.Input[1], new Point3d(1, 2, 3));
            var decs = new IGH_Component[] { text, dot }.Select(c =>
            {
                var dec = host.Add(new Component_DeconstructText());
                dec.Params.Input[0].AddSource(c.Params.Output[0]);
                return dec;
            }).ToList();
            host.Solve();

            var t = decs[0].Params.Output.Select(o => Host.Values(o).Single()).ToArray();
            var d = decs[1].Params.Output.Select(o => Host.Values(o).Single()).ToArray();
            Assert.Equal(new object[] { "Hello", 3.0, TextJustification.MiddleCenter }, new[] { t[0], t[2], t[3] });
            Host.Near(new Point3d(0, 0, 4), ((Plane)t[1]).Origin);
            // No height was wired to the dot, so 14.0 is the height a dot is expected to report.
            // Its plane sits at the dot's point, facing world Z.
            Assert.Equal(new object[] { "D", 14.0, TextJustification.MiddleCenter }, new[] { d[0], d[2], d[3] });
            Host.Near(new Point3d(1, 2, 3), ((Plane)d[1]).Origin);
            Host.Near(Vector3d.ZAxis, ((Plane)d[1]).ZAxis);
        }

        /// <summary>
        /// The points (0, 0) and (6, 0) with offset 2 put the arrow points at (0, 2) and (6, 2).
        /// The text override "six" comes back in place of the measured value 6.
        /// </summary>
        [Fact]
        public void DeconstructDimension_GivesValueTextPlaneArrowPointsAndStyle()
        {
            var host = new Host();
            var dim = LinDim(host, new Point3d(0, 0, 0), new Point3d(6, 0, 0), 2, "six");
            var dec = host.Add(new Component_DeconstructDimension());
            dec.Params.Input[0].AddSource(dim.Params.Output[0]);
            host.Solve();

            Assert.Equal(new object[] { 6.0 }, Host.Values(dec.Params.Output[0]));
            Assert.Equal(new object[] { "six" }, Host.Values(dec.Params.Output[1]));
            Host.Near(Point3d.Origin, ((Plane)Host.Values(dec.Params.Output[2])[0]).Origin);
            Assert.Equal(new object[] { new Point3d(0, 2, 0), new Point3d(6, 2, 0) }, Host.Values(dec.Params.Output[3]));
            Assert.Equal(new object[] { "Default" }, Host.Values(dec.Params.Output[4]));
        }

        /// <summary>
        /// The leader comes back with all three of its points, projected to Z = 2 by LeaderOf's
        /// plane. A hatch fed to the same deconstruct component warns and gives null items.
        /// </summary>
        [Fact]
        public void DeconstructDimension_LeaderGivesEveryPointAndOtherInputWarns()
        {
            var host = new Host();
            var leader = LeaderOf(host, "L", new Point3d(0, 0, 0), new Point3d(3, 4, 0), new Point3d(8, 4, 0));
            var dec = host.Add(new Component_DeconstructDimension());
            dec.Params.Input[0].AddSource(leader.Params.Output[0]);
            var hatch = HatchOf(host, "Solid", 0, 1, Square(0, 0, 1));
            var wrong = host.Add(new Component_DeconstructDimension());
            wrong.Params.Input[0].AddSource(hatch.Params.Output[0]);
            host.Solve();

            Assert.Equal(new object[] { "L" }, Host.Values(dec.Params.Output[1]));
            Assert.Equal(new object[] { new Point3d(0, 0, 2), new Point3d(3, 4, 2), new Point3d(8, 4, 2) }, Host.Values(dec.Params.Output[3]));
            Assert.Equal(new object[] { "Default" }, Host.Values(dec.Params.Output[4]));
            Assert.Contains("Input is not a compatible dimension", Host.Messages(wrong, GH_RuntimeMessageLevel.Warning));
            Nothing(wrong.Params.Output[0]);
        }

        /// <summary>
        /// Square(1, 1, 3) runs to (4, 4). The rotation, stored in radians, is turned back into
        /// degrees, so it is compared to 30 to nine decimal places rather than exactly.
        /// </summary>
        [Fact]
        public void DeconstructHatch_GivesBoundaryPatternScaleAndRotationInDegrees()
        {
            var host = new Host();
            var hatch = HatchOf(host, "Dash", 30, 4, Square(1, 1, 3));
            var dec = host.Add(new Component_DeconstructHatch());
            dec.Params.Input[0].AddSource(hatch.Params.Output[0]);
            host.Solve();

            var boundary = Assert.IsAssignableFrom<Curve>(Assert.Single(Host.Values(dec.Params.Output[1])));
            Host.Near(new Point3d(4, 4, 0), boundary.GetBoundingBox(true).Max);
            Assert.Equal(new object[] { "Dash" }, Host.Values(dec.Params.Output[2]));
            Assert.Equal(new object[] { 4.0 }, Host.Values(dec.Params.Output[3]));
            Assert.Equal(30, (double)Host.Values(dec.Params.Output[4])[0], 9);
        }

        /// <summary>
        /// For each kind, the geometry is cast to goo directly, then added to the document and read
        /// back by its id. BakeAtt receives the id with input 3 set to true. The second object in
        /// the document is the baked copy, so it must match the first in type and bounding box.
        /// </summary>
        [Theory]
        [InlineData("text", typeof(SelretoText))]
        [InlineData("dot", typeof(SelretoTextDot))]
        [InlineData("leader", typeof(SelretoLeader))]
        [InlineData("linear", typeof(SelretoLinearDimension))]
        [InlineData("angular", typeof(SelretoAngularDimension))]
        [InlineData("radial", typeof(SelretoRadialDimension))]
        [InlineData("hatch", typeof(SelretoHatch))]
        public void AnnotationGoo_CastsFromGeometryAndFromDocumentId_AndRebakesAsCopy(string kind, Type gooType)
        {
            var host = new Host();
            GeometryBase geometry = Make(kind);
            Assert.IsType(gooType, EF_GH_Convert.ToGoo(geometry));

            Guid id = host.Rhino.Objects.Add(geometry, null);
            var bake = host.Add(new BakeAtt());
            host.Wire(bake.Params.Input[0], id);
            host.Wire(bake.Params.Input[3], true);
            host.Solve();

            Assert.IsType(gooType, EF_GH_Convert.IDToGoo(id));
            Assert.Empty(Host.Messages(bake, GH_RuntimeMessageLevel.Warning));
            var objs = host.Rhino.Objects.ToList();
            Assert.Equal(2, objs.Count);
            Assert.Equal(geometry.GetType(), objs[1].Geometry.GetType());
            Assert.Equal(geometry.GetBoundingBox(true).Max, objs[1].Geometry.GetBoundingBox(true).Max);
        }

        /// <summary>
        /// Builds each kind with RhinoCommon calls directly, not through a component. The default
        /// case takes the first hatch made from a 2 by 2 square.
        /// </summary>
        static GeometryBase Make(string kind)
        {
            DimensionStyle style = RhinoDoc.ActiveDoc.DimStyles[0];
            switch (kind)
            {
                case "text": return new TextEntity { PlainText = "T", Plane = At(1, 1, 0), ParentDimensionStyle = style };
                case "dot": return new TextDot("D", new Point3d(1, 2, 0));
                case "leader": return Leader.Create("L", Plane.WorldXY, style, new[] { new Point3d(0, 0, 0), new Point3d(2, 3, 0) });
                case "linear": return new LinearDimension(Plane.WorldXY, new Point2d(0, 0), new Point2d(4, 0), new Point2d(2, 1)) { ParentDimensionStyle = style };
                case "angular": return new AngularDimension(new Arc(Plane.WorldXY, 3, Math.PI / 3), 1) { ParentDimensionStyle = style };
                case "radial": return RadialDimension.Create(style, AnnotationType.Radius, Plane.WorldXY, Point3d.Origin, new Point3d(2, 0, 0), new Point3d(1, 0, 0));
                default: return Hatch.Create(Square(0, 0, 2), 0, 0, 1, 0.01)[0];
            }
        }

        /// <summary>
        /// Each goo's geometry is duplicated before the move of 5 along Z, and the moved copies are
        /// baked in array order: text first, then dimension.
        /// </summary>
        [Fact]
        public void AnnotationGoo_TransformMovesWhatIsBaked()
        {
            var host = new Host();
            var text = Text(host, "T", At(0, 0, 0));
            var dim = LinDim(host, new Point3d(0, 0, 0), new Point3d(4, 0, 0), 1);
            host.Solve();
            Transform move = Transform.Translation(new Vector3d(0, 0, 5));
            var goos = new IGH_Component[] { text, dim }.Select(c => ((IGH_GeometricGoo)c.Params.Output[0].VolatileData.AllData(false).First()).DuplicateGeometry().Transform(move)).ToArray();

            var bake = host.Add(new BakeAtt());
            host.Wire(bake.Params.Input[0], goos);
            host.Wire(bake.Params.Input[3], true);
            host.Solve();

            var objs = host.Rhino.Objects.ToList();
            Assert.Equal(2, objs.Count);
            Host.Near(new Point3d(0, 0, 5), ((TextEntity)objs[0].Geometry).Plane.Origin);
            Host.Near(new Point3d(0, 0, 5), ((LinearDimension)objs[1].Geometry).Plane.Origin);
            // The defined goo stays where it was.
            Host.Near(Point3d.Origin, ((SelretoText)text.Params.Output[0].VolatileData.AllData(false).First()).Value.Plane.Origin);
        }
    }
}
