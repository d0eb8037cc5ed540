// Stand-in for the attribute types of MethodBoundaryAspect.Fody. No weaver is served here, so these
// attributes only compile: the aspect methods are never called and marked methods run unchanged.
using System;
using System.Reflection;

namespace MethodBoundaryAspect.Fody.Attributes
{
    [Flags]
    public enum MulticastAttributes
    {
        None = 0,
        Private = 1,
        Protected = 2,
        Internal = 4,
        Public = 8,
        Static = 16,
        Instance = 32,
    }

    public enum FlowBehavior
    {
        Default,
        Continue,
        RethrowException,
        Return,
    }

    public class MethodExecutionArgs
    {
        public object Instance { get; set; }
        public MethodBase Method { get; set; }
        public object[] Arguments { get; set; }
        public object ReturnValue { get; set; }
        public Exception Exception { get; set; }
        public FlowBehavior FlowBehavior { get; set; }
        public object MethodExecutionTag { get; set; }
    }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Constructor, AllowMultiple = true)]
    public abstract class OnMethodBoundaryAspect : Attribute
    {
        public MulticastAttributes AttributeTargetMemberAttributes { get; set; }

        public virtual void OnEntry(MethodExecutionArgs arg)
        {
        }

        public virtual void OnExit(MethodExecutionArgs arg)
        {
        }

        public virtual void OnException(MethodExecutionArgs arg)
        {
        }
    }
}
