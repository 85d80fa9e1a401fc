// Stand-in for Grasshopper's SDK: document objects, active objects, descriptions, menus, stored values.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GH_IO;
using GH_IO.Serialization;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Grasshopper.GUI;

namespace Grasshopper.Kernel
{

    public interface IGH_InstanceDescription
    {
        string Name { get; set; }
        string NickName { get; set; }
        string Description { get; set; }
        string Category { get; set; }
        string SubCategory { get; set; }
        Guid InstanceGuid { get; }
    }

    public class GH_InstanceDescription : IGH_InstanceDescription
    {
        public GH_InstanceDescription() { InstanceGuid = Guid.NewGuid(); }
        public GH_InstanceDescription(string name, string nickname, string description, string category, string subcategory) : this()
        {
            Name = name; NickName = nickname; Description = description; Category = category; SubCategory = subcategory;
        }
        public GH_InstanceDescription(IGH_InstanceDescription other) : this()
        {
            if (other == null) return;
            Name = other.Name; NickName = other.NickName; Description = other.Description; Category = other.Category; SubCategory = other.SubCategory;
        }
        public string Name { get; set; }
        public string NickName { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public string SubCategory { get; set; }
        public Guid InstanceGuid { get; set; }
        public void NewInstanceGuid() { InstanceGuid = Guid.NewGuid(); }
    }

    public interface IGH_Attributes
    {
        IGH_DocumentObject DocObject { get; }
        IGH_Attributes Parent { get; set; }
        PointF Pivot { get; set; }
        RectangleF Bounds { get; set; }
        bool Selected { get; set; }
        void ExpireLayout();
        void PerformLayout();
        Grasshopper.GUI.Canvas.GH_ObjectResponse RespondToMouseDown(Grasshopper.GUI.Canvas.GH_Canvas sender, Grasshopper.GUI.Canvas.GH_CanvasMouseEvent e);
        Grasshopper.GUI.Canvas.GH_ObjectResponse RespondToMouseUp(Grasshopper.GUI.Canvas.GH_Canvas sender, Grasshopper.GUI.Canvas.GH_CanvasMouseEvent e);
    }

    public interface IGH_DocumentObject : IGH_InstanceDescription, GH_ISerializable
    {
        delegate void ObjectChangedEventHandler(IGH_DocumentObject sender, GH_ObjectChangedEventArgs e);
        delegate void SolutionExpiredEventHandler(IGH_DocumentObject sender, GH_SolutionExpiredEventArgs e);
        Guid ComponentGuid { get; }
        IGH_Attributes Attributes { get; set; }
        GH_Exposure Exposure { get; }
        Bitmap Icon_24x24 { get; }
        bool Obsolete { get; }
        void CreateAttributes();
        void NewInstanceGuid();
        void NewInstanceGuid(Guid uuid);
        GH_Document OnPingDocument();
        void ExpireSolution(bool recompute);
        void ExpirePreview(bool redraw);
        void AddedToDocument(GH_Document document);
        void RemovedFromDocument(GH_Document document);
        void DocumentContextChanged(GH_Document document, GH_DocumentContext context);
        bool AppendMenuItems(ToolStripDropDown menu);
        event IGH_DocumentObject.ObjectChangedEventHandler ObjectChanged;
        event IGH_DocumentObject.SolutionExpiredEventHandler SolutionExpired;
    }

    public interface IGH_ActiveObject : IGH_DocumentObject
    {
        bool Locked { get; set; }
        GH_SolutionPhase Phase { get; set; }
        GH_RuntimeMessageLevel RuntimeMessageLevel { get; }
        void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text);
        IList<string> RuntimeMessages(GH_RuntimeMessageLevel level);
        void ClearRuntimeMessages();
        void ClearData();
        void CollectData();
        void ComputeData();
        void RegisterRemoteIDs(GH_GuidTable table);
    }

    public interface IGH_PreviewArgs
    {
        Rhino.Display.DisplayPipeline Display { get; }
        Color WireColour { get; }
        Color WireColour_Selected { get; }
        Rhino.Display.DisplayMaterial ShadeMaterial { get; }
        Rhino.Display.DisplayMaterial ShadeMaterial_Selected { get; }
        int DefaultCurveThickness { get; }
        GH_PreviewMeshArgs MeshingParameters { get; }
    }

