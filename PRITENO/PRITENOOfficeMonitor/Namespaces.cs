// Sub-namespaces that callers import though they use no type of them.
namespace PRITENOOfficeMonitor.Contracts { internal static class NamespaceMarker { } }
namespace PRITENOOfficeMonitor.Threading { internal static class NamespaceMarker { } }
namespace PRITENOOfficeMonitor.Utils { internal static class NamespaceMarker { } }
