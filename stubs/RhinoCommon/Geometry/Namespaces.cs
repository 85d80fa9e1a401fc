// Stand-in for Rhino's SDK (RhinoCommon): src/ only names these namespaces in using directives; a namespace needs a type to exist in the assembly.
namespace Rhino.Collections { internal static class NamespaceAnchor { } }
namespace Rhino.Geometry.Intersect { internal static class NamespaceAnchor { } }
