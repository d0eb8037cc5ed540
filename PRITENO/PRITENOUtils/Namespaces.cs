// A sub-namespace that callers import though they use no type of it.
namespace PRITENOUtils.Utils { internal static class NamespaceMarker { } }
