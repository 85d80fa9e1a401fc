/*
 * Loads the Selreto plug-in assembly from beside the executable and prints its assembly info. It
 * then prints every document object its public types yield. Last, it builds and solves a
 * three-component definition and prints what ended up in the active Rhino document. In
 * SolveDefinition, Add and Wire put each object into one GH_Document. Wire feeds an input from a
 * generic parameter holding fixed values, while the attribute component's first output goes
 * straight into the bake component's second input.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Selreto.Component.Attributes;
using Selreto.Component.Reference;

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
            // Single throws unless exactly one concrete GH_AssemblyInfo subclass exists in the
            // plug-in, and CreateInstance needs that class to have a public parameterless
            // constructor.
            GH_AssemblyInfo info = plugin.GetTypes().Where(t => typeof(GH_AssemblyInfo).IsAssignableFrom(t) && !t.IsAbstract)
                .Select(t => (GH_AssemblyInfo)Activator.CreateInstance(t)).Single();
            Console.WriteLine("{0} {1} by {2}: {3}", info.Name, info.Version, info.AuthorName, info.Description);

            List<IGH_DocumentObject> objects = LoadObjects(plugin);
            // Sorted by subcategory, then by name. Any object that is not a component is printed
            // as a parameter.
            foreach (IGH_DocumentObject obj in objects.OrderBy(o => o.SubCategory).ThenBy(o => o.Name))
                Console.WriteLine("  {0,-10} {1} / {2} / {3} [{4}]", obj is IGH_Component ? "component" : "parameter", obj.Category, obj.SubCategory, obj.Name, obj.Exposure);
            Console.WriteLine("{0} components and parameters", objects.Count);

            SolveDefinition();
            return 0;
        }

        /// <summary>
        /// Attributes defined, two geometries baked with them into RhinoDoc.ActiveDoc under a bake
        /// name, then read back by that bake name.
        /// </summary>
        static void SolveDefinition()
        {
            GH_Document doc = new GH_Document();
            Component_ObjAtt attributes = Add(doc, new Component_ObjAtt());
            // Inputs are addressed by index, so this wiring follows the component's registration
            // order, and an index past its input count throws. Two values give the input a
            // two-item list.
            Wire(doc, attributes.Params.Input[0], "Owner", "Phase");
            Wire(doc, attributes.Params.Input[1], "Ana", "1");
            Wire(doc, attributes.Params.Input[2], "Column");
            Wire(doc, attributes.Params.Input[3], "Example::Columns");

            BakeAtt bake = Add(doc, new BakeAtt());
            Wire(doc, bake.Params.Input[0], new Point3d(1, 2, 0), new LineCurve(new Point3d(0, 0, 0), new Point3d(0, 0, 3)));
            // Wired to the attribute component's output directly rather than through Wire, so the
            // bake receives whatever that component computes.
            bake.Params.Input[1].AddSource(attributes.Params.Output[0]);
            Wire(doc, bake.Params.Input[2], "example");
            Wire(doc, bake.Params.Input[3], true);

            Component_RefBake reference = Add(doc, new Component_RefBake());
            // Uses the same name as the bake component's third input, so it looks up the objects
            // baked above.
            Wire(doc, reference.Params.Input[0], "example");

            doc.NewSolution(false);
            Console.WriteLine("RhinoDoc.ActiveDoc holds:");
            RhinoDoc rhino = RhinoDoc.ActiveDoc;
            foreach (RhinoObject obj in rhino.Objects)
            {
                // The layer is found from the object's attribute layer index, and its user strings
                // are printed as key=value pairs joined by commas, empty when there are none.
                Console.WriteLine("  {0} {1} '{2}' on {3}: {4}", obj.ObjectType, obj.Id, obj.Attributes.Name, rhino.Layers[obj.Attributes.LayerIndex].FullPath,
                    string.Join(", ", obj.Attributes.GetUserStrings().AllKeys.Select(k => k + "=" + obj.Attributes.GetUserString(k))));
            }
            // AllData(true) skips null items, so gaps in the output are not printed.
            Console.WriteLine("Found by bake name 'example': {0}", string.Join("; ", reference.Params.Output[0].VolatileData.AllData(true)));
        }

        static T Add<T>(GH_Document doc, T obj) where T : IGH_DocumentObject
        {
            // Attributes are created before the object enters the document, so the object and, for
            // a component, its parameters have layout attributes from the start.
            obj.CreateAttributes();
            doc.AddObject(obj, false);
            return obj;
        }

        /// <summary>A parameter holding the values, wired into the input.</summary>
        public static Param_GenericObject Wire(GH_Document doc, IGH_Param input, params object[] values)
        {
            // Each element of values becomes one persistent item of the new parameter, so a single
            // value gives a one-item list.
            Param_GenericObject source = Add(doc, new Param_GenericObject());
            source.SetPersistentData(values);
            input.AddSource(source);
            return source;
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
                // GetExportedTypes lists only public types, and interfaces count as abstract.
                // GetConstructor(Type.EmptyTypes) finds only a public parameterless constructor,
                // so types without one are skipped rather than failing in CreateInstance.
                if (type.IsAbstract || !typeof(IGH_DocumentObject).IsAssignableFrom(type) || type.GetConstructor(Type.EmptyTypes) == null) continue;
                // An exception from a constructor surfaces here wrapped in a
                // TargetInvocationException and stops the whole load.
                IGH_DocumentObject obj = (IGH_DocumentObject)Activator.CreateInstance(type);
                obj.CreateAttributes();
                objects.Add(obj);
            }
            return objects;
        }
    }
}
