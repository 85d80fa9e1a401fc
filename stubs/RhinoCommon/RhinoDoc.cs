// Stand-in for Rhino's SDK (RhinoCommon): the in-memory document and its events.
using System;
using System.Text.RegularExpressions;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;

namespace Rhino
{
    public class RhinoDoc
    {
        static RhinoDoc active;
        // There is always one document; a test may swap in a fresh one with Create.
        public static RhinoDoc ActiveDoc { get => active ?? (active = new RhinoDoc()); set => active = value; }
        /// <summary>
        /// The template file name is ignored here, and each call returns a new, empty document that
        /// holds only a "Default" layer. Rhino instead reads the named template into the new
        /// headless document it creates.
        /// </summary>
        public static RhinoDoc Create(string modelTemplateFileName) => new RhinoDoc();

        RhinoDoc()
        {
            Objects = new ObjectTable(this);
            Layers = new LayerTable(this);
            Layers.Add(new Layer { Name = "Default" });
            Materials = new MaterialTable(this);
            Linetypes = new LinetypeTable(this);
            DimStyles = new DimStyleTable(this);
            HatchPatterns = new HatchPatternTable(this);
            Groups = new GroupTable(this);
            InstanceDefinitions = new InstanceDefinitionTable(this);
            Views = new Rhino.Display.ViewTable();
        }

        public ObjectTable Objects { get; }
        public LayerTable Layers { get; }
        public MaterialTable Materials { get; }
        public LinetypeTable Linetypes { get; }
        public DimStyleTable DimStyles { get; }
        public HatchPatternTable HatchPatterns { get; }
        public GroupTable Groups { get; }
        public InstanceDefinitionTable InstanceDefinitions { get; }
        public Rhino.Display.ViewTable Views { get; }
        public double ModelAbsoluteTolerance { get; set; } = 0.001;
        // No undo history is kept: recording can be switched but records nothing.
        public bool UndoRecordingEnabled { get; set; } = true;
        public void ClearUndoRecords(bool purgeDeletedObjects) { }
        public void ClearRedoRecords() { }

        public ObjectAttributes CreateDefaultAttributes() => new ObjectAttributes { LayerIndex = Layers.CurrentLayerIndex };

        public static event EventHandler<RhinoObjectEventArgs> AddRhinoObject;
        public static event EventHandler<RhinoObjectEventArgs> DeleteRhinoObject;
        public static event EventHandler<RhinoObjectEventArgs> UndeleteRhinoObject;
        public static event EventHandler<RhinoModifyObjectAttributesEventArgs> ModifyObjectAttributes;
        // No document is ever opened from disk here: never raised.
        public static event EventHandler<DocumentOpenEventArgs> BeginOpenDocument { add { } remove { } }
        public static event EventHandler<DocumentOpenEventArgs> EndOpenDocument { add { } remove { } }

        internal static void OnAdd(RhinoDoc doc, RhinoObject o) => AddRhinoObject?.Invoke(doc, new RhinoObjectEventArgs(o));
        internal static void OnDelete(RhinoDoc doc, RhinoObject o) => DeleteRhinoObject?.Invoke(doc, new RhinoObjectEventArgs(o));
        internal static void OnUndelete(RhinoDoc doc, RhinoObject o) => UndeleteRhinoObject?.Invoke(doc, new RhinoObjectEventArgs(o));
        internal static void OnModify(RhinoDoc doc, RhinoObject o, ObjectAttributes oldAtt, ObjectAttributes newAtt) =>
            ModifyObjectAttributes?.Invoke(doc, new RhinoModifyObjectAttributesEventArgs(o, oldAtt.Duplicate(), newAtt.Duplicate()));

        // Rhino's wildcard matching: * any run, ? one character.
        internal static bool Like(string text, string pattern, bool caseSensitive)
        {
            if (text == null || pattern == null) return false;
            var rx = "^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
            return Regex.IsMatch(text, rx, (caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase) | RegexOptions.Singleline);
        }
    }

    public class DocumentEventArgs : EventArgs { }

    public class DocumentOpenEventArgs : DocumentEventArgs
    {
        public bool Merge { get; internal set; }
        public bool Reference { get; internal set; }
    }

    public static class RhinoMath
    {
        public const int UnsetIntIndex = -2147483647;
    }
}

namespace Rhino.DocObjects
{
    public class RhinoObjectEventArgs : EventArgs
    {
        internal RhinoObjectEventArgs(RhinoObject o) { TheObject = o; }
        public RhinoObject TheObject { get; }
    }

    public class RhinoModifyObjectAttributesEventArgs : EventArgs
    {
        internal RhinoModifyObjectAttributesEventArgs(RhinoObject o, ObjectAttributes oldAtt, ObjectAttributes newAtt)
        { RhinoObject = o; OldAttributes = oldAtt; NewAttributes = newAtt; }
        public RhinoObject RhinoObject { get; }
        public ObjectAttributes OldAttributes { get; }
        public ObjectAttributes NewAttributes { get; }
    }
}
