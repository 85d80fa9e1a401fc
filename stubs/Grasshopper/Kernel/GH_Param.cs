// Stand-in for Grasshopper's SDK: parameters (wires, volatile and persistent data, casting to the parameter's type).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    public interface IGH_Param : IGH_ActiveObject
    {
        GH_ParamAccess Access { get; set; }
        bool Optional { get; set; }
        GH_ParamKind Kind { get; }
        Type Type { get; }
        string TypeName { get; }
        IList<IGH_Param> Sources { get; }
        IList<IGH_Param> Recipients { get; }
        int SourceCount { get; }
        IGH_Structure VolatileData { get; }
        int VolatileDataCount { get; }
        void AddSource(IGH_Param source);
        void AddSource(IGH_Param source, int index);
        void RemoveSource(IGH_Param source);
        void RemoveSource(Guid source_id);
        void RemoveAllSources();
        bool ReplaceSource(IGH_Param old_source, IGH_Param new_source);
        void AddVolatileData(GH_Path path, int index, object data);
        void AddVolatileDataList(GH_Path path, IEnumerable list);
        void AddVolatileDataTree(IGH_Structure tree);
    }

    public abstract class GH_Param<T> : GH_ActiveObject, IGH_Param where T : class, IGH_Goo
    {
        protected GH_Structure<T> m_data = new GH_Structure<T>();
        readonly List<IGH_Param> m_sources = new List<IGH_Param>();
        readonly List<IGH_Param> m_recipients = new List<IGH_Param>();
        GH_ParamAccess m_access;

        protected GH_Param(IGH_InstanceDescription tag) : this(tag, GH_ParamAccess.item) { }
        protected GH_Param(IGH_InstanceDescription tag, GH_ParamAccess access) : base(tag) { m_access = access; }
        protected GH_Param(string name, string nickname, string description, string category, string subcategory, GH_ParamAccess access)
            : this(new GH_InstanceDescription(name, nickname, description, category, subcategory), access) { }

        public GH_ParamAccess Access { get => m_access; set => m_access = value; }
        public bool Optional { get; set; }
        public virtual Type Type => typeof(T);
        public virtual string TypeName => typeof(T).Name.StartsWith("GH_") ? typeof(T).Name.Substring(3) : typeof(T).Name;

        // Input or output of a component, or floating on the canvas.
        public GH_ParamKind Kind
        {
            get
            {
                var owner = GH_ComponentParamServer.OwnerOf(this);
                if (owner == null) return GH_ParamKind.floating;
                if (owner.Params.Input.Contains(this)) return GH_ParamKind.input;
                if (owner.Params.Output.Contains(this)) return GH_ParamKind.output;
                return GH_ParamKind.unknown;
            }
        }

        public override void CreateAttributes() { m_attributes = new Grasshopper.Kernel.Attributes.GH_FloatingParamAttributes(this); }

        public IList<IGH_Param> Sources => m_sources;
        public IList<IGH_Param> Recipients => m_recipients;
        public int SourceCount => m_sources.Count;
        public GH_Structure<T> VolatileData => m_data;
        IGH_Structure IGH_Param.VolatileData => m_data;
        public int VolatileDataCount => m_data.DataCount;

        public void AddSource(IGH_Param source) => AddSource(source, m_sources.Count);
        public void AddSource(IGH_Param source, int index)
        {
            if (source == null || source == this || m_sources.Contains(source)) return;
            m_sources.Insert(Math.Max(0, Math.Min(index, m_sources.Count)), source);
            if (!source.Recipients.Contains(this)) source.Recipients.Add(this);
            SourcesChanged();
        }
        public void RemoveSource(IGH_Param source)
        {
            if (source == null || !m_sources.Remove(source)) return;
            source.Recipients.Remove(this);
            SourcesChanged();
        }
        public void RemoveSource(Guid source_id) => RemoveSource(m_sources.FirstOrDefault(s => s.InstanceGuid == source_id));
        public void RemoveAllSources()
        {
            if (m_sources.Count == 0) return;
            foreach (var s in m_sources) s.Recipients.Remove(this);
            m_sources.Clear();
            SourcesChanged();
        }
        public bool ReplaceSource(IGH_Param old_source, IGH_Param new_source)
        {
            int i = m_sources.IndexOf(old_source);
            if (i < 0 || new_source == null) return false;
            old_source.Recipients.Remove(this);
            m_sources[i] = new_source;
            if (!new_source.Recipients.Contains(this)) new_source.Recipients.Add(this);
            SourcesChanged();
            return true;
        }
        void SourcesChanged()
        {
            OnObjectChanged(GH_ObjectEventType.Sources);
            ExpireSolution(false);
        }

        public override void ClearData()
        {
            base.ClearData();
            m_data.Clear();
        }

        // Recipients (and the components that own them) are expired along with this parameter.
        protected override void ExpireDownStreamObjects()
        {
            foreach (var r in m_recipients.ToList()) (GH_ComponentParamServer.OwnerOf(r) ?? (IGH_ActiveObject)r).ExpireSolution(false);
        }

        // A component's parameter expires its component (which clears all its parameters).
        public override void ExpireSolution(bool recompute)
        {
            var owner = GH_ComponentParamServer.OwnerOf(this);
            if (owner != null) owner.ExpireSolution(recompute);
            else base.ExpireSolution(recompute);
        }
        public override GH_Document OnPingDocument() => GH_ComponentParamServer.OwnerOf(this)?.OnPingDocument() ?? base.OnPingDocument();

        // Collecting: from sources when wired, else from CollectVolatileData_Custom (persistent data).
        public override void CollectData()
        {
            if (Phase == GH_SolutionPhase.Collected || Phase == GH_SolutionPhase.Computed) return;
            ClearData();
            Phase = GH_SolutionPhase.Collecting;
            if (m_sources.Count > 0) CollectVolatileData_FromSources();
            else CollectVolatileData_Custom();
            Phase = GH_SolutionPhase.Collected;
            OnVolatileDataCollected();
        }
        public override void ComputeData()
        {
            if (Phase != GH_SolutionPhase.Collected) CollectData();
            Phase = GH_SolutionPhase.Computed;
        }
        protected virtual void OnVolatileDataCollected() { }
        protected virtual void CollectVolatileData_Custom() { }
        /// <summary>
        /// Source trees are merged path by path into this parameter's tree exactly as they arrive.
        /// Unlike Grasshopper's parameters, this stub applies no flatten, graft, simplify or
        /// reverse to the collected data.
        /// </summary>
        protected virtual void CollectVolatileData_FromSources()
        {
            foreach (var src in m_sources)
            {
                var tree = src.VolatileData;
                for (int p = 0; p < tree.PathCount; p++)
                {
                    var path = tree.get_Path(p);
                    var branch = m_data.EnsureBranch(path);
                    foreach (var item in tree.get_Branch(p)) branch.Add(ConvertItem(item));
                }
            }
        }

        protected virtual T InstantiateT()
        {
            var t = typeof(T);
            if (t.IsAbstract || t.IsInterface || t.GetConstructor(Type.EmptyTypes) == null) return null;
            return (T)Activator.CreateInstance(t);
        }
        protected virtual T PreferredCast(object data) => null;

        // Turns any value into T: itself, the parameter's preferred cast, the value's CastTo, or a new T's CastFrom.
        internal T ConvertItem(object item)
        {
            if (item == null) return null;
            if (item is T same) return same;
            var pc = PreferredCast(item);
            if (pc != null) return pc;
            if (item is IGH_Goo goo)
            {
                if (goo.CastTo(out T cast) && cast != null) return cast;
                var sv = goo.ScriptVariable();
                if (sv != null && !(sv is IGH_Goo)) { pc = PreferredCast(sv); if (pc != null) return pc; }
            }
            var inst = InstantiateT();
            if (inst != null && inst.CastFrom(item)) return inst;
            if (inst != null && item is IGH_Goo g2) { var v = g2.ScriptVariable(); if (v != null && v != item && inst.CastFrom(v)) return inst; }
            if (!(item is IGH_Goo))
            {
                var wrap = GH_Convert.ToGoo(item);
                if (wrap is T wt) return wt;
                if (wrap != null) return ConvertItem(wrap);
            }
            string from = item is IGH_Goo gg ? gg.TypeName : item.GetType().Name;
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Data conversion failed from " + from + " to " + TypeName);
            return null;
        }

        public void AddVolatileData(GH_Path path, int index, object data)
        {
            var b = m_data.EnsureBranch(path);
            while (b.Count < index) b.Add(null);
            if (index < b.Count) b[index] = ConvertItem(data); else b.Add(ConvertItem(data));
        }
        public void AddVolatileDataList(GH_Path path, IEnumerable list)
        {
            var b = m_data.EnsureBranch(path);
            if (list != null) foreach (var o in list) b.Add(ConvertItem(o));
        }
        public void AddVolatileDataTree(IGH_Structure tree)
        {
            for (int p = 0; p < tree.PathCount; p++) AddVolatileDataList(tree.get_Path(p), tree.get_Branch(p));
        }
        public void AddVolatileDataTree<Q>(GH_Structure<Q> tree) where Q : IGH_Goo => AddVolatileDataTree((IGH_Structure)tree);

        /// <summary>
        /// This stays false in this stub, including for GH_PersistentGeometryParam, so nothing here
        /// counts as previewable. In Grasshopper, geometry parameters such as points and curves
        /// draw previews in the viewport.
        /// </summary>
        public virtual bool IsPreviewCapable => false;
        protected BoundingBox Preview_ComputeClippingBox()
        {
            var box = BoundingBox.Empty;
            foreach (var g in m_data.OfType<IGH_GeometricGoo>()) box.Union(g.Boundingbox);
            return box;
        }
        // Previews draw nothing in the stand-in.
        public void Preview_DrawWires(IGH_PreviewArgs args) { }
        public void Preview_DrawMeshes(IGH_PreviewArgs args) { }

        /// <summary>
        /// Only the base data, access and the optional flag are written here. Grasshopper's
        /// GH_Param.Write also records the GUIDs of its sources, so wires survive saving; wires do
        /// not survive a save and load through this stub.
        /// </summary>
        public override bool Write(GH_IWriter writer)
        {
            base.Write(writer);
            writer.SetInt32("Access", (int)m_access);
            writer.SetBoolean("Optional", Optional);
            return true;
        }
        public override bool Read(GH_IReader reader)
        {
            base.Read(reader);
            int a = 0; if (reader.TryGetInt32("Access", ref a)) m_access = (GH_ParamAccess)a;
            bool o = false; if (reader.TryGetBoolean("Optional", ref o)) Optional = o;
            return true;
        }
    }

    public abstract class GH_PersistentParam<T> : GH_Param<T>, IGH_PersistentHost where T : class, IGH_Goo
    {
        readonly GH_Structure<T> m_persistent = new GH_Structure<T>();

        protected GH_PersistentParam(IGH_InstanceDescription tag) : base(tag) { }
        protected GH_PersistentParam(IGH_InstanceDescription tag, bool tagIsStatic) : base(tag) { }
        protected GH_PersistentParam(string name, string nickname, string description, string category, string subcategory)
            : base(new GH_InstanceDescription(name, nickname, description, category, subcategory)) { }

        public GH_Structure<T> PersistentData => m_persistent;
        // Undo is not recorded by the stand-in.
        public Guid RecordPersistentDataEvent(string undoName) => Guid.NewGuid();
        public int PersistentDataCount => m_persistent.DataCount;

        public void SetPersistentData(params object[] values)
        {
            m_persistent.Clear();
            if (values != null) foreach (var v in values) m_persistent.Append(ConvertItem(v), new GH_Path(0));
            ExpireSolution(false);
        }

        protected override void CollectVolatileData_Custom()
        {
            for (int p = 0; p < m_persistent.PathCount; p++)
                m_data.AppendRange(m_persistent.get_Branch(p).Select(x => x == null ? null : (T)x.Duplicate()), m_persistent.get_Path(p));
        }

        // Prompts would pick from the Rhino viewport; nothing calls them without a UI.
        protected abstract GH_GetterResult Prompt_Singular(ref T value);
        protected abstract GH_GetterResult Prompt_Plural(ref List<T> values);
        protected virtual void PrepareForPrompt() { }
        protected virtual void RecoverFromPrompt() { }
        protected virtual ToolStripMenuItem Menu_CustomSingleValueItem() => null;
        protected virtual ToolStripMenuItem Menu_CustomMultiValueItem() => null;
        /// <summary>
        /// These menu items are added without a click handler, so choosing them does nothing in
        /// this stub. In Grasshopper they start a prompt in the Rhino viewport, open the collection
        /// manager, or internalise the data.
        /// </summary>
        protected virtual void Menu_AppendPromptOne(ToolStripDropDown menu) => Menu_AppendItem(menu, "Set one " + TypeName);
        protected virtual void Menu_AppendPromptMore(ToolStripDropDown menu) => Menu_AppendItem(menu, "Set multiple " + TypeName);
        protected virtual void Menu_AppendManageCollection(ToolStripDropDown menu) => Menu_AppendItem(menu, "Manage " + TypeName + " collection");
        protected virtual void Menu_AppendInternaliseData(ToolStripDropDown menu) => Menu_AppendItem(menu, "Internalise data");
        protected virtual void Menu_AppendDestroyPersistent(ToolStripDropDown menu) => Menu_AppendItem(menu, "Clear values", (s, e) => { PersistentData.Clear(); ExpireSolution(true); });
        protected virtual void Menu_AppendExtractParameter(ToolStripDropDown menu) => Menu_AppendItem(menu, "Extract parameter");

        public override bool AppendMenuItems(ToolStripDropDown menu)
        {
            Menu_AppendObjectName(menu);
            Menu_AppendSeparator(menu);
            var one = Menu_CustomSingleValueItem();
            if (one != null) menu.Items.Add(one); else Menu_AppendPromptOne(menu);
            var more = Menu_CustomMultiValueItem();
            if (more != null) menu.Items.Add(more); else Menu_AppendPromptMore(menu);
            Menu_AppendManageCollection(menu);
            Menu_AppendSeparator(menu);
            Menu_AppendDestroyPersistent(menu);
            Menu_AppendInternaliseData(menu);
            AppendAdditionalMenuItems(menu);
            return true;
        }

        // Persistent values are written item by item through the goo's own Write/Read.
        public override bool Write(GH_IWriter writer)
        {
            base.Write(writer);
            if (m_persistent.DataCount == 0) return true;
            var pd = writer.CreateChunk("PersistentData");
            pd.SetInt32("Count", m_persistent.PathCount);
            for (int p = 0; p < m_persistent.PathCount; p++)
            {
                var bc = pd.CreateChunk("Branch", p);
                bc.SetString("Path", m_persistent.get_Path(p).ToString());
                var b = m_persistent.get_Branch(p);
                bc.SetInt32("Count", b.Count);
                for (int i = 0; i < b.Count; i++)
                {
                    var ic = bc.CreateChunk("Item", i);
                    if (b[i] == null) continue;
                    ic.SetString("TypeName", b[i].GetType().AssemblyQualifiedName);
                    b[i].Write(ic);
                }
            }
            return true;
        }
        public override bool Read(GH_IReader reader)
        {
            base.Read(reader);
            m_persistent.Clear();
            var pd = reader.FindChunk("PersistentData");
            if (pd == null) return true;
            int n = pd.GetInt32("Count");
            for (int p = 0; p < n; p++)
            {
                var bc = pd.FindChunk("Branch", p);
                GH_Path.TryParse(bc.GetString("Path"), out var path);
                int c = bc.GetInt32("Count");
                m_persistent.EnsurePath(path);
                for (int i = 0; i < c; i++)
                {
                    var ic = bc.FindChunk("Item", i);
                    string tn = null;
                    T item = null;
                    if (ic.TryGetString("TypeName", ref tn))
                    {
                        var t = Type.GetType(tn);
                        item = t != null && t.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(t) as T : InstantiateT();
                        item?.Read(ic);
                    }
                    m_persistent.Append(item, path);
                }
            }
            return true;
        }
    }

    public abstract class GH_PersistentGeometryParam<T> : GH_PersistentParam<T> where T : class, IGH_GeometricGoo
    {
        protected GH_PersistentGeometryParam(IGH_InstanceDescription tag) : base(tag) { }
        protected GH_PersistentGeometryParam(string name, string nickname, string description, string category, string subcategory)
            : base(name, nickname, description, category, subcategory) { }
    }
}