    public interface IGH_PreviewObject
    {
        bool Hidden { get; set; }
        bool IsPreviewCapable { get; }
        BoundingBox ClippingBox { get; }
        void DrawViewportWires(IGH_PreviewArgs args);
        void DrawViewportMeshes(IGH_PreviewArgs args);
    }

    public interface IGH_BakeAwareObject
    {
        bool IsBakeCapable { get; }
        void BakeGeometry(RhinoDoc doc, List<Guid> obj_ids);
        void BakeGeometry(RhinoDoc doc, ObjectAttributes att, List<Guid> obj_ids);
    }

    public interface IGH_InstanceGuidDependent
    {
        void InstanceGuidsChanged(SortedDictionary<Guid, Guid> map);
    }

    // Table of Rhino object ids an object references; the document keeps it for reference tracking.
    public class GH_GuidTable
    {
        readonly Dictionary<Guid, List<IGH_DocumentObject>> m_table = new Dictionary<Guid, List<IGH_DocumentObject>>();
        public void Add(Guid id, IGH_DocumentObject obj)
        {
            if (!m_table.TryGetValue(id, out var l)) m_table[id] = l = new List<IGH_DocumentObject>();
            if (!l.Contains(obj)) l.Add(obj);
        }
        public bool Contains(Guid id) => m_table.ContainsKey(id);
        public int Count => m_table.Count;
        public void Clear() => m_table.Clear();
        public IEnumerable<Guid> Ids => m_table.Keys;
        public IList<IGH_DocumentObject> get_Objects(Guid id) => m_table.TryGetValue(id, out var l) ? l : new List<IGH_DocumentObject>();
    }

    public abstract class GH_DocumentObject : IGH_DocumentObject
    {
        readonly GH_InstanceDescription m_desc;
        protected IGH_Attributes m_attributes;
        // Values set by SetValue; kept in a plain table and written under "ValueTable".
        readonly SortedDictionary<string, object> m_values = new SortedDictionary<string, object>();

        protected GH_DocumentObject(IGH_InstanceDescription tag)
        {
            m_desc = new GH_InstanceDescription(tag);
        }

        public string Name { get => m_desc.Name; set => m_desc.Name = value; }
        public virtual string NickName
        {
            get => m_desc.NickName;
            set { if (m_desc.NickName == value) return; m_desc.NickName = value; OnObjectChanged(GH_ObjectEventType.NickName); }
        }
        public string Description { get => m_desc.Description; set => m_desc.Description = value; }
        public string Category { get => m_desc.Category; set => m_desc.Category = value; }
        public string SubCategory { get => m_desc.SubCategory; set => m_desc.SubCategory = value; }
        public Guid InstanceGuid => m_desc.InstanceGuid;
        public void NewInstanceGuid() => m_desc.NewInstanceGuid();
        public virtual void NewInstanceGuid(Guid uuid) => m_desc.InstanceGuid = uuid == Guid.Empty ? Guid.NewGuid() : uuid;

        public abstract Guid ComponentGuid { get; }
        public virtual GH_Exposure Exposure => GH_Exposure.primary;
        protected virtual Bitmap Icon => null;
        public Bitmap Icon_24x24 => Icon;
        public virtual bool Obsolete => GetType().Name.ToUpperInvariant().Contains("OBSOLETE");

        public IGH_Attributes Attributes
        {
            get => m_attributes;
            set => m_attributes = value;
        }
        public abstract void CreateAttributes();

        // Finds the document through the top-level attributes' owner, or the document this object was added to.
        internal GH_Document m_document;
        public virtual GH_Document OnPingDocument()
        {
            if (m_document != null) return m_document;
            var parent = m_attributes?.Parent?.DocObject as GH_DocumentObject;
            if (parent != null && parent != this) return parent.OnPingDocument();
            return null;
        }

        public event IGH_DocumentObject.ObjectChangedEventHandler ObjectChanged;
        public event IGH_DocumentObject.SolutionExpiredEventHandler SolutionExpired;

        public void OnObjectChanged(GH_ObjectEventType type) => OnObjectChanged(new GH_ObjectChangedEventArgs(type));
        public virtual void OnObjectChanged(GH_ObjectChangedEventArgs e) => ObjectChanged?.Invoke(this, e);
        protected void OnSolutionExpired(bool recompute) => SolutionExpired?.Invoke(this, new GH_SolutionExpiredEventArgs(recompute));

