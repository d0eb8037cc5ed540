namespace PRITENOTextObjectModel.TOM
{
    // Callers import this namespace under the alias TOM; no type of it is used yet.
    internal static class Namespace
    {
    }
}
