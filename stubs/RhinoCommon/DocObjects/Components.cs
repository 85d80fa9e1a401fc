// Stand-in for Rhino's SDK (RhinoCommon): document components (layers, materials, styles, blocks).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;
using Rhino.Geometry;

namespace Rhino.DocObjects
{
    [Serializable]
    public abstract class ModelComponent
    {
        [NonSerialized] internal RhinoDoc Doc;
        public Guid Id { get; set; } = Guid.NewGuid();
        public int Index { get; set; } = -1;
        public string Name { get; set; } = "";
        public bool IsDeleted { get; internal set; }
    }

    public class Layer : ModelComponent
    {
        Dictionary<string, string> userStrings = new Dictionary<string, string>();
        internal Rhino.FileIO.File3dmLayerTable File;

        public const string PathSeparator = "::";
        public Guid ParentLayerId { get; set; } = Guid.Empty;
        public Color Color { get; set; } = Color.Black;
        public Color PlotColor { get; set; } = Color.Black;
        public double PlotWeight { get; set; } = 0;
        public int LinetypeIndex { get; set; } = -1;
        public int RenderMaterialIndex { get; set; } = -1;
        public bool IsVisible { get; set; } = true;
        /// <summary>
        /// Fixed at false in this stub, whereas in RhinoCommon IsReference is true for layers that
        /// come from a reference model, such as a worksession file.
        /// </summary>
        public bool IsReference => false;
        public bool IsDocumentControlled => Doc != null;

        // No render engine here: the material given is only remembered.
        public Rhino.Render.RenderMaterial RenderMaterial { get; set; }

        public string FullPath
        {
            get
            {
                if (ParentLayerId == Guid.Empty) return Name;
                var parent = Doc?.Layers.FindIdLive(ParentLayerId) ?? File?.FirstOrDefault(l => l.Id == ParentLayerId);
                return parent == null ? Name : parent.FullPath + PathSeparator + Name;
            }
        }

        // Full paths ("A::B") pass too; blanks around the name, control characters, quotes and a
        // leading bracket do not.
        public static bool IsValidName(string name)
        {
            if (string.IsNullOrWhiteSpace(name) || name != name.Trim()) return false;
            if ("([{)]}".IndexOf(name[0]) >= 0) return false;
            return !name.Any(c => char.IsControl(c) || c == '"');
        }

        public bool SetUserString(string key, string value)
        {
            if (key == null) return false;
            if (value == null) userStrings.Remove(key); else userStrings[key] = value;
            return true;
        }
        public string GetUserString(string key) => key != null && userStrings.TryGetValue(key, out var v) ? v : null;

        internal Layer Copy()
        {
            var l = (Layer)MemberwiseClone();
            l.userStrings = new Dictionary<string, string>(userStrings);
            return l;
        }

        public bool CommitChanges() => Doc != null && Doc.Layers.Modify(this, Index, true);
        public override string ToString() => FullPath;
    }

    public class Material : ModelComponent
    {
        public Color DiffuseColor { get; set; } = Color.White;
        public Color SpecularColor { get; set; } = Color.White;
        public Color EmissionColor { get; set; } = Color.Black;
        public double Shine { get; set; }
        public double Transparency { get; set; }
        public int MaterialIndex => Index;
        internal Material Copy() => (Material)MemberwiseClone();
    }

    /// <summary>
    /// This stub's linetype has only the members shared by all components, with no pattern segments
    /// or pattern length, unlike RhinoCommon's.
    /// </summary>
    public class Linetype : ModelComponent
    {
    }

    [Serializable]
    public class DimensionStyle : ModelComponent
    {
        public enum MaskType { None = 0, MaskColor = 1, Custom = 2 }
        public double TextHeight { get; set; } = 1.0;
        public int LengthResolution { get; set; } = 2;
        public double LeaderArrowLength { get; set; } = 1.0;
        public double TextGap { get; set; } = 0.25;
        public int AngleResolution { get; set; } = 2;
    }

    /// <summary>
    /// This stub's hatch pattern has only the members shared by all components, with no fill type
    /// or pattern lines, unlike RhinoCommon's.
    /// </summary>
    public class HatchPattern : ModelComponent
    {
    }

    [Serializable]
    public class Font
    {
        public Font(string familyName) { FaceName = familyName ?? ""; }
        public string FaceName { get; }
        // No font system here: the names of System.Drawing's installed families are listed.
        public static string[] AvailableFontFaceNames()
        {
            try { return System.Drawing.FontFamily.Families.Select(f => f.Name).ToArray(); }
            catch { return new[] { "Arial" }; }
        }
        public override string ToString() => FaceName;
    }

    public enum TextHorizontalAlignment { Left = 0, Center = 1, Right = 2 }
    public enum TextVerticalAlignment { Top = 0, Middle = 3, Bottom = 5 }

    public enum InstanceDefinitionUpdateType { Static = 0, Linked = 3 }

    public class InstanceDefinition : ModelComponent
    {
        internal List<RhinoObject> Objects = new List<RhinoObject>();
        internal string Description = "";
        internal Point3d BasePoint;
        public InstanceDefinitionUpdateType UpdateType { get; internal set; } = InstanceDefinitionUpdateType.Static;
        public string SourceArchive { get; internal set; } = "";

        public RhinoObject[] GetObjects() => Objects.ToArray();

        // whereToLook: 0 = top level instances in the document, 1 = also the top level instances of blocks
        // that hold this one nested (at any depth), 2 = the instances inside other blocks' definitions.
        public InstanceObject[] GetReferences(int wheretoLook)
        {
            if (Doc == null) return new InstanceObject[0];
            var top = Doc.Objects.Live.OfType<InstanceObject>().Where(o => o.InstanceDefinition == this).ToList();
            if (wheretoLook == 2)
                return Doc.InstanceDefinitions.Live.Where(d => d != this).SelectMany(d => d.Objects)
                    .OfType<InstanceObject>().Where(o => o.InstanceDefinition == this).ToArray();
            if (wheretoLook == 0) return top.ToArray();
            return top.Concat(Doc.Objects.Live.OfType<InstanceObject>().Where(o => o.InstanceDefinition != this && Holds(o.InstanceDefinition, 0))).ToArray();
        }
        bool Holds(InstanceDefinition d, int depth) =>
            d != null && depth < 32 && d.Objects.OfType<InstanceObject>().Any(o => o.InstanceDefinition == this || Holds(o.InstanceDefinition, depth + 1));
    }
}
