// Stand-in for the vendor SDK: namespaces the code imports that hold nothing it names.
namespace TelroRia.SDK
{
    internal static class NamespaceMarker { }
}

namespace TelroRia.SDK.Api.Account
{
    internal static class NamespaceMarker { }
}

namespace TelroRia.SDK.Api.Spark
{
    internal static class NamespaceMarker { }
}

namespace TelroRia.SDK.Api.Spark.SmartTemplate
{
    internal static class NamespaceMarker { }
}

namespace TelroRia.SDK.Api.Terms
{
    internal static class NamespaceMarker { }
}
