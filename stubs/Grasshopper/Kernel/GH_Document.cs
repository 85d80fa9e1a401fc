// Stand-in for Grasshopper's SDK: the document that holds objects and solves them, sources before targets.
// How to drive a definition (tests, example):
//   var doc = new GH_Document();                      // also becomes Instances.ActiveCanvas.Document
//   var comp = new SomeComponent(); comp.CreateAttributes(); doc.AddObject(comp, false);
//   var src = new Param_String(); src.PersistentData.Append(new GH_String("a")); doc.AddObject(src, false);
//   comp.Params.Input[0].AddSource(src);              // a wire; Params.ParameterSourcesChanged fires
//   doc.NewSolution(false);                           // solves every expired object, sources first
//   var tree = comp.Params.Output[0].VolatileData;    // IGH_Structure: PathCount, get_Path(i), get_Branch(i), AllData(true)
//   comp.RuntimeMessages(GH_RuntimeMessageLevel.Warning/Error); a missing non-optional input gives "Input parameter X failed to collect data".
// Paths: SetData -> the leading item/list input's branch path; SetDataList -> {path;i} when item inputs iterate, else path; SetDataTree keeps its paths.
// Change inputs with SetPersistentData(...) (expires) or edit PersistentData then src.ExpireSolution(true) (re-solves at once).
// ToolStripDropDown menus are Controls: under Mono they need a display (xvfb-run -a); ToolStripMenuItem alone does not.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Grasshopper.Kernel
{
    public delegate void GH_ScheduleDelegate(GH_Document doc);

    public class GH_Document
    {
        readonly List<IGH_DocumentObject> m_objects = new List<IGH_DocumentObject>();
        readonly List<GH_ScheduleDelegate> m_callbacks = new List<GH_ScheduleDelegate>();
        bool m_solving, m_pending, m_abort;
        int m_chain;

        public GH_Document() : this(true) { }
        internal GH_Document(bool activate)
        {
            DocumentID = Guid.NewGuid();
            if (activate) Instances.ActiveCanvas.Document = this;
        }

        public Guid DocumentID { get; }
        public bool Enabled { get; set; } = true;
        public GH_ProcessStep SolutionState { get; private set; } = GH_ProcessStep.PostProcess;
        public ReadOnlyCollection<IGH_DocumentObject> Objects => m_objects.AsReadOnly();
        public int ObjectCount => m_objects.Count;

        public event EventHandler<GH_SolutionEventArgs> SolutionStart;
        public event EventHandler<GH_SolutionEventArgs> SolutionEnd;

        public static bool IsEscapeKeyDown() => false;

        public bool AddObject(IGH_DocumentObject obj, bool update) => AddObject(obj, update, m_objects.Count);
        public bool AddObject(IGH_DocumentObject obj, bool update, int index)
        {
            if (obj == null || m_objects.Contains(obj)) return false;
            if (obj.Attributes == null) obj.CreateAttributes();
            m_objects.Insert(index < 0 || index > m_objects.Count ? m_objects.Count : index, obj);
            if (obj is GH_DocumentObject d) d.m_document = this;
            obj.AddedToDocument(this);
            if (update) NewSolution(false);
            return true;
        }

        public bool RemoveObject(IGH_DocumentObject obj, bool update)
        {
            if (obj == null || !m_objects.Remove(obj)) return false;
            IEnumerable<IGH_Param> ps = obj is IGH_Component c ? c.Params : obj is IGH_Param single ? new[] { single } : new IGH_Param[0];
            foreach (var p in ps.ToList())
            {
                p.RemoveAllSources();
                foreach (var r in p.Recipients.ToList()) r.RemoveSource(p);
            }
            obj.RemovedFromDocument(this);
            if (obj is GH_DocumentObject d) d.m_document = null;
            if (update) NewSolution(false);
            return true;
        }

        // Finds top-level objects, and (unless topLevelOnly) the parameters of components.
        public IGH_DocumentObject FindObject(Guid id, bool topLevelOnly)
        {
            foreach (var o in m_objects)
            {
                if (o.InstanceGuid == id) return o;
                if (!topLevelOnly && o is IGH_Component c)
                    foreach (var p in c.Params) if (p.InstanceGuid == id) return p;
            }
            return null;
        }
        public T FindObject<T>(Guid id, bool topLevelOnly) where T : class, IGH_DocumentObject => FindObject(id, topLevelOnly) as T;
        public IEnumerable<IGH_ActiveObject> ActiveObjects() => m_objects.OfType<IGH_ActiveObject>();

        public void NewSolution(bool expireAllObjects)
        {
            if (expireAllObjects) foreach (var a in ActiveObjects().ToList()) a.ClearData();
            if (m_solving) { m_pending = true; return; }
            if (!Enabled) return;
            m_solving = true; m_abort = false;
            var args = new GH_SolutionEventArgs(this);
            try
            {
                SolutionState = GH_ProcessStep.PreProcess;
                SolutionStart?.Invoke(this, args);
                SolutionState = GH_ProcessStep.Process;
                foreach (var a in ActiveObjects().ToList())
                {
                    if (m_abort) break;
                    if (m_objects.Contains(a)) Solve(a, new HashSet<IGH_ActiveObject>());
                }
            }
            finally
            {
                m_solving = false;
                SolutionState = GH_ProcessStep.PostProcess;
            }
            SolutionEnd?.Invoke(this, args);
            RunPending();
        }

        // Sources are solved before their targets; a cycle is cut where it is found.
        void Solve(IGH_ActiveObject obj, HashSet<IGH_ActiveObject> visiting)
        {
            if (obj.Phase == GH_SolutionPhase.Computed || !visiting.Add(obj)) return;
            IEnumerable<IGH_Param> inputs = obj is IGH_Component c ? c.Params.Input : obj is IGH_Param p ? new[] { p } : new IGH_Param[0];
            foreach (var input in inputs.ToList())
                foreach (var s in input.Sources.ToList())
                    Solve(GH_ComponentParamServer.OwnerOf(s) ?? (IGH_ActiveObject)s, visiting);
            if (obj.Phase != GH_SolutionPhase.Computed) obj.ComputeData();
        }

        void RunPending()
        {
            if (!m_pending || m_chain > 20) { m_pending = false; return; }
            m_pending = false;
            var cbs = m_callbacks.ToList();
            m_callbacks.Clear();
            m_chain++;
            try
            {
                foreach (var cb in cbs) cb(this);
                NewSolution(false);
            }
            finally { m_chain--; }
        }

        // Without a timer the schedule runs at once, or right after the running solution.
        public void ScheduleSolution(int delay) => ScheduleSolution(delay, null);
        public void ScheduleSolution(int delay, GH_ScheduleDelegate callback)
        {
            if (callback != null) m_callbacks.Add(callback);
            m_pending = true;
            if (!m_solving) RunPending();
        }
        internal void RequestSolution()
        {
            m_pending = true;
            if (!m_solving) RunPending();
        }
        public void RequestAbortSolution() { if (m_solving) m_abort = true; }

        public void ExpireSolution() { foreach (var a in ActiveObjects().ToList()) a.ExpireSolution(false); }
    }

    // Opens a definition in the stand-in's own plain text format, not Grasshopper's archive: a first line
    // "SELRETO-STANDIN-GH", then one object a line, "ComponentGuid InstanceGuid"; each object is made by the
    // component server and keeps its instance id.
    public class GH_DocumentIO
    {
        public GH_DocumentIO() { Document = new GH_Document(false); }
        public GH_DocumentIO(GH_Document doc) { Document = doc; }
        public GH_Document Document { get; private set; }
        public bool Open(string path)
        {
            try
            {
                var lines = System.IO.File.ReadAllLines(path).Where(l => l.Trim() != "").ToList();
                if (lines.FirstOrDefault() != "SELRETO-STANDIN-GH") return false;
                foreach (var ids in lines.Skip(1).Select(l => l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)))
                {
                    var obj = Instances.ComponentServer.EmitObject(new Guid(ids[0]));
                    if (obj == null) return false;
                    obj.NewInstanceGuid(new Guid(ids[1]));
                    Document.AddObject(obj, false);
                }
                return true;
            }
            catch (Exception) { return false; }
        }
    }
}
