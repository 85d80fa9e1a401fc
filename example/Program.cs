using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Grasshopper.Kernel;

namespace Example
{
    /// <summary>
    /// Plays Grasshopper's part: loads the plug-in, lists what its component server would load,
    /// then solves one small definition on the active Rhino document.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            Assembly plugin = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Selreto.dll"));
            GH_AssemblyInfo info = plugin.GetTypes().Where(t => typeof(GH_AssemblyInfo).IsAssignableFrom(t) && !t.IsAbstract)
                .Select(t => (GH_AssemblyInfo)Activator.CreateInstance(t)).Single();
            Console.WriteLine("{0} {1} by {2}: {3}", info.Name, info.Version, info.AuthorName, info.Description);

            List<IGH_DocumentObject> objects = LoadObjects(plugin);
            foreach (IGH_DocumentObject obj in objects.OrderBy(o => o.SubCategory).ThenBy(o => o.Name))
                Console.WriteLine("  {0,-10} {1} / {2} / {3} [{4}]", obj is IGH_Component ? "component" : "parameter", obj.Category, obj.SubCategory, obj.Name, obj.Exposure);
            Console.WriteLine("{0} components and parameters", objects.Count);
            return 0;
        }

        /// <summary>
        /// Creates every public document object class of the assembly as Grasshopper's component
        /// server does: the constructor registers the parameters, then the attributes are made.
        /// </summary>
        public static List<IGH_DocumentObject> LoadObjects(Assembly plugin)
        {
            List<IGH_DocumentObject> objects = new List<IGH_DocumentObject>();
            foreach (Type type in plugin.GetExportedTypes())
            {
                if (type.IsAbstract || !typeof(IGH_DocumentObject).IsAssignableFrom(type) || type.GetConstructor(Type.EmptyTypes) == null) continue;
                IGH_DocumentObject obj = (IGH_DocumentObject)Activator.CreateInstance(type);
                obj.CreateAttributes();
                objects.Add(obj);
            }
            return objects;
        }
    }
}
