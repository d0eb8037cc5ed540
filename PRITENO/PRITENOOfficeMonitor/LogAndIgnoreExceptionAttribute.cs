using System;
using MethodBoundaryAspect.Fody.Attributes;

namespace PRITENOOfficeMonitor
{
    /// <summary>
    /// Method-boundary aspect: an exception of the marked method is logged and swallowed, and the
    /// method returns DefaultReturnValue (only where the aspect weaver runs).
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Constructor, AllowMultiple = true)]
    public sealed class LogAndIgnoreExceptionAttribute : OnMethodBoundaryAspect
    {
        public object DefaultReturnValue { get; set; }

        public override void OnException(MethodExecutionArgs arg)
        {
            GlobalExceptionHandler.LogError(arg.Exception, arg.Method?.DeclaringType?.Name + "." + arg.Method?.Name);
            arg.ReturnValue = DefaultReturnValue;
            arg.FlowBehavior = FlowBehavior.Return;
        }
    }
}
