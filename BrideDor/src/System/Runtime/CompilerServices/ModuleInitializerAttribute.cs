/*
 * Supplies this method-only attribute in the runtime namespace, where compilers look for it.
 */
namespace System.Runtime.CompilerServices
{
    [System.AttributeUsage(AttributeTargets.Method, Inherited = false)]
    public sealed class ModuleInitializerAttribute : Attribute
    {
    }
}