        public virtual void ExpireSolution(bool recompute)
        {
            OnSolutionExpired(recompute);
            if (recompute) OnPingDocument()?.RequestSolution();
        }
        protected virtual void ExpireDownStreamObjects() { }
        /// <summary>
        /// This does nothing here; in Grasshopper, expiring the preview drops the object's preview
        /// caches, and with redraw true the Rhino viewports are redrawn.
        /// </summary>
        public virtual void ExpirePreview(bool redraw) { }
        public virtual void AddedToDocument(GH_Document document) { }
        public virtual void RemovedFromDocument(GH_Document document) { }
        public virtual void DocumentContextChanged(GH_Document document, GH_DocumentContext context) { }

        // Undo is not recorded by the stand-in; a fresh id is returned.
        public Guid RecordUndoEvent(string undoName) => Guid.NewGuid();
        public Guid RecordUndoEvent(string undoName, object action) => Guid.NewGuid();

        // Stored values (GetValue/SetValue) survive Write/Read.
        protected virtual void ValuesChanged() { }
        void StoreValue(string name, object value)
        {
            if (m_values.TryGetValue(name, out var old) && Equals(old, value)) return;
            m_values[name] = value;
            ValuesChanged();
        }
        T FetchValue<T>(string name, T def) => m_values.TryGetValue(name, out var v) && v is T t ? t : def;
        public void SetValue(string name, bool value) => StoreValue(name, value);
        public void SetValue(string name, int value) => StoreValue(name, value);
        public void SetValue(string name, double value) => StoreValue(name, value);
        public void SetValue(string name, string value) => StoreValue(name, value);
        public void SetValue(string name, Color value) => StoreValue(name, value);
        public bool GetValue(string name, bool def) => FetchValue(name, def);
        public int GetValue(string name, int def) => FetchValue(name, def);
        public double GetValue(string name, double def) => FetchValue(name, def);
        public string GetValue(string name, string def) => FetchValue(name, def);
        public Color GetValue(string name, Color def) => FetchValue(name, def);

        public virtual bool Write(GH_IWriter writer)
        {
            writer.SetGuid("InstanceGuid", InstanceGuid);
            writer.SetString("Name", Name ?? "");
            writer.SetString("NickName", NickName ?? "");
            if (m_values.Count == 0) return true;
            var table = writer.CreateChunk("ValueTable");
            foreach (var kv in m_values)
            {
                switch (kv.Value)
                {
                    case bool b: table.SetBoolean(kv.Key, b); break;
                    case int i: table.SetInt32(kv.Key, i); break;
                    case double d: table.SetDouble(kv.Key, d); break;
                    case string s: table.SetString(kv.Key, s); break;
                    case Color c: table.SetDrawingColor(kv.Key, c); break;
                }
            }
            return true;
        }

        public virtual bool Read(GH_IReader reader)
        {
            var g = Guid.Empty;
            if (reader.TryGetGuid("InstanceGuid", ref g)) NewInstanceGuid(g);
            string s = null;
            if (reader.TryGetString("Name", ref s)) Name = s;
            if (reader.TryGetString("NickName", ref s)) m_desc.NickName = s;
            m_values.Clear();
            if (reader.FindChunk("ValueTable") is GH_Chunk table)
                foreach (var name in table.ItemNames) m_values[name] = table.GetItem(name);
            return true;
        }

