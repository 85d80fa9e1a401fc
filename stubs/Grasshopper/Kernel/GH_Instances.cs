// Stand-in for Grasshopper's SDK: Instances, the component server, upgrades, assembly info, tracing.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace Grasshopper
{
    public static class Instances
    {
        /// <summary>
        /// The canvas is built on the first read of ActiveCanvas, so in this stub it is never null,
        /// even with no editor open; in Grasshopper, ActiveCanvas is null until a canvas exists.
        /// </summary>
        static GH_Canvas s_canvas;
        // One canvas; each new GH_Document becomes its document.
        public static GH_Canvas ActiveCanvas => s_canvas ?? (s_canvas = new GH_Canvas());
        public static GH_ComponentServer ComponentServer { get; } = new GH_ComponentServer();
        // Nothing is drawn in the stand-in.
        public static void RedrawAll() { }
    }

    public static class Tracing
    {
        public static void Assert(Guid id, string message) { System.Diagnostics.Trace.WriteLine("Assert " + id + ": " + message); }
    }
}

namespace Grasshopper.Kernel
{
    // Finds document object types by ComponentGuid in the loaded assemblies (one instance of each is made to ask).
    public class GH_ComponentServer
    {
        Dictionary<Guid, Type> m_types;
        public IGH_DocumentObject EmitObject(Guid id)
        {
            // In this stub, an id that is not found makes it rescan every loaded assembly and
            // construct each candidate type again. Grasshopper instead looks the id up among the
            // object proxies it registered when its libraries were loaded.
            if (m_types == null || !m_types.ContainsKey(id)) Scan();
            return m_types.TryGetValue(id, out var t) ? (IGH_DocumentObject)Activator.CreateInstance(t) : null;
        }
        void Scan()
        {
            m_types = new Dictionary<Guid, Type>();
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = asm.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                catch { continue; }
                foreach (var t in types)
                {
                    if (t.IsAbstract || !typeof(IGH_DocumentObject).IsAssignableFrom(t) || t.GetConstructor(Type.EmptyTypes) == null || t.ContainsGenericParameters) continue;
                    try { var o = (IGH_DocumentObject)Activator.CreateInstance(t); if (!m_types.ContainsKey(o.ComponentGuid)) m_types[o.ComponentGuid] = t; }
                    catch { }
                }
            }
        }
    }

    public interface IGH_UpgradeObject
    {
        IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document);
        Guid UpgradeFrom { get; }
        Guid UpgradeTo { get; }
        DateTime Version { get; }
    }

    public static class GH_UpgradeUtil
    {
        public static IGH_Component SwapComponents(IGH_Component oldComponent, Guid newComponentId) => SwapComponents(oldComponent, newComponentId, false);

        // Puts a new component in the old one's place; inputs keep their sources and outputs their recipients,
        // matched by index when swapExact, else by name, nickname, then index.
        public static IGH_Component SwapComponents(IGH_Component oldComponent, Guid newComponentId, bool swapExact)
        {
            if (oldComponent == null) return null;
            var doc = oldComponent.OnPingDocument();
            if (!(Instances.ComponentServer.EmitObject(newComponentId) is IGH_Component comp)) return null;
            comp.CreateAttributes();
            if (oldComponent.Attributes != null && comp.Attributes != null) comp.Attributes.Pivot = oldComponent.Attributes.Pivot;
            comp.NickName = oldComponent.NickName;
            comp.Locked = oldComponent.Locked;
            var oldIn = oldComponent.Params.Input.ToList();
            var oldOut = oldComponent.Params.Output.ToList();
            for (int i = 0; i < oldIn.Count; i++)
            {
                var target = Match(comp.Params.Input, oldIn[i], i, swapExact);
                if (target == null) continue;
                foreach (var s in oldIn[i].Sources.ToList()) target.AddSource(s);
            }
            for (int i = 0; i < oldOut.Count; i++)
            {
                var target = Match(comp.Params.Output, oldOut[i], i, swapExact);
                if (target == null) continue;
                foreach (var r in oldOut[i].Recipients.ToList()) r.ReplaceSource(oldOut[i], target);
            }
            if (doc != null)
            {
                int index = doc.Objects.IndexOf(oldComponent);
                doc.RemoveObject(oldComponent, false);
                doc.AddObject(comp, false, index);
            }
            return comp;
        }

        static IGH_Param Match(List<IGH_Param> ps, IGH_Param old, int index, bool exact)
        {
            if (!exact)
            {
                var m = ps.FirstOrDefault(p => p.Name == old.Name) ?? ps.FirstOrDefault(p => p.NickName == old.NickName);
                if (m != null) return m;
            }
            return index < ps.Count ? ps[index] : null;
        }
    }

    public abstract class GH_AssemblyInfo
    {
        public virtual string Name => null;
        public virtual Bitmap Icon => null;
        public virtual string Description => null;
        public virtual Guid Id => Guid.Empty;
        public virtual string AuthorName => null;
        public virtual string AuthorContact => null;
        public virtual string Version => null;
    }
}
