/*
 * Checks the plugin assembly as a whole and one upgrader. The first test loads every Grasshopper
 * object in the assembly through Example.Program.LoadObjects. It expects over 100 of them, unique
 * ComponentGuids, no component without parameters, a Param_BakeButton and a 24-pixel icon. The
 * second test wires a GetUT3_OBSOLETE on both sides, upgrades it with Upgrade_GetUT, and expects a
 * Component_GetUT in its place holding the same wires.
 */
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Xunit;

namespace Selreto.Tests
{
    public class PluginTests
    {
        [Fact]
        public void EveryComponentAndParameterLoadsAndRegistersItsParameters()
        {
            var objects = Example.Program.LoadObjects(typeof(Selreto.Obsolete.SelreToPluginInfo).Assembly);

            Assert.True(objects.Count > 100);
            Assert.Equal(objects.Count, objects.Select(o => o.ComponentGuid).Distinct().Count());
            foreach (IGH_Component component in objects.OfType<IGH_Component>())
                Assert.True(component.Params.Input.Count + component.Params.Output.Count > 0, component.Name);
            Assert.Contains(objects, o => o is Param_BakeButton);
            Assert.Equal(24, new Selreto.Obsolete.SelreToPluginInfo().Icon.Width);
        }

        [Fact]
        public void UpgraderSwapsTheOldComponentForItsSuccessorKeepingTheWires()
        {
            Host host = new Host();
            GetUT3_OBSOLETE old = host.Add(new GetUT3_OBSOLETE());
            var source = host.Wire(old.Params.Input[0], "geometry");
            var panel = host.Add(new Param_String());
            panel.AddSource(old.Params.Output[1]);

            // The index is taken before upgrading so the successor can be checked to sit at the
            // same position in Document.Objects.
            int place = host.Document.Objects.IndexOf(old);
            IGH_DocumentObject upgraded = new Selreto.Obsolete.Upgrade_GetUT().Upgrade(old, host.Document);

            var successor = Assert.IsType<Selreto.Component.Attributes.Component_GetUT>(upgraded);
            Assert.DoesNotContain(old, host.Document.Objects);
            Assert.Equal(place, host.Document.Objects.IndexOf(successor));
            Assert.Same(source, successor.Params.Input[0].Sources.Single());
            Assert.Same(successor.Params.Output[1], panel.Sources.Single());
        }
    }
}
