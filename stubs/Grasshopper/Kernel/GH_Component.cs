// Stand-in for Grasshopper's SDK: components, their parameter server and managers, and the iterating data access.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    public interface IGH_Component : IGH_ActiveObject
    {
        GH_ComponentParamServer Params { get; }
        string Message { get; set; }
    }

    public interface IGH_VariableParameterComponent
    {
        bool CanInsertParameter(GH_ParameterSide side, int index);
        bool CanRemoveParameter(GH_ParameterSide side, int index);
        IGH_Param CreateParameter(GH_ParameterSide side, int index);
        bool DestroyParameter(GH_ParameterSide side, int index);
        void VariableParameterMaintenance();
    }

    public interface IGH_DataAccess
    {
        int Iteration { get; }
        bool GetData<T>(int index, ref T destination);
        bool GetData<T>(string name, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool GetDataList<T>(string name, List<T> list);
        bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo;
        bool GetDataTree<T>(string name, out GH_Structure<T> tree) where T : IGH_Goo;
        bool SetData(int paramIndex, object data);
        bool SetData(string paramName, object data);
        bool SetDataList(int paramIndex, IEnumerable data);
        bool SetDataList(string paramName, IEnumerable data);
        bool SetDataTree(int paramIndex, IGH_DataTree tree);
        bool SetDataTree(int paramIndex, IGH_Structure tree);
        void DisableGapLogic();
        void DisableGapLogic(int paramIndex);
    }

    interface IGH_PersistentHost { void SetPersistentData(params object[] values); }

    public class GH_ComponentParamServer : IEnumerable<IGH_Param>
    {
        static readonly ConditionalWeakTable<IGH_Param, IGH_Component> s_owners = new ConditionalWeakTable<IGH_Param, IGH_Component>();
        internal static IGH_Component OwnerOf(IGH_Param p) => p != null && s_owners.TryGetValue(p, out var c) ? c : null;

        public GH_ComponentParamServer(IGH_Component owner) { Owner = owner; }
        public IGH_Component Owner { get; }
        public List<IGH_Param> Input { get; } = new List<IGH_Param>();
        public List<IGH_Param> Output { get; } = new List<IGH_Param>();
        public event EventHandler<GH_ParamServerEventArgs> ParameterSourcesChanged;

        public bool RegisterInputParam(IGH_Param param) => RegisterInputParam(param, Input.Count);
        public bool RegisterInputParam(IGH_Param param, int index) => Register(Input, param, index);
        public bool RegisterOutputParam(IGH_Param param) => RegisterOutputParam(param, Output.Count);
        public bool RegisterOutputParam(IGH_Param param, int index) => Register(Output, param, index);
        public bool UnregisterInputParameter(IGH_Param param) => UnregisterInputParameter(param, true);
        public bool UnregisterInputParameter(IGH_Param param, bool isolate)
        {
            if (param == null || !Input.Remove(param)) return false;
            if (isolate) param.RemoveAllSources();
            Detach(param);
            return true;
        }
        public bool UnregisterOutputParameter(IGH_Param param) => UnregisterOutputParameter(param, true);
        public bool UnregisterOutputParameter(IGH_Param param, bool isolate)
        {
            if (param == null || !Output.Remove(param)) return false;
            if (isolate) foreach (var r in param.Recipients.ToList()) r.RemoveSource(param);
            Detach(param);
            return true;
        }
        public IEnumerator<IGH_Param> GetEnumerator() => Input.Concat(Output).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public void OnParametersChanged() { Owner?.Attributes?.ExpireLayout(); }

        bool Register(List<IGH_Param> side, IGH_Param param, int index)
        {
            if (param == null || Input.Contains(param) || Output.Contains(param)) return false;
            side.Insert(Math.Max(0, Math.Min(index, side.Count)), param);
            s_owners.Remove(param);
            s_owners.Add(param, Owner);
            if (Owner?.Attributes != null && (param.Attributes == null || param.Attributes.Parent != Owner.Attributes))
                param.Attributes = new Grasshopper.Kernel.Attributes.GH_LinkedParamAttributes(param, Owner.Attributes);
            param.ObjectChanged -= OnParamChanged;
            param.ObjectChanged += OnParamChanged;
            return true;
        }
        void Detach(IGH_Param param)
        {
            param.ObjectChanged -= OnParamChanged;
            s_owners.Remove(param);
        }
        void OnParamChanged(IGH_DocumentObject sender, GH_ObjectChangedEventArgs e)
        {
            var p = sender as IGH_Param;
            bool input = Input.Contains(p);
            var args = new GH_ParamServerEventArgs(p, input ? GH_ParameterSide.Input : GH_ParameterSide.Output, input ? Input.IndexOf(p) : Output.IndexOf(p), e);
            if (e.Type == GH_ObjectEventType.Sources) ParameterSourcesChanged?.Invoke(this, args);
        }

        // Picks the first candidate character not already used as a nickname.
        public static string InventUniqueNickname(string candidates, IEnumerable<IGH_Param> existing)
        {
            var used = new HashSet<string>(existing.Select(p => p.NickName ?? ""));
            foreach (char c in candidates) if (!used.Contains(c.ToString())) return c.ToString();
            for (int i = 1; ; i++) if (!used.Contains(candidates + i)) return candidates + i;
        }
        public static string InventUniqueNickname(string candidates, IEnumerable<string> existing)
        {
            var used = new HashSet<string>(existing);
            foreach (char c in candidates) if (!used.Contains(c.ToString())) return c.ToString();
            for (int i = 1; ; i++) if (!used.Contains(candidates + i)) return candidates + i;
        }
    }

    public abstract class GH_ParamManager
    {
        protected GH_ParamManager(GH_Component owner, GH_ParameterSide side) { Owner = owner; Side = side; }
        protected GH_Component Owner { get; }
        GH_ParameterSide Side { get; }
        List<IGH_Param> List => Side == GH_ParameterSide.Input ? Owner.Params.Input : Owner.Params.Output;
        public int ParamCount => List.Count;
        public IGH_Param this[int index] => List[index];

        public int AddParameter(IGH_Param param)
        {
            if (Side == GH_ParameterSide.Input) Owner.Params.RegisterInputParam(param); else Owner.Params.RegisterOutputParam(param);
            return List.IndexOf(param);
        }
        public void AddParameter(IGH_Param param, string name, string nickname, string description, GH_ParamAccess access)
        {
            param.Name = name; param.NickName = nickname; param.Description = description; param.Access = access;
            AddParameter(param);
        }
        protected int Add(IGH_Param param, string name, string nickname, string description, GH_ParamAccess access, object def)
        {
            param.Name = name; param.NickName = nickname; param.Description = description; param.Access = access;
            if (def != null && param is IGH_PersistentHost host) host.SetPersistentData(def);
            return AddParameter(param);
        }

        public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_String(), name, nickname, description, access, null);
        public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_GenericObject(), name, nickname, description, access, null);
        public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Point(), name, nickname, description, access, null);
        public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Boolean(), name, nickname, description, access, null);
        public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Plane(), name, nickname, description, access, null);
        public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Number(), name, nickname, description, access, null);
        public int AddColourParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Colour(), name, nickname, description, access, null);
        public int AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Curve(), name, nickname, description, access, null);
        public int AddPathParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_StructurePath(), name, nickname, description, access, null);
        public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Integer(), name, nickname, description, access, null);

        public void Register_GenericParam(string name, string nickname, string description) => Register_GenericParam(name, nickname, description, GH_ParamAccess.item);
        public void Register_GenericParam(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_GenericObject(), name, nickname, description, access, null);
        public void Register_StringParam(string name, string nickname, string description) => Register_StringParam(name, nickname, description, GH_ParamAccess.item);
        public void Register_StringParam(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_String(), name, nickname, description, access, null);
        public void Register_DoubleParam(string name, string nickname, string description) => Register_DoubleParam(name, nickname, description, GH_ParamAccess.item);
        public void Register_DoubleParam(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Number(), name, nickname, description, access, null);
        public void Register_IntegerParam(string name, string nickname, string description) => Register_IntegerParam(name, nickname, description, GH_ParamAccess.item);
        public void Register_IntegerParam(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Integer(), name, nickname, description, access, null);
        public void Register_PlaneParam(string name, string nickname, string description) => Register_PlaneParam(name, nickname, description, GH_ParamAccess.item);
        public void Register_PlaneParam(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Plane(), name, nickname, description, access, null);
        public void Register_ColourParam(string name, string nickname, string description) => Register_ColourParam(name, nickname, description, GH_ParamAccess.item);
        public void Register_ColourParam(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Colour(), name, nickname, description, access, null);
        public void Register_PointParam(string name, string nickname, string description) => Register_PointParam(name, nickname, description, GH_ParamAccess.item);
        public void Register_PointParam(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Point(), name, nickname, description, access, null);
        public void Register_GeometryParam(string name, string nickname, string description) => Register_GeometryParam(name, nickname, description, GH_ParamAccess.item);
        public void Register_GeometryParam(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Geometry(), name, nickname, description, access, null);
        public void Register_CurveParam(string name, string nickname, string description) => Register_CurveParam(name, nickname, description, GH_ParamAccess.item);
        public void Register_CurveParam(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Curve(), name, nickname, description, access, null);
    }

    public abstract class GH_Component : GH_ActiveObject, IGH_Component, IGH_PreviewObject, IGH_BakeAwareObject
    {
        public class GH_InputParamManager : GH_ParamManager
        {
            public GH_InputParamManager(GH_Component owner) : base(owner, GH_ParameterSide.Input) { }
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access, string def) => Add(new Param_String(), name, nickname, description, access, def);
            public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access, Point3d def) => Add(new Param_Point(), name, nickname, description, access, def);
            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool def) => Add(new Param_Boolean(), name, nickname, description, access, def);
            public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access, Plane def) => Add(new Param_Plane(), name, nickname, description, access, def);
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, double def) => Add(new Param_Number(), name, nickname, description, access, def);
            public int AddColourParameter(string name, string nickname, string description, GH_ParamAccess access, Color def) => Add(new Param_Colour(), name, nickname, description, access, def);
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int def) => Add(new Param_Integer(), name, nickname, description, access, def);
            public void Register_StringParam(string name, string nickname, string description, string def) => Add(new Param_String(), name, nickname, description, GH_ParamAccess.item, def);
            public void Register_StringParam(string name, string nickname, string description, string def, GH_ParamAccess access) => Add(new Param_String(), name, nickname, description, access, def);
            public void Register_DoubleParam(string name, string nickname, string description, double def) => Add(new Param_Number(), name, nickname, description, GH_ParamAccess.item, def);
            public void Register_DoubleParam(string name, string nickname, string description, double def, GH_ParamAccess access) => Add(new Param_Number(), name, nickname, description, access, def);
            public void Register_IntegerParam(string name, string nickname, string description, int def) => Add(new Param_Integer(), name, nickname, description, GH_ParamAccess.item, def);
        }

        public class GH_OutputParamManager : GH_ParamManager
        {
            public GH_OutputParamManager(GH_Component owner) : base(owner, GH_ParameterSide.Output) { }
        }

        readonly GH_ComponentParamServer m_params;

        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
            : base(new GH_InstanceDescription(name, nickname, description, category, subCategory))
        {
            m_params = new GH_ComponentParamServer(this);
            RegisterInputParams(new GH_InputParamManager(this));
            RegisterOutputParams(new GH_OutputParamManager(this));
        }

        public GH_ComponentParamServer Params => m_params;
        public static double DocumentTolerance() => RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 0.001;
        public string Message { get; set; }
        public bool Hidden { get; set; }
        /// <summary>
        /// Fixed to false here. Grasshopper's GH_Component reports preview capability from its
        /// output parameters.
        /// </summary>
        public virtual bool IsPreviewCapable => false;
        /// <summary>
        /// Always empty here. Grasshopper's component unions the boxes of its previewable outputs.
        /// </summary>
        public virtual BoundingBox ClippingBox => BoundingBox.Empty;
        // Previews draw nothing in the stand-in.
        public virtual void DrawViewportWires(IGH_PreviewArgs args) { }
        public virtual void DrawViewportMeshes(IGH_PreviewArgs args) { }
        /// <summary>
        /// Fixed to false here, and BakeGeometry below does nothing. Grasshopper's component bakes
        /// the bakeable geometry of its outputs.
        /// </summary>
        public virtual bool IsBakeCapable => false;
        public virtual void BakeGeometry(RhinoDoc doc, List<Guid> obj_ids) => BakeGeometry(doc, null, obj_ids);
        public virtual void BakeGeometry(RhinoDoc doc, ObjectAttributes att, List<Guid> obj_ids) { }

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);
        protected virtual void BeforeSolveInstance() { }
        protected virtual void AfterSolveInstance() { }

        public override void CreateAttributes()
        {
            m_attributes = new Grasshopper.Kernel.Attributes.GH_ComponentAttributes(this);
            foreach (var p in m_params)
                if (p.Attributes == null || p.Attributes.Parent != m_attributes)
                    p.Attributes = new Grasshopper.Kernel.Attributes.GH_LinkedParamAttributes(p, m_attributes);
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu) => AppendAdditionalComponentMenuItems(menu);
        protected virtual void AppendAdditionalComponentMenuItems(ToolStripDropDown menu) { }
        /// <summary>
        /// Only the name box, a separator and the additional items are added here. Grasshopper's
        /// component menu also holds its standard items, such as Preview, Enabled and Bake.
        /// </summary>
        public override bool AppendMenuItems(ToolStripDropDown menu)
        {
            Menu_AppendObjectName(menu);
            Menu_AppendSeparator(menu);
            AppendAdditionalMenuItems(menu);
            return true;
        }

        public override void ClearData()
        {
            base.ClearData();
            foreach (var p in m_params) p.ClearData();
        }

        protected override void ExpireDownStreamObjects()
        {
            foreach (var o in m_params.Output)
                foreach (var r in o.Recipients.ToList())
                    (GH_ComponentParamServer.OwnerOf(r) ?? (IGH_ActiveObject)r).ExpireSolution(false);
        }

        public override void CollectData()
        {
            foreach (var p in m_params.Input) p.CollectData();
        }

        // One solution: collect inputs, iterate SolveInstance, mark the outputs computed.
        public override void ComputeData()
        {
            if (Phase == GH_SolutionPhase.Computed) return;
            ClearData();
            CollectData();
            Phase = GH_SolutionPhase.Computing;
            if (!Locked)
            {
                BeforeSolveInstance();
                var missing = m_params.Input.Where(p => !p.Optional && p.VolatileDataCount == 0).ToList();
                foreach (var p in missing) AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input parameter " + p.NickName + " failed to collect data");
                if (missing.Count == 0) new GH_ComponentDataAccess(this).Run(SolveInstance);
                AfterSolveInstance();
            }
            foreach (var o in m_params.Output) o.Phase = GH_SolutionPhase.Computed;
            foreach (var p in m_params.Input) p.Phase = GH_SolutionPhase.Computed;
            Phase = GH_SolutionPhase.Computed;
        }

        public override bool Write(GH_IWriter writer)
        {
            base.Write(writer);
            for (int i = 0; i < m_params.Input.Count; i++) m_params.Input[i].Write(writer.CreateChunk("param_input", i));
            for (int i = 0; i < m_params.Output.Count; i++) m_params.Output[i].Write(writer.CreateChunk("param_output", i));
            return true;
        }
        public override bool Read(GH_IReader reader)
        {
            base.Read(reader);
            for (int i = 0; i < m_params.Input.Count; i++) { var c = reader.FindChunk("param_input", i); if (c != null) m_params.Input[i].Read(c); }
            for (int i = 0; i < m_params.Output.Count; i++) { var c = reader.FindChunk("param_output", i); if (c != null) m_params.Output[i].Read(c); }
            return true;
        }
    }

    // Iterates a component the way Grasshopper does: branches by longest list over item/list inputs,
    // items within a branch by longest list over item inputs; tree inputs give their whole tree.
    // Output paths: SetData appends to the leading input's branch path; SetDataList appends one branch per
    // iteration ({path;i} when item inputs are iterated, else the branch path); SetDataTree keeps the tree's paths.
    class GH_ComponentDataAccess : IGH_DataAccess
    {
        readonly GH_Component m_comp;
        readonly List<IGH_Param> m_in, m_out;
        int m_branch, m_item;
        GH_Path m_basePath = new GH_Path(0);
        bool m_itemIterated, m_abort;
        readonly bool[] m_set;
        readonly HashSet<int> m_noGap = new HashSet<int>();
        bool m_noGapAll;

        public GH_ComponentDataAccess(GH_Component comp)
        {
            m_comp = comp; m_in = comp.Params.Input; m_out = comp.Params.Output;
            m_set = new bool[m_out.Count];
        }
        public int Iteration { get; private set; }

        public void Run(Action<IGH_DataAccess> solve)
        {
            var iter = m_in.Where(p => p.Access != GH_ParamAccess.tree).ToList();
            var items = iter.Where(p => p.Access == GH_ParamAccess.item).ToList();
            m_itemIterated = items.Count > 0;
            int branches = Math.Max(1, iter.Count == 0 ? 1 : iter.Max(p => p.VolatileData.PathCount));
            var lead = iter.FirstOrDefault(p => p.VolatileData.PathCount == branches);
            for (m_branch = 0; m_branch < branches && !m_abort; m_branch++)
            {
                m_basePath = lead != null ? lead.VolatileData.get_Path(m_branch) : new GH_Path(0);
                int count = 1;
                if (m_itemIterated) count = Math.Max(1, items.Max(p => Branch(p)?.Count ?? 0));
                for (m_item = 0; m_item < count && !m_abort; m_item++)
                {
                    Array.Clear(m_set, 0, m_set.Length);
                    try { solve(this); }
                    catch (Exception ex)
                    {
                        m_comp.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Solution exception:" + ex.Message);
                        m_abort = true;
                    }
                    if (!m_abort) FillGaps();
                    Iteration++;
                }
            }
        }

        IList Branch(IGH_Param p)
        {
            var t = p.VolatileData;
            if (t.PathCount == 0) return null;
            return t.get_Branch(Math.Min(m_branch, t.PathCount - 1));
        }

        void FillGaps()
        {
            if (m_noGapAll) return;
            for (int i = 0; i < m_out.Count; i++)
            {
                if (m_set[i] || m_noGap.Contains(i)) continue;
                var o = m_out[i];
                if (o.Access == GH_ParamAccess.item) o.AddVolatileData(m_basePath, o.VolatileData.get_Branch(m_basePath)?.Count ?? 0, null);
                else if (o.Access == GH_ParamAccess.list) o.AddVolatileDataList(ListPath(), null);
            }
        }

        GH_Path ListPath() => m_itemIterated ? m_basePath.AppendElement(m_item) : m_basePath;
        int InIndex(string name) { int i = m_in.FindIndex(p => p.Name == name); return i >= 0 ? i : m_in.FindIndex(p => p.NickName == name); }
        int OutIndex(string name) { int i = m_out.FindIndex(p => p.Name == name); return i >= 0 ? i : m_out.FindIndex(p => p.NickName == name); }

        // Casts one goo to T: itself, its CastTo, a new goo's CastFrom, or its plain value.
        bool Cast<T>(object goo, out T result)
        {
            result = default(T);
            if (goo == null) return false;
            if (goo is T same) { result = same; return true; }
            if (goo is IGH_Goo g)
            {
                if (g.CastTo(out T c)) { result = c; return true; }
                var t = typeof(T);
                if (typeof(IGH_Goo).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface && t.GetConstructor(Type.EmptyTypes) != null)
                {
                    var n = (IGH_Goo)Activator.CreateInstance(t);
                    if (n.CastFrom(g) || n.CastFrom(g.ScriptVariable())) { result = (T)n; return true; }
                }
                var sv = g.ScriptVariable();
                if (sv is T v) { result = v; return true; }
                if (sv is IConvertible && typeof(IConvertible).IsAssignableFrom(t) && !t.IsEnum)
                {
                    try { result = (T)Convert.ChangeType(sv, t, System.Globalization.CultureInfo.InvariantCulture); return true; } catch { }
                }
            }
            return false;
        }

        void CastFailed<T>(object goo)
        {
            string from = goo is IGH_Goo g ? g.TypeName : goo.GetType().Name;
            m_comp.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid cast: " + from + " » " + typeof(T).Name);
        }

        public bool GetData<T>(int index, ref T destination)
        {
            if (index < 0 || index >= m_in.Count) return false;
            var p = m_in[index];
            object goo;
            if (p.Access == GH_ParamAccess.tree) goo = p.VolatileData.AllData(true).FirstOrDefault();
            else
            {
                var b = Branch(p);
                if (b == null || b.Count == 0) return false;
                goo = p.Access == GH_ParamAccess.item ? b[Math.Min(m_item, b.Count - 1)] : b[0];
            }
            if (goo == null) return false;
            if (Cast(goo, out T r)) { destination = r; return true; }
            CastFailed<T>(goo);
            return false;
        }
        public bool GetData<T>(string name, ref T destination) => GetData(InIndex(name), ref destination);

        public bool GetDataList<T>(int index, List<T> list)
        {
            if (index < 0 || index >= m_in.Count || list == null) return false;
            var p = m_in[index];
            IEnumerable data = p.Access == GH_ParamAccess.tree ? p.VolatileData.AllData(false) : (IEnumerable)Branch(p);
            if (data == null) return false;
            bool any = false;
            foreach (var goo in data)
            {
                any = true;
                if (goo == null) { if (!typeof(T).IsValueType) list.Add(default(T)); continue; }
                if (Cast(goo, out T r)) list.Add(r); else CastFailed<T>(goo);
            }
            return any;
        }
        public bool GetDataList<T>(string name, List<T> list) => GetDataList(InIndex(name), list);

        public bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo
        {
            tree = null;
            if (index < 0 || index >= m_in.Count) return false;
            var src = m_in[index].VolatileData;
            if (src is GH_Structure<T> same) { tree = same; return true; }
            tree = new GH_Structure<T>();
            for (int i = 0; i < src.PathCount; i++)
            {
                var path = src.get_Path(i);
                var b = tree.EnsureBranch(path);
                foreach (var goo in src.get_Branch(i))
                {
                    if (goo == null) { b.Add(default(T)); continue; }
                    if (Cast(goo, out T r)) b.Add(r); else CastFailed<T>(goo);
                }
            }
            return true;
        }
        public bool GetDataTree<T>(string name, out GH_Structure<T> tree) where T : IGH_Goo => GetDataTree(InIndex(name), out tree);

        public bool SetData(int paramIndex, object data)
        {
            if (paramIndex < 0 || paramIndex >= m_out.Count) return false;
            var o = m_out[paramIndex];
            o.AddVolatileData(m_basePath, o.VolatileData.get_Branch(m_basePath)?.Count ?? 0, data);
            m_set[paramIndex] = true;
            return true;
        }
        public bool SetData(string paramName, object data) => SetData(OutIndex(paramName), data);
        public bool SetDataList(int paramIndex, IEnumerable data)
        {
            if (paramIndex < 0 || paramIndex >= m_out.Count) return false;
            m_out[paramIndex].AddVolatileDataList(ListPath(), data);
            m_set[paramIndex] = true;
            return true;
        }
        public bool SetDataList(string paramName, IEnumerable data) => SetDataList(OutIndex(paramName), data);
        public bool SetDataTree(int paramIndex, IGH_DataTree tree)
        {
            if (paramIndex < 0 || paramIndex >= m_out.Count || tree == null) return false;
            var o = m_out[paramIndex];
            for (int i = 0; i < tree.BranchCount; i++) o.AddVolatileDataList(tree.Path(i), tree.Branch(i));
            m_set[paramIndex] = true;
            return true;
        }
        public bool SetDataTree(int paramIndex, IGH_Structure tree)
        {
            if (paramIndex < 0 || paramIndex >= m_out.Count || tree == null) return false;
            m_out[paramIndex].AddVolatileDataTree(tree);
            m_set[paramIndex] = true;
            return true;
        }
        public void DisableGapLogic() => m_noGapAll = true;
        public void DisableGapLogic(int paramIndex) => m_noGap.Add(paramIndex);
    }
}