        // Menus are real WinForms items; nothing shows them.
        public virtual bool AppendMenuItems(ToolStripDropDown menu)
        {
            // Only the object's additional items reach the menu here. Grasshopper's version also
            // adds its standard entries around them, such as the object name.
            AppendAdditionalMenuItems(menu);
            return true;
        }
        public virtual void AppendAdditionalMenuItems(ToolStripDropDown menu) { }

        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text) => Menu_AppendItem(menu, text, null, null, true, false);
        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click) => Menu_AppendItem(menu, text, click, null, true, false);
        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, bool enabled) => Menu_AppendItem(menu, text, click, null, enabled, false);
        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, bool enabled, bool @checked) => Menu_AppendItem(menu, text, click, null, enabled, @checked);
        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, Image icon) => Menu_AppendItem(menu, text, click, icon, true, false);
        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, Image icon, bool enabled, bool @checked)
        {
            var item = new ToolStripMenuItem(text) { Enabled = enabled, Checked = @checked };
            if (icon != null) item.Image = icon;
            if (click != null) item.Click += click;
            menu?.Items.Add(item);
            return item;
        }
        public static ToolStripMenuItem Menu_AppendItem(ToolStripDropDown menu, string text, EventHandler click, Image icon, object tag)
        {
            var item = Menu_AppendItem(menu, text, click, icon, true, false);
            item.Tag = tag;
            return item;
        }
        public static ToolStripSeparator Menu_AppendSeparator(ToolStrip menu)
        {
            if (menu != null && menu.Items.Count > 0 && menu.Items[menu.Items.Count - 1] is ToolStripSeparator last) return last;
            var sep = new ToolStripSeparator();
            menu?.Items.Add(sep);
            return sep;
        }
        public static GH_MenuTextBox Menu_AppendTextItem(ToolStripDropDown menu, string text, GH_MenuTextBox.KeyDownEventHandler keydown, GH_MenuTextBox.TextChangedEventHandler textchanged, bool enabled) => Menu_AppendTextItem(menu, text, keydown, textchanged, enabled, 100, false);
        public static GH_MenuTextBox Menu_AppendTextItem(ToolStripDropDown menu, string text, GH_MenuTextBox.KeyDownEventHandler keydown, GH_MenuTextBox.TextChangedEventHandler textchanged, bool enabled, int width, bool lockOnFocus)
        {
            var result = new GH_MenuTextBox { Text = text };
            var box = new ToolStripTextBox { Text = text, Enabled = enabled, Width = width };
            box.TextChanged += (s, e) => { result.Text = box.Text; textchanged?.Invoke(result, box.Text); };
            if (keydown != null) box.KeyDown += (s, e) => keydown(result, e);
            menu?.Items.Add(box);
            return result;
        }
        public static ToolStripControlHost Menu_AppendCustomItem(ToolStripDropDown menu, Control control)
        {
            var host = new ToolStripControlHost(control);
            menu?.Items.Add(host);
            return host;
        }
        public virtual void Menu_AppendObjectName(ToolStripDropDown menu) => Menu_AppendItem(menu, NickName);

        // ToString is object's: the full type name, as in Grasshopper.
    }

    public abstract class GH_ActiveObject : GH_DocumentObject, IGH_ActiveObject
    {
        readonly List<KeyValuePair<GH_RuntimeMessageLevel, string>> m_messages = new List<KeyValuePair<GH_RuntimeMessageLevel, string>>();
        bool m_locked;

        protected GH_ActiveObject(IGH_InstanceDescription tag) : base(tag) { }

        public virtual bool Locked
        {
            get => m_locked;
            set { if (m_locked == value) return; m_locked = value; OnObjectChanged(GH_ObjectEventType.Enabled); }
        }
        public GH_SolutionPhase Phase { get; set; } = GH_SolutionPhase.Blank;

        public virtual void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text)
        {
            if (!m_messages.Any(m => m.Key == level && m.Value == text)) m_messages.Add(new KeyValuePair<GH_RuntimeMessageLevel, string>(level, text));
        }
        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level) => m_messages.Where(m => m.Key == level).Select(m => m.Value).ToList();
        public virtual GH_RuntimeMessageLevel RuntimeMessageLevel => m_messages.Count == 0 ? GH_RuntimeMessageLevel.Blank : m_messages.Max(m => m.Key);
        public void ClearRuntimeMessages() => m_messages.Clear();

        public virtual void ClearData()
        {
            ClearRuntimeMessages();
            Phase = GH_SolutionPhase.Blank;
        }
        public virtual void CollectData() { }
        public virtual void ComputeData() { }
        public virtual void RegisterRemoteIDs(GH_GuidTable table) { }

        // Expiring clears this object and everything downstream; with recompute the document solves again.
        public override void ExpireSolution(bool recompute)
        {
            if (Phase == GH_SolutionPhase.Blank && !recompute) { return; }
            ClearData();
            ExpireDownStreamObjects();
            base.ExpireSolution(recompute);
        }
    }
}
