// Stand-in for Grasshopper's SDK: namespaces src/ imports but takes no type from; a namespace only exists in
// the assembly when it holds a type, so each gets an empty internal marker.
namespace Grasshopper.Documentation { internal static class NamespaceMarker { } }
namespace Grasshopper.GUI.Gradient { internal static class NamespaceMarker { } }
namespace Grasshopper.GUI.Base { internal static class NamespaceMarker { } }
namespace Grasshopper.Special { internal static class NamespaceMarker { } }
namespace Grasshopper.Kernel.Parameters.Hints { internal static class NamespaceMarker { } }
namespace Grasshopper.Kernel.Geometry { internal static class NamespaceMarker { } }
namespace Grasshopper.Kernel.Collections { internal static class NamespaceMarker { } }
namespace Grasshopper.Kernel.Types.Transforms { internal static class NamespaceMarker { } }
namespace Grasshopper.Kernel.Expressions { internal static class NamespaceMarker { } }
