using System.Linq;
using Grasshopper.Kernel;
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
        }
    }
}
