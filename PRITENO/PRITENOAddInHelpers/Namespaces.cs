// A namespace the Outlook ribbon imports though it uses no type of it.
namespace WindowsHelpers { internal static class NamespaceMarker { } }
